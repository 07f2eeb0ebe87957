/*
 * Holds the add-in's seven line-spacing and region-naming preferences and loads them, when
 * constructed, from settings.xml in a RegionsAddIn folder under the application's startup folder.
 * Property setters only change the in-memory values; nothing reaches the file until Save writes
 * all seven back.
 */
using System.Windows.Forms;
using System.IO;

namespace RegionsAddIn
{
	public class UserPreferences
	{
		private int _linesBeforeRegion;
		private int _linesAfterRegion;
		private int _linesBeforeText;
		private int _linesAfterText;
		private bool _extractName;
		private bool _extractArgs;
		private bool _addNameToEndRegion;

		/// <summary>
		/// Creates the folder if needed; a missing or unreadable file yields the defaults of one
		/// blank line each and all naming options off.
		/// </summary>
		public UserPreferences()
		{
			string dirPath = Application.StartupPath + @"\RegionsAddIn";
			if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
			string filePath = dirPath + @"\settings.xml";
			Settings settings = new Settings(filePath);
			_linesBeforeRegion = settings.ReadInt("CreateRegion", "LineBeforeRegion", 1);
			_linesAfterRegion = settings.ReadInt("CreateRegion", "LineAfterRegion", 1);
			// Keys differ from field names: the text counts are stored under AddToRegion as
			// LineBeforeAddedText and LineAfterAddedText.
			_linesBeforeText = settings.ReadInt("AddToRegion", "LineBeforeAddedText", 1);
			_linesAfterText = settings.ReadInt("AddToRegion", "LineAfterAddedText", 1);
			_extractName = settings.ReadBool("RegionName", "ExtractName", false);
			_extractArgs = settings.ReadBool("RegionName", "ExtractArgs", false);
			_addNameToEndRegion = settings.ReadBool("RegionName", "AddNameToEndRegion", false);
		}

		/// <summary>
		/// Reloads the file first so entries written by other code stay, overwrites the seven keys
		/// and saves; the folder is recreated because saving into a missing folder fails.
		/// </summary>
		public void Save()
		{
			string dirPath = Application.StartupPath + @"\RegionsAddIn";
			DirectoryInfo di = new DirectoryInfo(dirPath);
			if (!di.Exists) Directory.CreateDirectory(dirPath);
			string filePath = dirPath + @"\settings.xml";
			Settings settings = new Settings(filePath);
			settings.WriteInt("CreateRegion", "LineBeforeRegion", _linesBeforeRegion);
			settings.WriteInt("CreateRegion", "LineAfterRegion", _linesAfterRegion);
			settings.WriteInt("AddToRegion", "LineBeforeAddedText", _linesBeforeText);
			settings.WriteInt("AddToRegion", "LineAfterAddedText", _linesAfterText);
			settings.WriteBool("RegionName", "ExtractName", _extractName);
			settings.WriteBool("RegionName", "ExtractArgs", _extractArgs);
			settings.WriteBool("RegionName", "AddNameToEndRegion", _addNameToEndRegion);
			settings.Save();
		}
		public int LinesBeforeRegion
		{ get { return _linesBeforeRegion; } set { _linesBeforeRegion = value; } }
		public int LinesAfterRegion
		{ get { return _linesAfterRegion; } set { _linesAfterRegion = value; } }
		public int LinesBeforeText
		{ get { return _linesBeforeText; } set { _linesBeforeText = value; } }
		public int LinesAfterText
		{ get { return _linesAfterText; } set { _linesAfterText = value; } }
		public bool ExtractName
		{ get { return _extractName; } set { _extractName = value; } }
		public bool ExtractArgs
		{ get { return _extractArgs; } set { _extractArgs = value; } }
		public bool AddNameToEndRegion
		{ get { return _addNameToEndRegion; } set { _addNameToEndRegion = value; } }
	}
}
