using System;
using System.Drawing;
using System.Windows.Forms;
using LanmeRix.Common.Controls.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// Lays out the Metro file option dialogs as their WinForms twins are laid out: a message over
    /// a row of buttons. A click hands the button's index to the dialog and closes it.
    /// </summary>
    internal static class OptionsMetroDialog
    {
        public static void Build(MetroForm form, string title, string message, string[] buttons, Action<int> answer)
        {
            Control layout = OptionsDialog.Build<MetroLabel, MetroButton>(form, title, message, buttons, answer);
            form.BorderStyle = MetroFormBorderStyle.FixedSingle;
            // Below the title that Metro draws in the client area.
            form.Padding = new Padding(0, 0, 20, 20);
            layout.Location = new Point(20, 60);
        }
    }
}
