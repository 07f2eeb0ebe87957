/*
 * Tests the pieces that run without the host. RegionParser is checked on reading region lines and
 * building names for C# and VB. UserPreferences is checked on saving to and loading from the
 * settings file under Session.Folder, and TransparentPicture on what it does where there is no
 * picture. Each new UserPreferences loads the file, so the preference tests delete it before and
 * after.
 */
using System;
using System.IO;
using TransparentPictureLib;
using Xunit;

namespace RegionsAddIn.Tests
{
	/// <summary>
	/// The parts that need no host: region lines and names, the preferences file and the picture
	/// helper.
	/// </summary>
	public class PartsTests
	{
		[Fact]
		public void MakeNameTakesTheMemberNameAndOptionallyItsArgumentTypes()
		{
			string csharp = "        private static int Calc(ref int x, out string[] y)\r\n        {\r\n";
			Assert.Equal("Calc", RegionParser.MakeName(ProgrammingLanguage.CSharp, csharp, false));
			// With argument types on, each parameter keeps its ref or out and its type but loses
			// its name, with a space after ( and before ).
			Assert.Equal("Calc( ref int, out string[] )", RegionParser.MakeName(ProgrammingLanguage.CSharp, csharp, true));

			string vb = "    Public Sub Run(ByVal count As Integer, ByVal name)\r\n    End Sub\r\n";
			Assert.Equal("Run", RegionParser.MakeName(ProgrammingLanguage.VisualBasic, vb, false));
			// A VB parameter with no As clause is given the type Object.
			Assert.Equal("Run( ByVal Integer, ByVal Object )", RegionParser.MakeName(ProgrammingLanguage.VisualBasic, vb, true));

			// Code that declares no member gives an empty name.
			Assert.Equal(string.Empty, RegionParser.MakeName(ProgrammingLanguage.CSharp, "x = 1;", true));
		}

		[Fact]
		public void RegionStartEndAndNameLinesAreReadInBothLanguages()
		{
			Assert.True(RegionParser.IsRegionStart("    #region Fields"));
			Assert.True(RegionParser.IsRegionStart("#Region \"Fields\""));
			Assert.False(RegionParser.IsRegionStart("    #endregion"));
			// A #region inside a comment does not count.
			Assert.False(RegionParser.IsRegionStart("    // #region Fields"));
			Assert.True(RegionParser.IsRegionEnd("    #endregion Fields"));
			Assert.True(RegionParser.IsRegionEnd("#End Region"));
			// A VB region named End is not taken for an end.
			Assert.False(RegionParser.IsRegionEnd("#Region \"End\""));
			Assert.Equal("Fields", RegionParser.GetRegionName("    #region Fields"));
			// VB names lose their quotes.
			Assert.Equal("Fields", RegionParser.GetRegionName("#Region \"Fields\""));
		}

		[Fact]
		public void SavedPreferencesComeBackOnANewLoad()
		{
			File.Delete(Session.SettingsFile);
			UserPreferences saved = new UserPreferences();
			saved.LinesBeforeRegion = 2;
			saved.LinesAfterRegion = 3;
			saved.LinesBeforeText = 4;
			saved.LinesAfterText = 0;
			saved.ExtractName = true;
			saved.ExtractArgs = true;
			saved.AddNameToEndRegion = true;
			saved.Save();

			UserPreferences loaded = new UserPreferences();
			// Values lists the seven settings in a fixed order, so each position pairs with one
			// setter above.
			Assert.Equal(new object[] { 2, 3, 4, 0, true, true, true }, Values(loaded));
			File.Delete(Session.SettingsFile);
		}

		[Fact]
		public void MissingOrDamagedSettingsGiveTheDefaults()
		{
			// The defaults are one blank line at each of the four places and every name option
			// off.
			object[] defaults = { 1, 1, 1, 1, false, false, false };
			Directory.CreateDirectory(Session.Folder);
			File.Delete(Session.SettingsFile);
			Assert.Equal(defaults, Values(new UserPreferences()));

			// Cut-off XML gives the defaults.
			File.WriteAllText(Session.SettingsFile, "<Settings><CreateRegion>");
			Assert.Equal(defaults, Values(new UserPreferences()));

			// So do values that don't parse: two for a count and 1 for a flag.
			File.WriteAllText(Session.SettingsFile, "<Settings><CreateRegion><LineBeforeRegion>two</LineBeforeRegion></CreateRegion>" +
				"<RegionName><ExtractName>1</ExtractName></RegionName></Settings>");
			Assert.Equal(defaults, Values(new UserPreferences()));
			File.Delete(Session.SettingsFile);
		}

		private static object[] Values(UserPreferences p)
		{
			return new object[] { p.LinesBeforeRegion, p.LinesAfterRegion, p.LinesBeforeText, p.LinesAfterText, p.ExtractName, p.ExtractArgs, p.AddNameToEndRegion };
		}

		[Fact]
		public void TransparentPictureGivesNothingWhereThereIsNoPicture()
		{
			Assert.Null(TransparentPicture.GetTransparentIPictureDispFromCommandBarControl(null, 0, 0));
			Assert.Null(TransparentPicture.GetTransparentIPictureDispFromDLLResource(0, 1));
			// A missing embedded resource throws an exception instead of returning null.
			Assert.Throws<ApplicationException>(() => TransparentPicture.GetTransparentIPictureDispFromEmbeddedResource("RegionsAddIn.Missing.bmp"));
			Assert.Null(TransparentPicture.GetTransparentIPictureDispFromImage(null));
		}
	}
}
