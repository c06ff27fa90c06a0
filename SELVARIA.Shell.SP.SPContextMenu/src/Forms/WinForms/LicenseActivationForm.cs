/*
 * A fixed dialog with one label and text box per entry of Labels, leaving out the key row when no
 * key is wanted. Details returns the trimmed texts of all six boxes in Labels order. On OK the key
 * is checked only in key mode. An empty key, or one whose length differs from
 * ShellSettings.AGLicensing_LicenseKeyLength, gets a warning and the dialog stays open.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    /// <summary>
    /// Collects a licence key (none for a trial) and the registration details that the licence
    /// activation sends.
    /// </summary>
    public class LicenseActivationForm : Form
    {
        private static readonly string[] Labels = { "License key", "First name", "Last name", "Company", "Email", "Phone" };
        /// <summary>
        /// There is one box per label, index for index. The key box exists even in trial mode,
        /// where it is never shown and stays empty.
        /// </summary>
        private readonly TextBox[] m_Boxes = Labels.Select(l => new TextBox { Width = 280 }).ToArray();
        private readonly bool m_WithKey;

        public LicenseActivationForm(bool withKey)
        {
            m_WithKey = withKey;
            Text = withKey ? ResourceStrings.MI_ENTER_ACT_KEY : ResourceStrings.MI_ACTIVATETRIAL;
            Icon = O365Helper.IsSPorSPO();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            // Starting at 1 skips the key row in trial mode; the two-column table puts each label
            // beside its box.
            for (int i = withKey ? 0 : 1; i < Labels.Length; i++)
            {
                table.Controls.Add(new Label { Text = Labels[i], AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(m_Boxes[i]);
            }
            var ok = new Button { Text = ResourceStrings.OK_BUTTONTEXT };
            var cancel = new Button { Text = ResourceStrings.CANCEL_BUTTONTEXT, DialogResult = DialogResult.Cancel };
            ok.Click += OK_Click;
            table.Controls.Add(ok);
            table.Controls.Add(cancel);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The key (empty for a trial), first name, last name, company, email and phone.
        /// </summary>
        public string[] Details => m_Boxes.Select(b => b.Text.Trim()).ToArray();

        private void OK_Click(object sender, EventArgs e)
        {
            string key = Details[0];
            if (m_WithKey && key.Length == 0)
                MessageBox.Show(ResourceStrings.ERR_MUST_ENTER_KEY, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (m_WithKey && key.Length != ShellSettings.AGLicensing_LicenseKeyLength)
                MessageBox.Show(ResourceStrings.ERR_INVALIDLICENSEKEY, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                DialogResult = DialogResult.OK;
        }
    }
}
