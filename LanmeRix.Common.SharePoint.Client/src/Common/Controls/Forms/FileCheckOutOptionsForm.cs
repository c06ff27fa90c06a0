using System.Windows.Forms;

namespace LanmeRix.Common.Controls.Forms
{
    public enum ButtonOptions
    {
        Yes,
        No,
        YesAll,
        NOAll
    }

    /// <summary>
    /// Asks whether to check out a file of a library that requires check-out before changes: yes,
    /// no, or the same for this and every later file. Closing the window answers No.
    /// </summary>
    public class FileCheckOutOptionsForm : Form
    {
        private ButtonOptions m_Answer = ButtonOptions.No;

        public FileCheckOutOptionsForm(string path)
        {
            OptionsDialog.Build<Label, Button>(this, "Check Out Required",
                "This library requires files to be checked out before they are changed. Do you want to check out " + path + "?",
                new[] { "Yes", "No", "Yes to all", "No to all" }, i => m_Answer = (ButtonOptions)i);
        }

        public new ButtonOptions ShowDialog()
        {
            base.ShowDialog();
            return m_Answer;
        }
    }
}
