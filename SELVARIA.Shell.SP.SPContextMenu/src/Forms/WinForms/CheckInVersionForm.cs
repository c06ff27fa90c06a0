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
        private readonly CheckInControls<Label, RadioButton, TextBox, Button> m_Controls;

        public bool PublishAsMajor { get; private set; }
        public bool KeepCheckout { get; private set; }

        public string Comment { get; private set; }

        public CheckInVersionForm(bool enableminorversion, int CurrentMajor, int CurrentMinor, bool isMultipleFilesSelected, bool IsOverCount)
        {
            m_Controls = new CheckInControls<Label, RadioButton, TextBox, Button>(this, true);
            m_Controls.btnOK.Click += btnOK_Click;
            m_Controls.rbMinor.CheckedChanged += rb_CheckedChanged;
            m_Controls.rbMajor.CheckedChanged += rb_CheckedChanged;

            Icon = O365Helper.IsSPorSPO();

            m_IsMultipleFilesSelected = isMultipleFilesSelected;
            m_IsOverCount = IsOverCount;

            if (enableminorversion)
            {
                m_Controls.rbMajor.Enabled = true;
                m_Controls.rbMinor.Enabled = true;
            }
            else
            {
                // No version to pick: OK is enabled at once.
                m_Controls.btnOK.Enabled = true;
            }
            if (isMultipleFilesSelected)
            {
                if (!enableminorversion)
                {
                    PublishAsMajor = true;
                }
                m_Controls.tbComments.Text = ResourceStrings.TEXT_DEFAULT_BULKCHECKIN_TEXT;
                m_Controls.rbMajor.Text = ResourceStrings.TEXT_CHECKINAS_MAJOR;
                m_Controls.rbMinor.Text = ResourceStrings.TEXT_CHECKINAS_MINOR;
                m_Controls.lbMinorDesc.Text = string.Empty;
                m_Controls.lbMajorDesc.Text = string.Empty;
            }
            else if (enableminorversion)
            {
                m_Controls.rbMajor.Text = $"{(CurrentMajor + 1)}.0";
                m_Controls.rbMinor.Text = $"{(CurrentMajor)}.{(CurrentMinor)}";
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultipleFilesSelected, m_IsOverCount))
            {
                KeepCheckout = m_Controls.rbYes.Checked;
                Comment = m_Controls.tbComments.Text;
                // A version radio that could not be picked leaves PublishAsMajor as set above.
                if (m_Controls.rbMajor.Enabled)
                    PublishAsMajor = m_Controls.rbMajor.Checked;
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
            m_Controls.btnOK.Enabled = true;
        }
    }
}
