/*
 * A modal settings dialog that edits a shared UserPreferences object in place. On Load it copies
 * the four blank-line counts and the three region-name flags from the preferences into its
 * controls. When OK is clicked it writes the control values back and calls Save. Cancel closes the
 * dialog without touching the preferences. The extract-arguments box is enabled only while the
 * extract-name box is checked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RegionsAddIn
{
	public class AddinSetup : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// The four spinners use Maximum 9 and the default Minimum 0, so each blank-line count the
		/// dialog can produce is in the range 0–9.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDownBeforeRegion;
		private System.Windows.Forms.NumericUpDown numericUpDownAfterRegion;
		private System.Windows.Forms.NumericUpDown numericUpDownBeforeText;
		private System.Windows.Forms.NumericUpDown numericUpDownAfterText;
        private System.Windows.Forms.CheckBox checkBoxExtractName;
        private System.Windows.Forms.CheckBox checkBoxExtractArgs;
		private System.Windows.Forms.CheckBox checkBoxEndRegionAddName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
        /// <summary>
        /// The caller's own instance, not a copy, so values written in buttonOK_Click are visible
        /// to the caller as soon as the dialog closes.
        /// </summary>
        private UserPreferences _userPreferences;
		public UserPreferences UserPreferences
		{
			get { return _userPreferences; }
		}
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Preferences are only stored here. The controls are filled in the Load handler, after
		/// InitializeComponent has created them.
		/// </summary>
		public AddinSetup(UserPreferences preferences)
		{
            InitializeComponent();

            _userPreferences = preferences;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.numericUpDownBeforeRegion = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownAfterRegion = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.numericUpDownAfterText = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownBeforeText = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.checkBoxEndRegionAddName = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.checkBoxExtractName = new System.Windows.Forms.CheckBox();
			this.checkBoxExtractArgs = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBeforeRegion)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfterRegion)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfterText)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBeforeText)).BeginInit();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.numericUpDownBeforeRegion);
			this.groupBox1.Controls.Add(this.numericUpDownAfterRegion);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Location = new System.Drawing.Point(6, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 72);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Create New Region";
			// 
			// numericUpDownBeforeRegion
			// 
			this.numericUpDownBeforeRegion.Location = new System.Drawing.Point(240, 16);
			this.numericUpDownBeforeRegion.Maximum = new System.Decimal(new int[] {
																					  9,
																					  0,
																					  0,
																					  0});
			this.numericUpDownBeforeRegion.Name = "numericUpDownBeforeRegion";
			this.numericUpDownBeforeRegion.Size = new System.Drawing.Size(32, 20);
			this.numericUpDownBeforeRegion.TabIndex = 1;
			// 
			// numericUpDownAfterRegion
			// 
			this.numericUpDownAfterRegion.Location = new System.Drawing.Point(240, 40);
			this.numericUpDownAfterRegion.Maximum = new System.Decimal(new int[] {
																					 9,
																					 0,
																					 0,
																					 0});
			this.numericUpDownAfterRegion.Name = "numericUpDownAfterRegion";
			this.numericUpDownAfterRegion.Size = new System.Drawing.Size(32, 20);
			this.numericUpDownAfterRegion.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(224, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Minimum blank lines before region";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(224, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Minimum blank lines after region";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.numericUpDownAfterText);
			this.groupBox2.Controls.Add(this.numericUpDownBeforeText);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Location = new System.Drawing.Point(6, 88);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(280, 72);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Add To Region";
			// 
			// numericUpDownAfterText
			// 
			this.numericUpDownAfterText.Location = new System.Drawing.Point(240, 40);
			this.numericUpDownAfterText.Maximum = new System.Decimal(new int[] {
																				   9,
																				   0,
																				   0,
																				   0});
			this.numericUpDownAfterText.Name = "numericUpDownAfterText";
			this.numericUpDownAfterText.Size = new System.Drawing.Size(32, 20);
			this.numericUpDownAfterText.TabIndex = 3;
			// 
			// numericUpDownBeforeText
			// 
			this.numericUpDownBeforeText.Location = new System.Drawing.Point(240, 16);
			this.numericUpDownBeforeText.Maximum = new System.Decimal(new int[] {
																					9,
																					0,
																					0,
																					0});
			this.numericUpDownBeforeText.Name = "numericUpDownBeforeText";
			this.numericUpDownBeforeText.Size = new System.Drawing.Size(32, 20);
			this.numericUpDownBeforeText.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(224, 20);
			this.label3.TabIndex = 0;
			this.label3.Text = "Minimum blank lines before inserted text";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(224, 20);
			this.label4.TabIndex = 2;
			this.label4.Text = "Minimum blank lines after inserted text";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(61, 256);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(157, 256);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// checkBoxEndRegionAddName
			// 
			this.checkBoxEndRegionAddName.Location = new System.Drawing.Point(8, 56);
			this.checkBoxEndRegionAddName.Name = "checkBoxEndRegionAddName";
			this.checkBoxEndRegionAddName.Size = new System.Drawing.Size(264, 16);
			this.checkBoxEndRegionAddName.TabIndex = 1;
			this.checkBoxEndRegionAddName.Text = "Add region name to #endregion (C# Only)";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.checkBoxEndRegionAddName);
			this.groupBox3.Controls.Add(this.checkBoxExtractName);
			this.groupBox3.Controls.Add(this.checkBoxExtractArgs);
			this.groupBox3.Location = new System.Drawing.Point(8, 168);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(280, 80);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Region Name";
			// 
			// checkBoxExtractName
			// 
			this.checkBoxExtractName.Location = new System.Drawing.Point(8, 16);
			this.checkBoxExtractName.Name = "checkBoxExtractName";
			this.checkBoxExtractName.Size = new System.Drawing.Size(264, 16);
			this.checkBoxExtractName.TabIndex = 0;
			this.checkBoxExtractName.Text = "Extract name from selection";
			this.checkBoxExtractName.CheckedChanged += new System.EventHandler(this.checkBoxExtractName_CheckedChanged);
			// 
			// checkBoxExtractArgs
			// 
			this.checkBoxExtractArgs.Location = new System.Drawing.Point(24, 32);
			this.checkBoxExtractArgs.Name = "checkBoxExtractArgs";
			this.checkBoxExtractArgs.Size = new System.Drawing.Size(232, 16);
			this.checkBoxExtractArgs.TabIndex = 0;
			this.checkBoxExtractArgs.Text = "Extract arguments from selection";
			// 
			// AddinSetup
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(292, 288);
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AddinSetup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Regions AddIn Setup";
			this.Load += new System.EventHandler(this.AddinSetup_Load);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBeforeRegion)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfterRegion)).EndInit();
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfterText)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBeforeText)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void AddinSetup_Load(object sender, System.EventArgs e)
		{
            // NumericUpDown rejects values outside Minimum..Maximum, so stored counts must already
            // lie in 0–9 or Load throws.
            numericUpDownBeforeRegion.Value = _userPreferences.LinesBeforeRegion;
            numericUpDownAfterRegion.Value = _userPreferences.LinesAfterRegion;

            numericUpDownBeforeText.Value = _userPreferences.LinesBeforeText;
            numericUpDownAfterText.Value = _userPreferences.LinesAfterText;

            checkBoxExtractName.Checked = _userPreferences.ExtractName;
            // Enabled is set from the restored name flag so the dependent box starts in the
            // correct state even if CheckedChanged did not fire.
            checkBoxExtractArgs.Enabled = checkBoxExtractName.Checked;
            checkBoxExtractArgs.Checked = _userPreferences.ExtractArgs;

			checkBoxEndRegionAddName.Checked = _userPreferences.AddNameToEndRegion;
        }

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
            // The decimal spinner values are whole numbers, since DecimalPlaces stays at 0, so the
            // int cast loses nothing.
            _userPreferences.LinesBeforeRegion = (int)numericUpDownBeforeRegion.Value;
            _userPreferences.LinesAfterRegion = (int)numericUpDownAfterRegion.Value;

			_userPreferences.LinesBeforeText = (int)numericUpDownBeforeText.Value;
			_userPreferences.LinesAfterText = (int)numericUpDownAfterText.Value;

			_userPreferences.ExtractName = checkBoxExtractName.Checked;
			_userPreferences.ExtractArgs = checkBoxExtractArgs.Checked;

			_userPreferences.AddNameToEndRegion = checkBoxEndRegionAddName.Checked;

            // Save runs only on OK. The Cancel button reaches neither this handler nor any of the
            // assignments above.
            _userPreferences.Save();
        }

		/// <summary>
		/// Keeps the arguments option usable only while name extraction is on. The box's checked
		/// state is kept and still saved on OK even when it is disabled.
		/// </summary>
		private void checkBoxExtractName_CheckedChanged(object sender, System.EventArgs e)
		{
			checkBoxExtractArgs.Enabled = checkBoxExtractName.Checked;
		}
	}
}
