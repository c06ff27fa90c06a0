/*
 * Shows a modal check-in dialog and exposes three results: whether to keep the checkout, a
 * comment, and whether to publish as a major version. The constructor uses the library's
 * minor-version setting and the multi-file flag to choose which version radios are usable and what
 * they show. The OK handler first calls CheckandWarnLotsofFilesSelected with the two flags the
 * constructor stored, then copies the control states into the properties and closes with OK.
 * Callers should read the properties only after ShowDialog returns OK.
 */
using SELVARIA.Shell.SP.SPContextMenu.Helpers;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// Modal check-in dialog. Its results are read from the controls only when OK is accepted, so
    /// after Cancel Comment stays null.
    /// </summary>
    public class CheckInVersionMetroForm : BaseMetroForm, ICheckInForm
    {
        /// <summary>
        /// Stored only so the OK handler can pass them to CheckandWarnLotsofFilesSelected.
        /// </summary>
        private readonly bool m_IsMultipleFilesSelected;
        private readonly bool m_IsOverCount;

        private System.ComponentModel.IContainer components;
        private MetroButton button1;
        private MetroButton button2;
        private MetroTextBox tbComments;
        private MetroLabel label2;
        private MetroLabel label3;
        private MetroLabel label4;
        private MetroLabel label5;
        private MetroLabel label6;
        private MetroLabel label7;
        private MetroRadioButton rbYes;
        private MetroRadioButton rbNo;
        private MetroLabel label1;
        private MetroLabel label8;
        private MetroLabel label9;
        private MetroRadioButton rbMinor;
        private MetroRadioButton rbMajor;
        private MetroLabel lbMinorDesc;
        private MetroLabel lbMajorDesc;
        private MetroPanel panel1;
        private MetroPanel panel2;

        /// <summary>
        /// Becomes true in the constructor only for several files without minor versions. Otherwise
        /// only the OK handler sets it, and only while the major radio is enabled.
        /// </summary>
        public bool PublishAsMajor { get; private set; }
        public bool KeepCheckout { get; private set; }

        public string Comment { get; private set; }

        public CheckInVersionMetroForm(bool IsMinorVersionsEnabled, int CurrentMajor, int CurrentMinor, bool isMultipleFilesSelected, bool IsOverCount)
        {
            // Must run first, because every control field is null until it is called.
            InitializeComponent();

            // Comes after InitializeComponent, so this icon replaces the one that method loads
            // from resources.
            Icon = O365Helper.IsSPorSPO();

            m_IsMultipleFilesSelected = isMultipleFilesSelected;

            m_IsOverCount = IsOverCount;

            // Without minor versions there is no version to pick, so OK is enabled at once.
            button1.Enabled = !IsMinorVersionsEnabled;

            // The version radios and their descriptions start disabled in the designer. They are
            // enabled only when the library allows minor versions.
            if (isMultipleFilesSelected)
            {
                if (IsMinorVersionsEnabled)
                {
                    rbMajor.Enabled = true;
                    rbMinor.Enabled = true;
                    lbMajorDesc.Enabled = true;
                    lbMinorDesc.Enabled = true;
                }
                else
                {
                    PublishAsMajor = true;
                }

                // With several files no single version number applies, so the radios get generic
                // text and the descriptions are cleared.
                tbComments.Text = ResourceStrings.TEXT_DEFAULT_BULKCHECKIN_TEXT;
                rbMajor.Text = ResourceStrings.TEXT_CHECKINAS_MAJOR;
                rbMinor.Text = ResourceStrings.TEXT_CHECKINAS_MINOR;
                lbMinorDesc.Text = string.Empty;
                lbMajorDesc.Text = string.Empty;
            }
            else
            {
                // A single file without minor versions keeps the designer's disabled radios with
                // their placeholder text.
                if (IsMinorVersionsEnabled)
                {
                    rbMajor.Enabled = true;
                    rbMinor.Enabled = true;
                    lbMajorDesc.Enabled = true;
                    lbMinorDesc.Enabled = true;
                    // Major shows the next major version, and minor shows the current numbers
                    // unchanged: 2 and 1 give "3.0" and "2.1".
                    rbMajor.Text = $"{(CurrentMajor + 1)}.0";
                    rbMinor.Text = $"{(CurrentMajor)}.{(CurrentMinor)}";
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // When this returns false the dialog stays open and nothing is recorded.
            if (CheckandWarnLotsofFilesSelected(m_IsMultipleFilesSelected, m_IsOverCount))
            {
                // The designer checks rbNo, so the checkout is released unless the user picks Yes.
                this.KeepCheckout = rbYes.Checked;
                this.Comment = tbComments.Text;
                // A version radio that could not be picked leaves PublishAsMajor as set above.
                if (rbMajor.Enabled)
                    this.PublishAsMajor = rbMajor.Checked;
                // OK has no DialogResult in the designer, unlike Cancel, so the result is set here
                // before the form closes.
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Forwards to the Form's modal call, so callers holding ICheckInForm get its DialogResult.
        /// </summary>
        DialogResult ICheckInForm.ShowDialog()
        {
            return this.ShowDialog();
        }

        /// <summary>
        /// With minor versions OK starts disabled, and only a change of either version radio
        /// enables it.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            button1.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Yes/No radios sit in panel2 and the version radios in panel1, so they form two
        /// independent radio groups. Both version radios start disabled and unchecked, which is why
        /// OK stays disabled until a version is picked when minor versions are on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckInVersionMetroForm));
            this.button1 = new MetroButton();
            this.button2 = new MetroButton();
            this.tbComments = new MetroTextBox();
            this.label2 = new MetroLabel();
            this.label3 = new MetroLabel();
            this.label4 = new MetroLabel();
            this.label5 = new MetroLabel();
            this.label6 = new MetroLabel();
            this.label7 = new MetroLabel();
            this.rbYes = new MetroRadioButton();
            this.rbNo = new MetroRadioButton();
            this.label1 = new MetroLabel();
            this.label8 = new MetroLabel();
            this.label9 = new MetroLabel();
            this.rbMinor = new MetroRadioButton();
            this.rbMajor = new MetroRadioButton();
            this.lbMinorDesc = new MetroLabel();
            this.lbMajorDesc = new MetroLabel();
            this.panel1 = new MetroPanel();
            this.panel2 = new MetroPanel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.Enabled = false;
            this.button1.Location = new Point(596, 410);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "OK";
            this.button1.UseSelectable = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button2.CausesValidation = false;
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(515, 410);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.UseSelectable = true;
            // 
            // tbComments
            // 
            this.tbComments.CustomButton.Image = null;
            this.tbComments.CustomButton.Location = new Point(222, 1);
            this.tbComments.CustomButton.Name = "";
            this.tbComments.CustomButton.Size = new Size(91, 91);
            this.tbComments.CustomButton.Style = MetroColorStyle.Blue;
            this.tbComments.CustomButton.TabIndex = 1;
            this.tbComments.CustomButton.Theme = MetroThemeStyle.Light;
            this.tbComments.CustomButton.UseSelectable = true;
            this.tbComments.CustomButton.Visible = false;
            this.tbComments.Lines = new string[0];
            this.tbComments.Location = new Point(354, 295);
            this.tbComments.MaxLength = 32767;
            this.tbComments.Multiline = true;
            this.tbComments.Name = "tbComments";
            this.tbComments.PasswordChar = '\0';
            this.tbComments.ScrollBars = ScrollBars.None;
            this.tbComments.SelectedText = "";
            this.tbComments.SelectionLength = 0;
            this.tbComments.SelectionStart = 0;
            this.tbComments.ShortcutsEnabled = true;
            this.tbComments.Size = new Size(314, 93);
            this.tbComments.TabIndex = 2;
            this.tbComments.UseSelectable = true;
            this.tbComments.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.tbComments.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(23, 176);
            this.label2.Name = "label2";
            this.label2.Size = new Size(114, 19);
            this.label2.TabIndex = 4;
            this.label2.Text = "Retain Check Out ";
            // 
            // label3
            // 
            this.label3.Location = new Point(23, 194);
            this.label3.Name = "label3";
            this.label3.Size = new Size(315, 70);
            this.label3.TabIndex = 5;
            this.label3.Text = "Other users will not see your changes until you check in. If you wish to continue editing, you can retain your check out after checking in.";
            this.label3.WrapToLine = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(23, 281);
            this.label4.Name = "label4";
            this.label4.Size = new Size(73, 19);
            this.label4.TabIndex = 6;
            this.label4.Text = "Comments";
            // 
            // label5
            // 
            this.label5.Location = new Point(23, 300);
            this.label5.Name = "label5";
            this.label5.Size = new Size(315, 70);
            this.label5.TabIndex = 7;
            this.label5.Text = "Type comments describing what has changed in this version.";
            this.label5.WrapToLine = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(351, 178);
            this.label6.Name = "label6";
            this.label6.Size = new Size(239, 19);
            this.label6.TabIndex = 8;
            this.label6.Text = "Retain your check out after checking in?";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(354, 273);
            this.label7.Name = "label7";
            this.label7.Size = new Size(76, 19);
            this.label7.TabIndex = 9;
            this.label7.Text = "Comments:";
            // 
            // rbYes
            // 
            this.rbYes.AutoSize = true;
            this.rbYes.Location = new Point(3, 3);
            this.rbYes.Name = "rbYes";
            this.rbYes.Size = new Size(41, 15);
            this.rbYes.TabIndex = 10;
            this.rbYes.Text = "Yes";
            this.rbYes.UseSelectable = true;
            // 
            // rbNo
            // 
            this.rbNo.AutoSize = true;
            this.rbNo.Checked = true;
            this.rbNo.Location = new Point(52, 3);
            this.rbNo.Name = "rbNo";
            this.rbNo.Size = new Size(39, 15);
            this.rbNo.TabIndex = 11;
            this.rbNo.TabStop = true;
            this.rbNo.Text = "No";
            this.rbNo.UseSelectable = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(23, 72);
            this.label1.Name = "label1";
            this.label1.Size = new Size(51, 19);
            this.label1.TabIndex = 12;
            this.label1.Text = "Version";
            // 
            // label8
            // 
            this.label8.Location = new Point(23, 91);
            this.label8.Name = "label8";
            this.label8.Size = new Size(315, 70);
            this.label8.TabIndex = 13;
            this.label8.Text = "Select the type of version you would like to check in. ";
            this.label8.WrapToLine = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(351, 69);
            this.label9.Name = "label9";
            this.label9.Size = new Size(292, 19);
            this.label9.TabIndex = 14;
            this.label9.Text = "What kind of version would you like to check in? ";
            // 
            // rbMinor
            // 
            this.rbMinor.AutoSize = true;
            this.rbMinor.Enabled = false;
            this.rbMinor.Location = new Point(6, 11);
            this.rbMinor.Name = "rbMinor";
            this.rbMinor.Size = new Size(38, 15);
            this.rbMinor.TabIndex = 15;
            this.rbMinor.Text = "2.1";
            this.rbMinor.UseSelectable = true;
            this.rbMinor.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // 
            // rbMajor
            // 
            this.rbMajor.AutoSize = true;
            this.rbMajor.Enabled = false;
            this.rbMajor.Location = new Point(6, 34);
            this.rbMajor.Name = "rbMajor";
            this.rbMajor.Size = new Size(38, 15);
            this.rbMajor.TabIndex = 16;
            this.rbMajor.Text = "3.0";
            this.rbMajor.UseSelectable = true;
            this.rbMajor.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // 
            // lbMinorDesc
            // 
            this.lbMinorDesc.AutoSize = true;
            this.lbMinorDesc.Location = new Point(50, 13);
            this.lbMinorDesc.Name = "lbMinorDesc";
            this.lbMinorDesc.Size = new Size(129, 19);
            this.lbMinorDesc.TabIndex = 17;
            this.lbMinorDesc.Text = "Minor version (draft)";
            // 
            // lbMajorDesc
            // 
            this.lbMajorDesc.AutoSize = true;
            this.lbMajorDesc.Location = new Point(50, 36);
            this.lbMajorDesc.Name = "lbMajorDesc";
            this.lbMajorDesc.Size = new Size(142, 19);
            this.lbMajorDesc.TabIndex = 18;
            this.lbMajorDesc.Text = "Major version (publish)";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lbMajorDesc);
            this.panel1.Controls.Add(this.lbMinorDesc);
            this.panel1.Controls.Add(this.rbMinor);
            this.panel1.Controls.Add(this.rbMajor);
            this.panel1.HorizontalScrollbarBarColor = true;
            this.panel1.HorizontalScrollbarHighlightOnWheel = false;
            this.panel1.HorizontalScrollbarSize = 10;
            this.panel1.Location = new Point(354, 91);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(314, 68);
            this.panel1.TabIndex = 20;
            this.panel1.VerticalScrollbarBarColor = true;
            this.panel1.VerticalScrollbarHighlightOnWheel = false;
            this.panel1.VerticalScrollbarSize = 10;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbYes);
            this.panel2.Controls.Add(this.rbNo);
            this.panel2.HorizontalScrollbarBarColor = true;
            this.panel2.HorizontalScrollbarHighlightOnWheel = false;
            this.panel2.HorizontalScrollbarSize = 10;
            this.panel2.Location = new Point(354, 200);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(307, 27);
            this.panel2.TabIndex = 21;
            this.panel2.VerticalScrollbarBarColor = true;
            this.panel2.VerticalScrollbarHighlightOnWheel = false;
            this.panel2.VerticalScrollbarSize = 10;
            // 
            // CheckInVersionMetroForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = MetroFormBorderStyle.FixedSingle;
            this.ClientSize = new Size(679, 450);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbComments);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CheckInVersionForm";
            this.Text = "Check In";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
