/*
 * Runs the add-in's four commands end to end. Each test opens a Session, which writes the text to
 * a temporary file, saves any preferences first and connects the add-in to the host. The test then
 * queues an answer for the dialog the command will show with Session.When and runs the command
 * through Host.Run. Assertions read back the buffer with \n line ends, the command bars, the
 * command status and the undo log. The sample texts are shared, CSharpFile also with the explorer
 * tests, and the selection arguments are line numbers within them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using RegionsHost;
using Xunit;

namespace RegionsAddIn.Tests
{
	/// <summary>
	/// The four commands, run through the add-in as the host program loads it.
	/// </summary>
	public class CommandTests
	{
		public const string CSharpFile =
			"namespace Demo\n{\n    public class First\n    {\n        #region Fields\n        private int _a;\n        #endregion\n\n" +
			"        #region Methods\n        public void Run(int count, string name)\n        {\n        }\n        #endregion\n\n" +
			"        private int _b;\n    }\n}\n";

		private const string VbFile = "Public Class First\n\n    Public Sub Run(ByVal count As Integer, ByVal name)\n    End Sub\n\nEnd Class\n";

		[Fact]
		public void LoadingAddsTheCommandsAndAHiddenExplorerAndUnloadingRemovesThem()
		{
			using (Session s = new Session("A.cs", CSharpFile))
			{
				Studio studio = s.Host.Studio;
				// Connecting puts the two add commands on the code window's bar in this order, and
				// one command each on the View and Tools bars, all named with the
				// RegionsAddIn.Connect prefix.
				Assert.Equal(new[] { "RegionsAddIn.Connect.AddToNew", "RegionsAddIn.Connect.AddToExisting" }, studio.Bars.Bar("Code Window").Controls.Select(c => c.Name));
				Assert.Equal("RegionsAddIn.Connect.ViewExplorer", studio.Bars.Bar("View").Controls.Single().Name);
				Assert.Equal("RegionsAddIn.Connect.SetupRegionsAddIn", studio.Bars.Bar("Tools").Controls.Single().Name);
				// The explorer window and its control exist as soon as the add-in loads, but stay
				// hidden until ViewExplorer runs.
				Assert.False(s.ExplorerWindow.Visible);
				Assert.NotNull(s.Explorer);

				// Session.Disconnect clears its flag, so the Dispose at the end of the using block
				// does not disconnect a second time; afterwards no command, no code window control
				// and no live explorer form remain.
				s.Disconnect();
				Assert.Empty(studio.CommandTable.Cast<NamedCommand>());
				Assert.Empty(studio.Bars.Bar("Code Window").Controls);
				Assert.True(s.ExplorerWindow.Form.IsDisposed);
			}
		}

		[Fact]
		public void AddCommandsNeedASelectionInCSharpOrVBAndTheOthersAreAlwaysOn()
		{
			// A command that is on reports both Enabled and Supported; the off state checked here
			// is Unsupported alone.
			vsCommandStatus on = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
			// A one-line selection on _b is enough to turn AddToExisting on.
			using (Session s = new Session("A.cs", CSharpFile, 15, 15))
				Assert.Equal(on, s.Host.Status("AddToExisting"));
			using (Session s = new Session("A.vb", VbFile, 3, 4))
				Assert.Equal(on, s.Host.Status("AddToNew"));
			// With no first and last line there is no selection, so AddToNew is off even in a C#
			// file.
			using (Session s = new Session("A.cs", CSharpFile))
				Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, s.Host.Status("AddToNew"));
			// The same C# text under a .txt name has a selection but no recognised language, so
			// the add commands are off while the explorer and setup commands stay on.
			using (Session s = new Session("notes.txt", CSharpFile, 15, 15))
			{
				Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, s.Host.Status("AddToNew"));
				Assert.Equal(on, s.Host.Status("ViewExplorer"));
				Assert.Equal(on, s.Host.Status("SetupRegionsAddIn"));
			}
		}

		[Fact]
		public void AddToNewWrapsACSharpSelectionInOneUndoStep()
		{
			using (Session s = new Session("A.cs", CSharpFile, 10, 12, p => { p.ExtractName = true; p.ExtractArgs = true; p.AddNameToEndRegion = true; }))
			{
				string offered = null;
				Session.When<NewRegionDialog>(d => { offered = Session.Find<TextBox>(d, "textBoxNewRegion").Text; Session.Click(d, "buttonOK"); });
				s.Host.Run("AddToNew");

				Assert.Equal("Run( int, string )", offered);
				// With the default of one blank line at each of the four places, the result inside
				// Methods reads: blank, #region at column 0, blank, the three selected lines,
				// blank, #endregion with the name, blank.
				Assert.Contains("        #region Methods\n\n#region Run( int, string )\n\n        public void Run(int count, string name)\n        {\n        }\n\n" +
					"#endregion Run( int, string )\n\n        #endregion\n", s.Text);
				// The whole edit is one undo context, opened once and closed again before the
				// command returns.
				Assert.Equal(1, s.Host.Studio.Undo.OpenedCount);
				Assert.False(s.Host.Studio.Undo.IsOpen);
			}
		}

		[Fact]
		public void AddToNewWrapsAVisualBasicSelection()
		{
			using (Session s = new Session("A.vb", VbFile, 3, 4))
			{
				// VB regions open with #Region and the name in quotes, padded by a space on each
				// side, and close with #End Region and no name.
				Session.When<NewRegionDialog>(d => { Session.Type(d, "textBoxNewRegion", "Worker"); Session.Click(d, "buttonOK"); });
				s.Host.Run("AddToNew");

				Assert.Equal("Public Class First\n\n#Region \" Worker \"\n\n    Public Sub Run(ByVal count As Integer, ByVal name)\n    End Sub\n\n" +
					"#End Region\n\nEnd Class\n", s.Text);
			}
		}

		[Fact]
		public void AddToNewAddsOnlyTheBlankLinesThatAreMissing()
		{
			string file = "class A\n{\n\n    int x;\n\n    int y;\n}\n";
			using (Session s = new Session("A.cs", file, 3, 5, p => { p.LinesBeforeRegion = 2; p.LinesAfterRegion = 2; }))
			{
				Session.When<NewRegionDialog>(d => { Session.Type(d, "textBoxNewRegion", "N"); Session.Click(d, "buttonOK"); });
				s.Host.Run("AddToNew");

				// Without AddNameToEndRegion the end line is #endregion followed by a single
				// space.
				Assert.Equal("class A\n{\n\n\n#region N\n\n    int x;\n\n#endregion \n\n\n    int y;\n}\n", s.Text);
			}
		}

		[Fact]
		public void AddToNewRefusesAnEmptyNameAndCancelChangesNothing()
		{
			using (Session s = new Session("A.cs", CSharpFile, 15, 15))
			{
				string error = null;
				bool stillOpen = false;
				// OK with an empty name sets the error and leaves the dialog open, so the second
				// answer, queued from inside the first, finds it still visible and cancels it.
				Session.When<NewRegionDialog>(d =>
				{
					Session.Click(d, "buttonOK");
					error = Session.Error(d, "textBoxNewRegion");
					Session.When<NewRegionDialog>(again => { stillOpen = true; Session.Click(again, "buttonCancel"); });
				});
				s.Host.Run("AddToNew");

				Assert.Equal("Cannot be zero length", error);
				Assert.True(stillOpen);
				// Cancel leaves the buffer as it was and never opens an undo context.
				Assert.Equal(CSharpFile, s.Text);
				Assert.Equal(0, s.Host.Studio.Undo.OpenedCount);
			}
		}

		[Fact]
		public void AReadOnlyDocumentIsRefusedAndLeftAsItIs()
		{
			// The file is marked read-only on disk before the host opens it.
			using (Session s = new Session("A.cs", CSharpFile, 15, 15, readOnly: true))
			{
				string[] shown = null;
				// The refusal is shown in a plain form, so its text is found by reading every
				// private string field of whatever form is visible.
				Session.When<Form>(box =>
				{
					shown = box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(box) as string).Where(t => t != null).ToArray();
					box.Close();
				});
				s.Host.Run("AddToNew");

				Assert.Contains("Document is ReadOnly", shown);
				Assert.Equal(CSharpFile, s.Text);
			}
		}

		[Fact]
		public void AddToExistingMovesTheSelectionToTheEndOfTheChosenRegion()
		{
			using (Session s = new Session("A.cs", CSharpFile, 15, 15, p => p.ExtractName = true))
			{
				string shown = null;
				Session.When<RegionsDialog>(d =>
				{
					// The gray nodes, marked with *, are the code elements Demo and First; the two
					// regions are not gray.
					shown = Session.Paths(d.RegionTree.TreeView);
					d.RegionTree.TreeView.SelectedNode = Session.Node(d.RegionTree.TreeView, "Demo\\First\\Fields");
					Session.Click(d, "buttonOK");
				});
				s.Host.Run("AddToExisting");

				Assert.Equal("Demo* | Demo\\First* | Demo\\First\\Fields | Demo\\First\\Methods", shown);
				// _b is cut from its place and inserted before the end of Fields with a blank line
				// on each side, keeping its indentation. The blank line that stood before it stays
				// behind.
				Assert.Equal("namespace Demo\n{\n    public class First\n    {\n        #region Fields\n        private int _a;\n\n        private int _b;\n\n        #endregion\n\n" +
					"        #region Methods\n        public void Run(int count, string name)\n        {\n        }\n        #endregion\n\n    }\n}\n", s.Text);
			}
		}

		[Fact]
		public void AddToExistingCanMoveTheSelectionIntoANewRegionInsideTheChosenOne()
		{
			using (Session s = new Session("A.cs", CSharpFile, 5, 7))
			{
				string shown = null;
				string error = null;
				Exception thrown = null;
				DialogResult afterDoubleClick = DialogResult.OK;
				Session.When<RegionsDialog>(d =>
				{
					shown = Session.Paths(d.RegionTree.TreeView);
					// Double-clicking with no node selected must not throw.
					d.RegionTree.TreeView.SelectedNode = null;
					thrown = Record.Exception(() => Session.Raise(d.RegionTree.TreeView, "OnDoubleClick", EventArgs.Empty));
					d.RegionTree.TreeView.SelectedNode = Session.Node(d.RegionTree.TreeView, "Demo\\First\\Methods");
					// Once the new-region box is checked a name is required: OK with the box empty
					// sets the error, and a double-click then leaves DialogResult at None instead
					// of closing the dialog.
					Session.Click(d, "checkBoxNewRegion");
					Session.Click(d, "buttonOK");
					error = Session.Error(d, "textBoxNewRegion");
					Session.Raise(d.RegionTree.TreeView, "OnDoubleClick", EventArgs.Empty);
					afterDoubleClick = d.DialogResult;
					Session.Type(d, "textBoxNewRegion", "Moved");
					Session.Click(d, "buttonOK");
				});
				s.Host.Run("AddToExisting");

				Assert.Equal("Demo* | Demo\\First* | Demo\\First\\Fields* | Demo\\First\\Methods", shown);
				Assert.Null(thrown);
				Assert.Equal("Cannot be zero length", error);
				Assert.Equal(DialogResult.None, afterDoubleClick);
				// The Fields region, with its own start and end lines, lands inside a new region
				// Moved at the end of Methods. At its old place only the blank line that followed
				// it is left.
				Assert.Equal("namespace Demo\n{\n    public class First\n    {\n\n        #region Methods\n        public void Run(int count, string name)\n        {\n        }\n\n" +
					"#region Moved\n\n        #region Fields\n        private int _a;\n        #endregion\n\n#endregion \n\n        #endregion\n\n        private int _b;\n    }\n}\n", s.Text);
			}
		}

		[Fact]
		public void SetupShowsThePreferencesOkSavesThemAndCancelDoesNot()
		{
			// Only LinesBeforeRegion is saved beforehand, so the dialog has to show 3 from the
			// settings file.
			using (Session s = new Session("A.cs", CSharpFile, preferences: p => p.LinesBeforeRegion = 3))
			{
				decimal shown = 0;
				Session.When<AddinSetup>(d =>
				{
					shown = Session.Find<NumericUpDown>(d, "numericUpDownBeforeRegion").Value;
					Session.Find<NumericUpDown>(d, "numericUpDownAfterText").Value = 4;
					Session.Find<CheckBox>(d, "checkBoxEndRegionAddName").Checked = true;
					Session.Click(d, "buttonOK");
				});
				s.Host.Run("SetupRegionsAddIn");
				Assert.Equal(3, shown);
				// A new UserPreferences reads the settings file again, so these checks see what OK
				// saved: the untouched 3 and the two changed values.
				UserPreferences loaded = new UserPreferences();
				Assert.Equal(3, loaded.LinesBeforeRegion);
				Assert.Equal(4, loaded.LinesAfterText);
				Assert.True(loaded.AddNameToEndRegion);

				// Changing a value and then cancelling leaves the saved 4 in place.
				Session.When<AddinSetup>(d =>
				{
					Session.Find<NumericUpDown>(d, "numericUpDownAfterText").Value = 7;
					Session.Click(d, "buttonCancel");
				});
				s.Host.Run("SetupRegionsAddIn");
				Assert.Equal(4, new UserPreferences().LinesAfterText);
			}
		}

		[Fact]
		public void TemplatesAreSavedOnceAndBothDialogsOfferThem()
		{
			using (Session s = new Session("A.cs", CSharpFile, 15, 15))
			{
				// The first run finds the template list empty and types Helpers, and the second
				// picks it from the list. Both ask to add it to the templates, yet the file holds
				// it once.
				for (int i = 0; i < 2; i++)
				{
					Session.When<NewRegionDialog>(d =>
					{
						ListBox list = Session.Find<ListBox>(d, "listBoxTemplate");
						if (list.Items.Count == 0)
							Session.Type(d, "textBoxNewRegion", "Helpers");
						else
							Pick(list);
						Session.Find<CheckBox>(d, "checkBoxAddToTemplates").Checked = true;
						Session.Click(d, "buttonOK");
					});
					s.Host.Run("AddToNew");
				}
				Assert.Equal(new[] { "Helpers" }, File.ReadAllLines(Session.TemplatesFile));
				// Both runs wrote a region, so the name appears on two #region lines.
				Assert.Equal(2, s.Text.Split('\n').Count(line => line == "#region Helpers"));

				string picked = null;
				// The region dialog offers the same template list once its new-region box is
				// checked, and picking the entry sets RegionName.
				Session.When<RegionsDialog>(d =>
				{
					Session.Click(d, "checkBoxNewRegion");
					Pick(Session.Find<ListBox>(d, "listBoxTemplate"));
					picked = d.RegionName;
					Session.Click(d, "buttonCancel");
				});
				s.Host.Run("AddToExisting");
				Assert.Equal("Helpers", picked);
			}
		}

		/// <summary>
		/// The choice is made by selecting item 0 and raising a left-button mouse-up on the list,
		/// after which the dialog holds that item as the name.
		/// </summary>
		private static void Pick(ListBox list)
		{
			list.SelectedIndex = 0;
			Session.Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
		}
	}
}
