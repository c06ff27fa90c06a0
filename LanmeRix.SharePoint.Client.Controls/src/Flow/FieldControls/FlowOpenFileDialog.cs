/*
 * Lets a user pick one file for a flow input and hands it over as JSON. Clicking the button opens
 * the dialog, reads the whole file, and stores its path and base64 bytes; FlowValue then
 * serializes these as the name and contentBytes properties. Until a file is read both are null,
 * which validation rejects when IsRequired is set.
 */
using LanmeRix.Common.Extentions;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowOpenFileDialog : UserControl, IFlowControl
    {
        private OpenFileDialog openFileDialog1;
        private Button button1;
        private Label label1;

        private string m_Filename;
        private string m_FileContents;


        public object FlowValue
        {
            // Built fresh on every read, so it reflects the latest successful selection.
            get { return getJsonString(); }
        }

        public bool IsRequired { get; set; }

        public FlowOpenFileDialog()
        {
            InitializeComponent();
            label1.Text = String.Empty;
            // Clears the designer's sample path so nothing shows before a selection.
            openFileDialog1.Filter = "All files (*.*)|*.*";
        }
        private JObject getJObject()
        {
            dynamic jObject = new JObject();
            jObject.name = m_Filename;
            jObject.contentBytes = m_FileContents;
            return jObject;
        }

        private string getJsonString()
        {
            dynamic jObject = new JObject();
            jObject.name = m_Filename;
            jObject.contentBytes = m_FileContents;
            // ToString on a JObject produces indented JSON.
            return jObject.ToString();
        }

        private void InitializeComponent()
        {
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Select File";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(85, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "C:\\Sample\\Document.docx";
            // 
            // FlowOpenFileDialog
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Name = "FlowOpenFileDialog";
            this.Size = new System.Drawing.Size(263, 30);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves the earlier selection and label as they are.
            if (openFileDialog1?.ShowDialog() == DialogResult.OK)
            {
                var selectedFile = openFileDialog1.FileName;

                // contentBytes holds the file's raw bytes, base64-encoded.
                try
                {
                    // Example: a file of the three bytes 0x41 0x42 0x43 is stored as QUJD.
                    using (var reader = new BinaryReader(openFileDialog1.OpenFile()))
                    {
                        // The filename is stored only once the file is read, so a file that cannot
                        // be read leaves the previous selection in place; the reason is shown.
                        m_FileContents = Convert.ToBase64String(reader.ReadBytes((int)reader.BaseStream.Length));
                        m_Filename = selectedFile;
                        label1.Text = selectedFile;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Only IO and access errors are caught and reported; other exceptions leave
                    // the click handler.
                    MessageBox.Show(ex.Message, "PowerAutomate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (IsRequired && string.IsNullOrEmpty(m_Filename))
            {
                this.ShowToolTipError("Required Field", "You must select a file");
                this.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
