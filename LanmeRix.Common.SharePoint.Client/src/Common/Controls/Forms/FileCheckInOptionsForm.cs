using System.Windows.Forms;

namespace LanmeRix.Common.Controls.Forms
{
    public enum CheckInOptions
    {
        Skip,
        SkipAll,
        Cancel
    }

    /// <summary>
    /// Asks what to do with a file that could not be checked in because required properties are
    /// empty: skip it, skip it and every later one, or cancel. Closing the window cancels.
    /// </summary>
    public class FileCheckInOptionsForm : Form
    {
        private CheckInOptions m_Answer = CheckInOptions.Cancel;

        public FileCheckInOptionsForm(string path)
        {
            OptionsDialog.Build<Label, Button>(this, "Check In",
                "Unable to check in " + path + " as you must fill out all required properties before checking in this file.",
                new[] { "Skip", "Skip all", "Cancel" }, i => m_Answer = (CheckInOptions)i);
        }

        public new CheckInOptions ShowDialog()
        {
            base.ShowDialog();
            return m_Answer;
        }
    }
}
