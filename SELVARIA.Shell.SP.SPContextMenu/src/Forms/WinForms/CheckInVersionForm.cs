using System;
using System.Windows.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    /// <summary>
    /// The WinForms twin of CheckInVersionMetroForm: the version to check in, whether to keep the
    /// check-out, and a comment. Its results are set only when OK is accepted.
    /// </summary>
    public class CheckInVersionForm : BaseForm, ICheckInForm
    {
        private readonly bool m_IsMultipleFilesSelected;
        private readonly bool m_IsOverCount;
        private readonly CheckInControls<Label, RadioButton, TextBox, Button> c;

        public bool PublishAsMajor { get; private set; }
        public bool KeepCheckout { get; private set; }

        public string Comment { get; private set; }

        public CheckInVersionForm(bool enableminorversion, int CurrentMajor, int CurrentMinor, bool isMultipleFilesSelected, bool IsOverCount)
        {
            c = new CheckInControls<Label, RadioButton, TextBox, Button>(this, true);
            c.btnOK.Click += btnOK_Click;
            c.rbMinor.CheckedChanged += rb_CheckedChanged;
            c.rbMajor.CheckedChanged += rb_CheckedChanged;

            Icon = O365Helper.IsSPorSPO();

            m_IsMultipleFilesSelected = isMultipleFilesSelected;
            m_IsOverCount = IsOverCount;

            if (enableminorversion)
            {
                c.rbMajor.Enabled = true;
                c.rbMinor.Enabled = true;
            }
            else
            {
                // No version to pick: OK is enabled at once.
                c.btnOK.Enabled = true;
            }
            if (isMultipleFilesSelected)
            {
                if (!enableminorversion)
                {
                    PublishAsMajor = true;
                }
                c.tbComments.Text = ResourceStrings.TEXT_DEFAULT_BULKCHECKIN_TEXT;
                c.rbMajor.Text = ResourceStrings.TEXT_CHECKINAS_MAJOR;
                c.rbMinor.Text = ResourceStrings.TEXT_CHECKINAS_MINOR;
                c.lbMinorDesc.Text = string.Empty;
                c.lbMajorDesc.Text = string.Empty;
            }
            else if (enableminorversion)
            {
                c.rbMajor.Text = $"{(CurrentMajor + 1)}.0";
                c.rbMinor.Text = $"{(CurrentMajor)}.{(CurrentMinor)}";
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultipleFilesSelected, m_IsOverCount))
            {
                KeepCheckout = c.rbYes.Checked;
                Comment = c.tbComments.Text;
                // A version radio that could not be picked leaves PublishAsMajor as set above.
                if (c.rbMajor.Enabled)
                    PublishAsMajor = c.rbMajor.Checked;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// With minor versions OK starts disabled, and only a change of either version radio
        /// enables it.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            c.btnOK.Enabled = true;
        }
    }
}
