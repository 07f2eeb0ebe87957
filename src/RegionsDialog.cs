/*
 * Shows a modal dialog for choosing a node in a tree of the document's regions, optionally
 * entering a new region name, and keeping a list of reusable region names as templates. On load,
 * the tree is built from the document, and the templates are read line by line from templates.txt
 * in a RegionsAddIn folder under the application's startup path. OK writes the whole list back to
 * that file, but only if a name was added. Double-clicking the tree or a template goes through the
 * same OK handler. After the dialog closes, callers read RegionName and TargetRegion.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;
using EnvDTE;
using System.IO;

namespace RegionsAddIn
{
	public class RegionsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox checkBoxNewRegion;
		private System.Windows.Forms.TextBox textBoxNewRegion;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private int selectionTopLine;
		private int selectionBottomLine;
		private bool atStartOfBottomLine;
		private System.Windows.Forms.ListBox listBoxTemplate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBoxAddToTemplates;
		private _DTE applicationObject;
		private Document document;
		private RegionTree _regionTree;
		/// <summary>
		/// Holds the selected node's tag. It is null when the node is grayed, and it is reset on OK
		/// to null unless the tag is a region.
		/// </summary>
		private TreeItemTagData _targetRegion;
		private System.ComponentModel.IContainer components = null;

		public RegionsDialog(Document document, int selectionTopLine, int selectionBottomLine, bool atStartOfBottomLine)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.selectionTopLine = selectionTopLine;
			this.selectionBottomLine = selectionBottomLine;
			this.atStartOfBottomLine = atStartOfBottomLine;
			listBoxTemplate.Enabled = false;

			applicationObject = applicationObject;
			this.document = document;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.checkBoxNewRegion = new System.Windows.Forms.CheckBox();
			this.textBoxNewRegion = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.listBoxTemplate = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.checkBoxAddToTemplates = new System.Windows.Forms.CheckBox();
			this._regionTree = new RegionsAddIn.RegionTree();
			this.SuspendLayout();
			// 
			// checkBoxNewRegion
			// 
			this.checkBoxNewRegion.Location = new System.Drawing.Point(8, 184);
			this.checkBoxNewRegion.Name = "checkBoxNewRegion";
			this.checkBoxNewRegion.Size = new System.Drawing.Size(168, 16);
			this.checkBoxNewRegion.TabIndex = 1;
			this.checkBoxNewRegion.Text = "Add new Region";
			this.checkBoxNewRegion.Click += new System.EventHandler(this.checkBoxNewRegion_Click);
			// 
			// textBoxNewRegion
			// 
			this.textBoxNewRegion.Enabled = false;
			this.textBoxNewRegion.Location = new System.Drawing.Point(8, 208);
			this.textBoxNewRegion.Name = "textBoxNewRegion";
			this.textBoxNewRegion.Size = new System.Drawing.Size(376, 20);
			this.textBoxNewRegion.TabIndex = 2;
			this.textBoxNewRegion.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(120, 240);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(216, 240);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(168, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Existing Regions";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// listBoxTemplate
			// 
			this.listBoxTemplate.Enabled = false;
			this.listBoxTemplate.Location = new System.Drawing.Point(208, 24);
			this.listBoxTemplate.Name = "listBoxTemplate";
			this.listBoxTemplate.Size = new System.Drawing.Size(192, 147);
			this.listBoxTemplate.Sorted = true;
			this.listBoxTemplate.TabIndex = 6;
			this.listBoxTemplate.DoubleClick += new System.EventHandler(this.listBoxTemplate_DoubleClick);
			this.listBoxTemplate.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBoxTemplate_MouseUp);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(208, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Templates";
			// 
			// checkBoxAddToTemplates
			// 
			this.checkBoxAddToTemplates.Location = new System.Drawing.Point(208, 184);
			this.checkBoxAddToTemplates.Name = "checkBoxAddToTemplates";
			this.checkBoxAddToTemplates.Size = new System.Drawing.Size(168, 16);
			this.checkBoxAddToTemplates.TabIndex = 8;
			this.checkBoxAddToTemplates.Text = "Add to templates";
			// 
			// _regionTree
			// 
			this._regionTree.ApplicationObject = null;
			this._regionTree.Location = new System.Drawing.Point(8, 24);
			this._regionTree.Name = "_regionTree";
			this._regionTree.Size = new System.Drawing.Size(192, 147);
			this._regionTree.TabIndex = 0;
			this._regionTree.TreeDoubleClick += new System.EventHandler(this._regionTree_DoubleClick);
			this._regionTree.TreeAfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._regionTree_AfterSelect);
			// 
			// RegionsDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(410, 272);
			this.ControlBox = false;
			this.Controls.Add(this._regionTree);
			this.Controls.Add(this.checkBoxAddToTemplates);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBoxTemplate);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxNewRegion);
			this.Controls.Add(this.checkBoxNewRegion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "RegionsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Existing Regions Dialog";
			this.Load += new System.EventHandler(this.RegionsDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public RegionTree RegionTree { get { return _regionTree; } }
		public string RegionName 
		{
			// Yields an empty string whenever the checkbox is unchecked, so callers can treat
			// empty as "no new region".
			get { return checkBoxNewRegion.Checked ? textBoxNewRegion.Text : String.Empty; } 
			set { textBoxNewRegion.Text = value; }
		}
		public TreeItemTagData TargetRegion { get { return _targetRegion; } }

		private void RegionsDialog_Load(object sender, System.EventArgs e)
		{
			_regionTree.BuildTree(document);
			string pathName = Application.StartupPath + @"\RegionsAddIn";
			DirectoryInfo di = new DirectoryInfo(pathName);
			// Creates the folder up front so that a later save in buttonOK_Click has somewhere to
			// write.
			if(! di.Exists) Directory.CreateDirectory(pathName);
			string fileName = pathName + @"\templates.txt";
			FileInfo file = new FileInfo(fileName);
			if (file.Exists)
			{
				StreamReader sourceFile = new StreamReader(fileName);
				// Each line becomes one item. Because the list box is Sorted, items display
				// alphabetically, and any later save writes them back in that order.
				for(string sourceLine = sourceFile.ReadLine(); sourceLine != null; sourceLine = sourceFile.ReadLine())
					listBoxTemplate.Items.Add(sourceLine);

				sourceFile.Close();
			}
			_regionTree.TreeView.HideSelection = false;
		}

		private void checkBoxNewRegion_Click(object sender, System.EventArgs e)
		{
			// The template list follows the checkbox too. Template double-clicks can therefore
			// only happen while a new name is being entered.
			textBoxNewRegion.Enabled = checkBoxNewRegion.Checked;
			if (textBoxNewRegion.Enabled) textBoxNewRegion.Focus();
			else textBoxNewRegion.Text = String.Empty;
			listBoxTemplate.Enabled = checkBoxNewRegion.Checked;
		}
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if (checkBoxNewRegion.Checked && textBoxNewRegion.Text.Length == 0)
			{
				errorProvider.SetError(textBoxNewRegion, "Cannot be zero length");
				// DialogResult.None keeps the form open. It also tells _regionTree_DoubleClick not
				// to close.
				DialogResult = DialogResult.None;
			}
			else
			{
				if (checkBoxAddToTemplates.Checked)
				{
					bool addToList = false;
					if (checkBoxNewRegion.Checked)
					{
						// IndexOf uses string equality, so only exact, case-sensitive duplicates
						// are skipped. For example, "Fields" and "fields" are both kept.
						if (listBoxTemplate.Items.IndexOf(RegionName) == -1)
						{
							listBoxTemplate.Items.Add(RegionName);
							addToList = true;
						}
					}
					else //nested level node is selected
					{
						// Without a new name, the selected tree node's text becomes the template
						// instead.
						if (listBoxTemplate.Items.IndexOf(_regionTree.TreeView.SelectedNode.Text) == -1)
						{
							listBoxTemplate.Items.Add(_regionTree.TreeView.SelectedNode.Text);
							addToList = true;
						}
					}
					//only need to save new items to list to save file.
					if(addToList)
					{
						string pathName = Application.StartupPath + @"\RegionsAddIn";
						DirectoryInfo di = new DirectoryInfo(pathName);
						if(! di.Exists) Directory.CreateDirectory(pathName);
						string fileName = pathName + @"\templates.txt";
						// Overwrites the file with the complete list rather than appending, so the
						// file always mirrors the list box.
						StreamWriter sourceFile = new StreamWriter(fileName);
						for (int n = 0; n < listBoxTemplate.Items.Count; n++)
							sourceFile.WriteLine(listBoxTemplate.Items[n]);
						sourceFile.Close();
					}
				}
				// Casts the tag as TreeItemTagData and keeps it only for region nodes. Other nodes
				// leave TargetRegion null.
				if (((TreeItemTagData)_regionTree.TreeView.SelectedNode.Tag).IsRegion) _targetRegion = (TreeItemTagData)_regionTree.TreeView.SelectedNode.Tag;
				else _targetRegion = null;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void _regionTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(_regionTree.SelectedNode != null)
				if (_regionTree.SelectedNode.ForeColor != SystemColors.GrayText)
				{
					buttonOK.Enabled = true;
					checkBoxNewRegion.Enabled = true;
					checkBoxAddToTemplates.Enabled = true;
					_targetRegion = (TreeItemTagData)_regionTree.SelectedNode.Tag;
				}
				else	// no modifications allowed
				{
					buttonOK.Enabled = false;
					checkBoxNewRegion.Enabled = false;
					checkBoxAddToTemplates.Enabled = false;
					textBoxNewRegion.Enabled = false;
					_targetRegion = null;
				}
			else
			{
				buttonOK.Enabled = false;
				checkBoxNewRegion.Enabled = false;
				checkBoxAddToTemplates.Enabled = false;
			}
		}

		private void _regionTree_DoubleClick(object sender, System.EventArgs e)
		{
			if (_regionTree.SelectedNode != null && _regionTree.SelectedNode.ForeColor != SystemColors.GrayText)
			{
				// Runs full validation first. If the name was empty, the None result from
				// buttonOK_Click stops the close.
				this.buttonOK_Click(sender, e);
				if (this.DialogResult != DialogResult.None)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}

		private void listBoxTemplate_DoubleClick(object sender, System.EventArgs e)
		{
			// Copies the selected template into the text box before OK, so RegionName returns that
			// template.
			this.listBoxTemplate_MouseUp(sender, null);
			this.buttonOK_Click(sender,null);
		}

		private void listBoxTemplate_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Skips the copy when nothing is selected, for example after a click below the last
			// item.
			if (listBoxTemplate.SelectedIndex != -1 && listBoxTemplate.Items[listBoxTemplate.SelectedIndex] != null)
				textBoxNewRegion.Text = (string)listBoxTemplate.Items[listBoxTemplate.SelectedIndex];
		}
	}
}
