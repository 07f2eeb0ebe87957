/*
 * Collects a region name for the caller, starting from the text passed to the constructor, and
 * offers a sorted list of template names that the Load handler reads from templates.txt in a
 * RegionsAddIn folder under the startup path. Clicking a template copies it into the text box, and
 * double-clicking also runs the OK handler. OK rejects an empty name; otherwise, if the checkbox
 * is set and the name is not yet listed, it adds the name and rewrites the whole file from the
 * list.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace RegionsAddIn
{
	public class NewRegionDialog : System.Windows.Forms.Form
	{
		#region Winform object hookup

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.TextBox textBoxNewRegion;
		private System.Windows.Forms.CheckBox checkBoxAddToTemplates;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox listBoxTemplate;
		#endregion

		public string RegionName
		{
			get
			{
				// Returned as typed, with no trimming, so a name of only spaces passes the length
				// check in OK.
				return textBoxNewRegion.Text;
			}
		}

		private System.ComponentModel.Container components = null;

		public NewRegionDialog( string regionName )
		{
			InitializeComponent();
			textBoxNewRegion.Text = regionName;
		}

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

		private void InitializeComponent()
		{
			this.textBoxNewRegion = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.checkBoxAddToTemplates = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.listBoxTemplate = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// textBoxNewRegion
			// 
			this.textBoxNewRegion.Location = new System.Drawing.Point(6, 208);
			this.textBoxNewRegion.Name = "textBoxNewRegion";
			this.textBoxNewRegion.Size = new System.Drawing.Size(264, 20);
			this.textBoxNewRegion.TabIndex = 0;
			this.textBoxNewRegion.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(57, 240);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(161, 240);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// checkBoxAddToTemplates
			// 
			this.checkBoxAddToTemplates.Location = new System.Drawing.Point(62, 184);
			this.checkBoxAddToTemplates.Name = "checkBoxAddToTemplates";
			this.checkBoxAddToTemplates.Size = new System.Drawing.Size(168, 16);
			this.checkBoxAddToTemplates.TabIndex = 11;
			this.checkBoxAddToTemplates.Text = "Add to templates";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(6, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 16);
			this.label2.TabIndex = 10;
			this.label2.Text = "Templates";
			// 
			// listBoxTemplate
			// 
			this.listBoxTemplate.Location = new System.Drawing.Point(6, 24);
			this.listBoxTemplate.Name = "listBoxTemplate";
			this.listBoxTemplate.Size = new System.Drawing.Size(280, 147);
			this.listBoxTemplate.Sorted = true;
			this.listBoxTemplate.TabIndex = 9;
			this.listBoxTemplate.DoubleClick += new System.EventHandler(this.listBoxTemplate_DoubleClick);
			this.listBoxTemplate.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBoxTemplate_MouseUp);
			// 
			// NewRegionDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(292, 272);
			this.ControlBox = false;
			this.Controls.Add(this.checkBoxAddToTemplates);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBoxTemplate);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxNewRegion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "NewRegionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Region Name";
			this.Load += new System.EventHandler(this.NewRegionDialog_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if (0 == textBoxNewRegion.Text.Length)
			{
				// Nothing entered.
				errorProvider.SetError(textBoxNewRegion, "Cannot be zero length");
				// Resetting to None keeps the form open so the user can correct the name while the
				// error icon shows.
				DialogResult = DialogResult.None;
			}
			else
			{
				// IndexOf stops the same template text from being added twice.
				if (checkBoxAddToTemplates.Checked && (-1 == listBoxTemplate.Items.IndexOf(RegionName)))
				{
					// Add to template list
					listBoxTemplate.Items.Add(RegionName);

					// Save the list of templates to file as well
					string path = Application.StartupPath + @"\RegionsAddIn";
					DirectoryInfo directoryInfo = new DirectoryInfo(path);
					if (!directoryInfo.Exists)
						Directory.CreateDirectory(path);
					path = path + @"\templates.txt";
					// The file is overwritten with every list item, so it is saved in the list's
					// sorted order, one name per line.
					StreamWriter fileWriter = new StreamWriter(path);
					for (int index = 0; index < listBoxTemplate.Items.Count; index++)
						fileWriter.WriteLine(listBoxTemplate.Items[index]);
					fileWriter.Close();
				}

				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void NewRegionDialog_Load(object sender, System.EventArgs e)
		{
			// Reload the list of templates from file if present
			string path = Application.StartupPath + @"\RegionsAddIn";
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			// The folder is created even when only reading, so a later save to it can open the
			// file.
			if (!directoryInfo.Exists)
				Directory.CreateDirectory(path);
			path = path + @"\templates.txt";
			FileInfo fileInfo = new FileInfo(path);
			if (fileInfo.Exists)
			{
				StreamReader fileReader = new StreamReader(path);
				string lineText = fileReader.ReadLine();
				while (null != lineText)
				{
					listBoxTemplate.Items.Add(lineText);
					lineText = fileReader.ReadLine();
				}
				fileReader.Close();
			}
		}

		private void listBoxTemplate_DoubleClick(object sender, System.EventArgs e)
		{
			// Passing null arguments works because neither handler reads them; with no selection
			// the text box keeps its old text before OK runs.
			listBoxTemplate_MouseUp(sender, null);
			buttonOK_Click(sender, null);
		}

		private void listBoxTemplate_MouseUp(object sender, MouseEventArgs e)
		{
			if (-1 != listBoxTemplate.SelectedIndex && null != listBoxTemplate.Items[listBoxTemplate.SelectedIndex])
				textBoxNewRegion.Text = (string)listBoxTemplate.Items[listBoxTemplate.SelectedIndex];
		}
	}
}
