/*
 * Checks the Region Explorer window. Each test opens a Session and runs ViewExplorer to show and
 * fill the tree, then acts on the tree and its toolbar by raising their protected On methods
 * through Session.Raise. The tree is rebuilt later after edits, activations and commands, so tests
 * call Session.Pump before reading it again. Nodes are named by their FullPath.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RegionsAddIn.Tests
{
	/// <summary>
	/// The Region Explorer window as View Region Explorer shows it, and its own jobs.
	/// </summary>
	public class ExplorerTests
	{
		private const string TwoClasses =
			"public class First\n{\n    #region Fields\n    private int _a;\n    #region Inner\n    private int _c;\n    #endregion\n    #endregion\n}\n\n" +
			"public class Second\n{\n    #region Methods\n    public void Go()\n    {\n        #region Body\n        #endregion\n    }\n    #endregion\n}\n";

		private const string Methods = "Demo\\First\\Methods";

		[Fact]
		public void ViewShowsTheRegionsUnderTheirCodeElementsExpandedWithTheFirstSelected()
		{
			using (Session s = new Session("A.cs", TwoClasses))
			{
				s.Host.Run("ViewExplorer");

				Assert.True(s.ExplorerWindow.Visible);
				// Regions hang under their class, and code elements hang under the region around
				// them, as Go does under Methods; here the gray nodes are the two classes and Go.
				Assert.Equal("First* | First\\Fields | First\\Fields\\Inner | Second* | Second\\Methods | Second\\Methods\\Go* | Second\\Methods\\Go\\Body",
					Session.Paths(s.Tree));
				Assert.True(s.Tree.Nodes[0].IsExpanded && s.Tree.Nodes[0].Nodes[0].IsExpanded && s.Tree.Nodes[1].Nodes[0].Nodes[0].IsExpanded);
				Assert.Same(s.Tree.Nodes[0], s.Tree.SelectedNode);
			}
		}

		[Fact]
		public void RegionsPairWithTheLastOpenStartAndUnpairedLinesAreDropped()
		{
			string file = "#endregion Stray\nclass A\n{\n    #region Outer\n    #region Inner\n    #endregion\n    #endregion\n    #region Open\n}\n";
			using (Session s = new Session("A.cs", file))
			{
				s.Host.Run("ViewExplorer");

				Assert.Equal(new[] { "Outer 4-7", "Inner 5-6" },
					s.Explorer.RegionTree.GetRegions().Cast<TreeItemData>().Select(r => r.Name + " " + r.TagData.StartLine + "-" + r.TagData.EndLine));
			}
		}

		[Fact]
		public void TheTreeIsRebuiltAfterAnActivationACommandOrAnEditedLineAndClearedForOtherFiles()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				string shown = Session.Paths(s.Tree);
				// Empties the tree, fires one trigger, pumps messages for a second so the rebuild
				// can run, and expects the same paths as before.
				Action<Action> rebuiltAfter = trigger =>
				{
					s.Explorer.Clear();
					trigger();
					Session.Pump(1000);
					Assert.Equal(shown, Session.Paths(s.Tree));
				};
				rebuiltAfter(() => s.Host.Studio.Document.CodeWindow.SetFocus());
				rebuiltAfter(() => s.Host.Studio.EventSource.RaiseAfterExecute(string.Empty, 0));
				rebuiltAfter(() => s.Host.Studio.Document.Buffer.Insert(0, "// edited\r\n"));
			}

			// In a file that is neither C# nor VB, a command event empties the tree, even of a
			// node added by hand.
			using (Session s = new Session("notes.txt", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				s.Tree.Nodes.Add("stale");
				s.Host.Studio.EventSource.RaiseAfterExecute(string.Empty, 0);
				Session.Pump(1000);
				Assert.Empty(s.Tree.Nodes);
			}
		}

		[Fact]
		public void GoToMovesTheSelectionToTheRegionAndFocusesTheDocument()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile, 15, 15))
			{
				s.Host.Run("ViewExplorer");
				string focused = null;
				s.Host.Studio.EventSource.WindowActivated += (got, lost) => focused = got.Caption;
				ToolBar bar = Bar(s);
				// Double-clicking with nothing selected must not throw.
				s.Tree.SelectedNode = null;
				Session.Raise(s.Tree, "OnDoubleClick", EventArgs.Empty);

				s.Tree.SelectedNode = Session.Node(s.Tree, "Demo\\First");
				// Buttons 0 and 1, go-to and paste, are off for a code element node and on for a
				// region node.
				Assert.False(bar.Buttons[0].Enabled || bar.Buttons[1].Enabled);
				s.Tree.SelectedNode = Session.Node(s.Tree, Methods);
				Assert.True(bar.Buttons[0].Enabled && bar.Buttons[1].Enabled);

				Session.Raise(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(bar.Buttons[0]));
				Assert.Equal(new[] { 9, 9 }, new[] { s.Selection.TopLine, s.Selection.BottomLine });
				Assert.Equal("A.cs", focused);

				s.Tree.SelectedNode = Session.Node(s.Tree, "Demo\\First\\Fields");
				Session.Raise(s.Tree, "OnDoubleClick", EventArgs.Empty);
				Assert.Equal(5, s.Selection.TopLine);
			}

			// A region at the top level whose line is gone before the tree is rebuilt
			using (Session s = new Session("B.cs", "class A\n{\n}\n#region Tail\n#endregion\n"))
			{
				s.Host.Run("ViewExplorer");
				s.Tree.SelectedNode = Session.Node(s.Tree, "Tail");
				s.Host.Studio.Document.Buffer.Remove(0, s.Host.Studio.Document.Buffer.Text.Length);
				Session.Raise(s.Tree, "OnDoubleClick", EventArgs.Empty);
				Assert.Equal(1, s.Selection.TopLine);
			}
		}

		[Fact]
		public void PasteToPutsTheClipboardTextBeforeTheRegionsEnd()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				// Button 1 pastes the clipboard text into the selected region.
				Clipboard.SetText("        #region Pasted\n        #endregion\n");
				s.Tree.SelectedNode = Session.Node(s.Tree, "Demo\\First\\Fields");
				Session.Raise(Bar(s), "OnButtonClick", new ToolBarButtonClickEventArgs(Bar(s).Buttons[1]));

				// The text lands before the end of Fields after one blank line, and two blank
				// lines follow it.
				Assert.Contains("        #region Fields\n        private int _a;\n\n        #region Pasted\n        #endregion\n\n\n        #endregion\n", s.Text);
				Session.Pump(1000);
				// After the rebuild the tree shows the pasted region nested under Fields.
				Assert.Equal("Demo* | Demo\\First* | Demo\\First\\Fields | Demo\\First\\Fields\\Pasted | Demo\\First\\Methods",
					Session.Paths(s.Tree));
			}
		}

		[Fact]
		public void TextDroppedOnARegionGoesInAndOtherDropsAreRefused()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				Session.Pump(100);

				// Drops onto a code element, or of data that is not text, are refused. Key state 8
				// is Ctrl and gives Copy; 4 is Shift and gives Move.
				Assert.Equal(DragDropEffects.None, Over(s, "Demo\\First", "int d;", 0).Effect);
				Assert.Equal(DragDropEffects.None, Over(s, Methods, null, 0).Effect);
				Assert.Equal(DragDropEffects.Copy, Over(s, Methods, "int d;", 8).Effect);
				Assert.Equal(DragDropEffects.Move, Over(s, Methods, "int d;", 4).Effect);

				// A drop with no key held inserts the text before the end of Methods with a blank
				// line on each side, three lines in all. The node's end therefore moves from 13 to
				// 16 at once.
				Session.Raise(s.Tree, "OnDragDrop", Over(s, Methods, "int d;", 0));
				Assert.Contains("        }\n\nint d;\n\n        #endregion\n", s.Text);
				Assert.Equal(16, ((TreeItemTagData)Session.Node(s.Tree, Methods).Tag).EndLine);
			}
		}

		[Fact]
		public void TheSetupButtonEditsTheExplorersPreferences()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				Session.When<AddinSetup>(d =>
				{
					Session.Find<NumericUpDown>(d, "numericUpDownBeforeText").Value = 2;
					Session.Click(d, "buttonOK");
				});
				// Button 3 opens the setup dialog; OK updates the explorer's own preferences and
				// saves them.
				Session.Raise(Bar(s), "OnButtonClick", new ToolBarButtonClickEventArgs(Bar(s).Buttons[3]));

				Assert.Equal(2, s.Explorer.UserPreferences.LinesBeforeText);
				Assert.Equal(2, new UserPreferences().LinesBeforeText);
			}
		}

		[Fact]
		public void TheSelectedNodeIsSelectedAgainAfterARefresh()
		{
			using (Session s = new Session("A.cs", CommandTests.CSharpFile))
			{
				s.Host.Run("ViewExplorer");
				s.Tree.SelectedNode = Session.Node(s.Tree, Methods);
				s.Host.Studio.Document.Buffer.Insert(0, "// top\r\n");
				Session.Pump(1000);

				Assert.Equal(Methods, s.Tree.SelectedNode.FullPath);
				Assert.Equal(10, ((TreeItemTagData)s.Tree.SelectedNode.Tag).StartLine);
			}
		}

		private static ToolBar Bar(Session s)
		{
			// The explorer holds a single toolbar; the tests use button 0 for go-to, 1 for paste
			// and 3 for setup.
			return s.Explorer.Controls.OfType<ToolBar>().Single();
		}

		/// <summary>
		/// Drags text, or other data when text is null, over a node with the given key state.
		/// </summary>
		private static DragEventArgs Over(Session s, string path, string text, int keyState)
		{
			// Targets a point two pixels inside the node; DragEventArgs carries screen
			// coordinates, so the point is converted from the tree's own.
			Rectangle bounds = Session.Node(s.Tree, path).Bounds;
			Point screen = s.Tree.PointToScreen(new Point(bounds.X + 2, bounds.Y + 2));
			DataObject data = text == null ? new DataObject("Other", 1) : new DataObject(DataFormats.Text, text);
			// Copy and Move are allowed and Effect starts at None, so any other Effect afterwards
			// was set by the tree's drag-over handling.
			DragEventArgs e = new DragEventArgs(data, keyState, screen.X, screen.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
			Session.Raise(s.Tree, "OnDragOver", e);
			return e;
		}
	}
}
