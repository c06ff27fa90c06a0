using LanmeRix.Common.Controls.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// The Metro twin of FileCheckInOptionsForm: skip the file that could not be checked in, skip
    /// it and every later one, or cancel. Closing the window cancels.
    /// </summary>
    public class FileCheckInOptionsMetroForm : BaseMetroForm
    {
        private CheckInOptions m_Answer = CheckInOptions.Cancel;

        public FileCheckInOptionsMetroForm(string path)
        {
            OptionsMetroDialog.Build(this, ResourceStrings.TEXT_CHECKIN, string.Format(ResourceStrings.STRING_UNABLE_CHECKIN_REQFIELDS, path),
                new[] { "Skip", "Skip all", "Cancel" }, i => m_Answer = (CheckInOptions)i);
        }

        public new CheckInOptions ShowDialog()
        {
            base.ShowDialog();
            return m_Answer;
        }
    }
}
