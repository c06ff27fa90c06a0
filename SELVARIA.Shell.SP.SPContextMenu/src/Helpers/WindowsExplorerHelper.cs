using System;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {
    using LanmeRix.Common.Helpers;

    /// <summary>
    /// Shows a message, then refreshes Explorer so that changes made by the menu become visible.
    /// </summary>
    internal static class WindowsExplorerHelper {
        /// <summary>
        /// Refreshes the explorer.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="title">The title.</param>
        public static void RefreshExplorer(String msg, String title) {
            // The box is modal, so the refresh runs only after the user closes it.
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Win32Helper.RefreshExplorerWindow();
        }
    }
}
