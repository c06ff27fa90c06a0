using System;
using System.Drawing;
using System.Windows.Forms;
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
            form.Text = title;
            form.BorderStyle = MetroFormBorderStyle.FixedSingle;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            // Also opened from a progress window's worker thread, where no window owns them.
            form.TopMost = true;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // Below the title that Metro draws in the client area.
            form.Padding = new Padding(0, 0, 20, 20);
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Location = new Point(20, 60) };
            layout.Controls.Add(new MetroLabel { Text = message, AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(3, 3, 3, 12) });
            var row = new FlowLayoutPanel { AutoSize = true };
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                var button = new MetroButton { Text = buttons[i], AutoSize = true };
                button.Click += (s, e) =>
                {
                    answer(index);
                    form.DialogResult = DialogResult.OK;
                };
                row.Controls.Add(button);
            }
            layout.Controls.Add(row);
            form.Controls.Add(layout);
        }
    }
}
