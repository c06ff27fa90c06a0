using LanmeRix.Common.Controls.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// The Metro twin of FileCheckOutOptionsForm: check out a file of a library that requires it,
    /// or not, for this file or for every later one too. Closing the window answers No.
    /// </summary>
    public class FileCheckOutOptionsMetroForm : BaseMetroForm
    {
        private ButtonOptions m_Answer = ButtonOptions.No;

        public FileCheckOutOptionsMetroForm(string path)
        {
            OptionsMetroDialog.Build(this, ResourceStrings.STRING_CHECKOUTREQ,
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
