/*
 * A dialog that asks for a comment. Its OK button runs a check with the two flags and, only if
 * that passes, copies the text box into Comment and closes with OK; Cancel closes through its
 * DialogResult alone.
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
    public class CommentMetroForm : BaseMetroForm
    {
        /// <summary>
        /// Left null unless OK passes the check, so callers should read it only after an OK result.
        /// </summary>
        public string Comment;
        private readonly bool m_MultiFilesSelected;
        private readonly bool m_OverCount;

        private System.ComponentModel.IContainer components;
        private MetroLabel label7;
        private MetroLabel lbdesc;
        private MetroLabel label4;
        private MetroTextBox tbComments;
        private MetroButton button2;
        private MetroButton button1;

        public CommentMetroForm(string DescriptionText, bool MultiFileSelected, bool OverCount)
        {
            this.m_MultiFilesSelected = MultiFileSelected;
            this.m_OverCount = OverCount;
            InitializeComponent();
            // Must run after InitializeComponent, because that method also assigns Icon from
            // resources and this line replaces it.
            Icon = O365Helper.IsSPorSPO();
            // Replaces the designer's default description; lbdesc exists only after
            // InitializeComponent.
            lbdesc.Text = DescriptionText;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // If the check returns false, the dialog stays open and Comment is unchanged.
            if (CheckandWarnLotsofFilesSelected(m_MultiFilesSelected, m_OverCount))
            {
                Comment = tbComments.Text;
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommentMetroForm));
            this.label7 = new MetroLabel();
            this.lbdesc = new MetroLabel();
            this.label4 = new MetroLabel();
            this.tbComments = new MetroTextBox();
            this.button2 = new MetroButton();
            this.button1 = new MetroButton();
            this.SuspendLayout();
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(326, 63);
            this.label7.Name = "label7";
            this.label7.Size = new Size(76, 19);
            this.label7.TabIndex = 15;
            this.label7.Text = "Comments:";
            // 
            // lbdesc
            // 
            this.lbdesc.Location = new Point(30, 82);
            this.lbdesc.Name = "lbdesc";
            this.lbdesc.Size = new Size(280, 104);
            this.lbdesc.TabIndex = 14;
            this.lbdesc.Text = "Type comments describing why this version is being unpublished.";
            this.lbdesc.WrapToLine = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(30, 63);
            this.label4.Name = "label4";
            this.label4.Size = new Size(73, 19);
            this.label4.TabIndex = 13;
            this.label4.Text = "Comments";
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
            this.tbComments.Location = new Point(329, 80);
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
            this.tbComments.TabIndex = 12;
            this.tbComments.UseSelectable = true;
            this.tbComments.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.tbComments.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            // 
            // button2
            // 
            this.button2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button2.CausesValidation = false;
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(487, 187);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 11;
            this.button2.Text = "Cancel";
            this.button2.UseSelectable = true;
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.Location = new Point(568, 187);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "OK";
            this.button1.UseSelectable = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // CommentMetroForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = MetroFormBorderStyle.FixedSingle;
            this.ClientSize = new Size(662, 233);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lbdesc);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbComments);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CommentForm";
            this.Text = "Comment";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
