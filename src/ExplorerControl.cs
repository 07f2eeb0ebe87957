namespace RegionsAddIn
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections;
	using EnvDTE;

	/// <summary>
	/// Region explorer
	/// </summary>
	public class ExplorerControl : UserControl
	{
		private ToolBar toolBar;
		private ImageList imageListButtons;
		private System.ComponentModel.IContainer components;
		private ToolBarButton buttonGoToRegion;
		private ToolBarButton buttonPasteToRegion;
		private ToolBarButton Separator;
		private ToolBarButton buttonManagerSetup;
		private Document _document;
		private RegionTree _regionTree;
		private UserPreferences _userPreferences;

		/// <summary>
		/// Class constructor
		/// </summary>
		public ExplorerControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns a reference to the object that handles tree building and retrieval
		/// </summary>
		public RegionTree RegionTree
		{
			get { return _regionTree; }
		}

		/// <summary>
		/// Get/Set user preferences to use whenever refreshing the pane
		/// </summary>
		public UserPreferences UserPreferences
		{
			get { return _userPreferences; }
			set { _userPreferences = value;	}
		}

		/// <summary>
		/// Clear the tree
		/// </summary>
		public void Clear()
		{
			_regionTree.Clear();
		}
		
		/// <summary>
		/// Refresh the tree control with data from the specified document
		/// </summary>
		/// <param name="document">Document to display</param>
		public void Refresh(Document document)
		{
			string selectedPath = string.Empty;

			if (null != _regionTree.TreeView.SelectedNode)
				selectedPath = _regionTree.TreeView.SelectedNode.FullPath;

			// Refresh the active document reference
			buttonGoToRegion.Enabled = false;
			buttonPasteToRegion.Enabled = false;
			_document = document;
					
			// Tell the tree object about user preferences
			_regionTree.UserPreferences = _userPreferences;

			// Refresh the tree
			_regionTree.BuildTree(document);

			// Reselect the last selected item if any
			_regionTree.SelectNode(selectedPath, _regionTree.TreeView.Nodes);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if ( null != components )
					components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		#region Designer generated code

		/// <summary>
		/// This call is required by the Windows.Forms Designer.
		/// Do not use the code editor to modify this method.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExplorerControl));
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.buttonGoToRegion = new System.Windows.Forms.ToolBarButton();
			this.buttonPasteToRegion = new System.Windows.Forms.ToolBarButton();
			this.Separator = new System.Windows.Forms.ToolBarButton();
			this.buttonManagerSetup = new System.Windows.Forms.ToolBarButton();
			this.imageListButtons = new System.Windows.Forms.ImageList(this.components);
			this._regionTree = new RegionTree();
			
            this.SuspendLayout();
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					this.buttonGoToRegion,
																					this.buttonPasteToRegion,
																					this.Separator,
																					this.buttonManagerSetup});
			this.toolBar.ButtonSize = new System.Drawing.Size(20, 20);
			this.toolBar.Divider = false;
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.imageListButtons;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(232, 26);
			this.toolBar.TabIndex = 1;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// buttonGoToRegion
			// 
			this.buttonGoToRegion.Enabled = false;
			this.buttonGoToRegion.ImageIndex = 0;
			this.buttonGoToRegion.Tag = "Go";
			this.buttonGoToRegion.ToolTipText = "Go To Region";
			// 
			// buttonPasteToRegion
			// 
			this.buttonPasteToRegion.Enabled = false;
			this.buttonPasteToRegion.ImageIndex = 1;
			this.buttonPasteToRegion.Tag = "Paste";
			this.buttonPasteToRegion.ToolTipText = "Paste To Region";
			// 
			// Separator
			// 
			this.Separator.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonManagerSetup
			// 
			this.buttonManagerSetup.ImageIndex = 2;
			this.buttonManagerSetup.Tag = "Setup";
			this.buttonManagerSetup.ToolTipText = "Setup Region Manager";
			// 
			// imageListButtons
			// 
			this.imageListButtons.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListButtons.ImageStream")));
			this.imageListButtons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// _regionTree
			//
			this._regionTree.ApplicationObject = null;
			this._regionTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this._regionTree.Location = new System.Drawing.Point(0, 26);
			this._regionTree.Name = "_regionTree";
			this._regionTree.Size = new System.Drawing.Size(232, 230);
			this._regionTree.TabIndex = 2;
			this._regionTree.TreeDragDrop += new System.Windows.Forms.DragEventHandler(this._regionTree_DragDrop);
			this._regionTree.TreeDragEnter += new System.Windows.Forms.DragEventHandler(this._regionTree_DragEnter);
			this._regionTree.TreeDoubleClick += new System.EventHandler(this._regionTree_DoubleClick);
			this._regionTree.TreeAfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._regionTree_AfterSelect);
			this._regionTree.TreeDragOver += new System.Windows.Forms.DragEventHandler(this._regionTree_DragOver);
			// 
			// ExplorerControl
			// 
			this.Controls.Add(this._regionTree);
			this.Controls.Add(this.toolBar);
			this.Name = "ExplorerControl";
			this.Size = new System.Drawing.Size(232, 256);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Drag enter
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="e">Event arguments</param>
		private void _regionTree_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Always refresh
			Refresh(_document);

			if (!e.Data.GetDataPresent(DataFormats.Text))
				e.Effect = DragDropEffects.None;
			else if ((0x04 == (e.KeyState & 0x04) &&
				(DragDropEffects.Move == (e.AllowedEffect & DragDropEffects.Move))))
				e.Effect = DragDropEffects.Move;
			else if ((0x08 == (e.KeyState & 0x08) &&
				(DragDropEffects.Copy == (e.AllowedEffect & DragDropEffects.Copy))))
				e.Effect = DragDropEffects.Copy;
			else if (DragDropEffects.Move == (e.AllowedEffect & DragDropEffects.Move))
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Drag over
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="e">Event arguments</param>
		private void _regionTree_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.Text))
				e.Effect = DragDropEffects.None;
			else
			{
				TreeNode node = _regionTree.TreeView.GetNodeAt(_regionTree.TreeView.PointToClient(new Point(e.X, e.Y)));
				if (null == node || !((TreeItemTagData)node.Tag).IsRegion)
					e.Effect = DragDropEffects.None;
				else if (SystemColors.GrayText == node.ForeColor)
					e.Effect = DragDropEffects.Copy;
				else if ((0x04 == (e.KeyState & 0x04) &&
					(DragDropEffects.Move == (e.AllowedEffect & DragDropEffects.Move))))
					e.Effect = DragDropEffects.Move;
				else if ((0x08 == (e.KeyState & 0x08) &&
					(DragDropEffects.Copy == (e.AllowedEffect & DragDropEffects.Copy))))
					e.Effect = DragDropEffects.Copy;
				else if (DragDropEffects.Move == (e.AllowedEffect & DragDropEffects.Move))
					e.Effect = DragDropEffects.Move;
				else
					e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Drag drop
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="e">Event arguments</param>
		private void _regionTree_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.Text))
			{
				TreeNode node = _regionTree.TreeView.GetNodeAt(_regionTree.TreeView.PointToClient(new Point(e.X, e.Y)));
				if (null != node && ((TreeItemTagData)node.Tag).IsRegion)
				{
					string text = (string)e.Data.GetData(DataFormats.Text);
					if ((DragDropEffects.Move == e.Effect) ||
						(DragDropEffects.Copy == e.Effect))
					{
						// Add to region
						_regionTree.AddTextToRegion((TreeItemTagData)node.Tag, text, 0);
						_regionTree.BuildTree(_document);
					}
				}
			}
		}

		/// <summary>
		/// Toolbar button click
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event arguments</param>
		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			switch (e.Button.Tag.ToString())
			{
				case "Go":
					if (((TreeItemTagData)_regionTree.SelectedNode.Tag).IsRegion)
						GoToRegion(_regionTree.SelectedNode);
					break;

				case "Paste":
					if (((TreeItemTagData)_regionTree.SelectedNode.Tag).IsRegion)
					{
						// Get the text to insert, if any
						string text = string.Empty;
						try
						{
							IDataObject dataObject = Clipboard.GetDataObject();
							if (dataObject.GetDataPresent(DataFormats.Text))
								text = dataObject.GetData(DataFormats.Text).ToString();
						}
						catch (Exception)
						{
							MessageBox.Show ("An error occured while pasting data.");
							break;
						}

						// Paste
						_regionTree.AddTextToRegion((TreeItemTagData)_regionTree.SelectedNode.Tag, text, 0);
					}
					break;

				case "Setup":
					AddinSetup setupDlg = new AddinSetup(_userPreferences);
					setupDlg.ShowDialog();
					setupDlg.Dispose();
					break;
			}
		}

		/// <summary>
		/// Node selected
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="e">Event arguments</param>
		private void _regionTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Adjust toolbar buttons
			if (null != _regionTree.SelectedNode)
				if (((TreeItemTagData)_regionTree.SelectedNode.Tag).IsRegion)
				{
					buttonGoToRegion.Enabled = true;
					buttonPasteToRegion.Enabled = true;
				}
				else
				{
					buttonGoToRegion.Enabled = false;
					buttonPasteToRegion.Enabled = false;
				}
			else
			{
				buttonGoToRegion.Enabled = false;
				buttonPasteToRegion.Enabled = false;
			}
		}

		/// <summary>
		/// Double click
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event arguments</param>
		private void _regionTree_DoubleClick(object sender, EventArgs e)
		{
			if (_regionTree.SelectedNode != null && ((TreeItemTagData)_regionTree.SelectedNode.Tag).IsRegion)
				GoToRegion(_regionTree.SelectedNode);
		}

		/// <summary>
		/// Move to the selected item in the document
		/// </summary>
		/// <param name="node">Node</param>
		private void GoToRegion(TreeNode node)
		{
			bool findActive = false;
			foreach (Window window in _document.Windows)
			{
				// Set the window focus
				if (window.Object.GetType().ToString() != "Microsoft.VisualStudio.Designer.Host.DesignerHost")
				{
					// Activate the last one found
					window.SetFocus();
					findActive = true;
				}
			}
			if (!findActive)
				_regionTree.ApplicationObject.StatusBar.Text = "Unable to find active document";
			else
			{
				// Move to the item
				try
				{
					TextDocument textDoc = _document.Object("TextDocument") as TextDocument;
					textDoc.Selection.MoveTo(((TreeItemTagData)node.Tag).StartLine, 1, false);
				}
				catch (ArgumentException)
				{
					// In case a region is hidden in an outlined area...
					// Get a line to expand for every parent tree level (start from end)
					// Every parent has an inner node, except the last one, which we have
					// to handle.  Because of this we start with the last node, the current one.
					TreeNode iterateNode = node.Parent;
					ArrayList lineList = new ArrayList();
					lineList.Insert(0, ((TreeItemTagData)node.Tag).StartLine);
					while (null != iterateNode)
					{
						lineList.Insert(0, ((TreeItemTagData)iterateNode.Tag).StartLine);
						iterateNode = iterateNode.Parent;
					}

					// Expand every parent before trying to move to the node one more time
					foreach (int line in lineList)
					{
						int thisIndex = lineList.IndexOf(line);
						try
						{
							TextDocument textDoc = _document.Object("TextDocument") as TextDocument;
							textDoc.Selection.MoveTo(line, 1, false);
						}
						catch (ArgumentException)
						{
							// Expand outlining; the first line has no parent to expand
							if (thisIndex == 0)
								break;
							int previousLine = (int)lineList[thisIndex - 1];
							ExpandOutline(previousLine);

							TextDocument textDoc = _document.Object("TextDocument") as TextDocument;
							textDoc.Selection.MoveTo(line, 1, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Move to the selected line and expand outlining
		/// </summary>
		/// <param name="line">Line to move to</param>
		private void ExpandOutline(int line)
		{
			// Move to line
			TextDocument textDoc = _document.Object("TextDocument") as TextDocument;
			textDoc.Selection.MoveTo(line, 1, false);
			
			// Set the window focus (for the command to work)
			Window window = _document.ActiveWindow;
			window.SetFocus();
		
			// Expand outlining
			_regionTree.ApplicationObject.ExecuteCommand("Edit.ToggleOutliningExpansion", "");
		}
	}
}
