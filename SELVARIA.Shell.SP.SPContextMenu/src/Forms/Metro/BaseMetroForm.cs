using MetroFramework.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// Base of the Metro dialogs.
    /// </summary>
    public class BaseMetroForm : MetroForm
    {
        /// <summary>
        /// True when the operation may go on; see SharpShellHelper.CheckandWarnLotsofFilesSelected.
        /// </summary>
        protected bool CheckandWarnLotsofFilesSelected(bool isMultipleFilesSelected, bool isOverCount)
        {
            return SharpShellHelper.CheckandWarnLotsofFilesSelected(isMultipleFilesSelected, isOverCount);
        }
    }
}
