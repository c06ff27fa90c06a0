using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanmeRix.Common.Controls.Forms
{
    /// <summary>
    /// Lays out the file option dialogs (and their twins in other styles, through the label and
    /// button types): a message over a row of buttons. A click hands the button's index to the
    /// dialog and closes it. Returns the panel that holds them.
    /// </summary>
    public static class OptionsDialog
    {
        public static Control Build<TLabel, TButton>(Form form, string title, string message, string[] buttons, Action<int> answer)
            where TLabel : Label, new()
            where TButton : Button, new()
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            // The dialogs are also opened from a progress window's worker thread, where no
            // window owns them; topmost keeps them in front of that progress window.
            form.TopMost = true;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new TLabel { Text = message, AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(3, 3, 3, 12) });
            var row = new FlowLayoutPanel { AutoSize = true };
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                var button = new TButton { Text = buttons[i], AutoSize = true };
                button.Click += (s, e) =>
                {
                    answer(index);
                    form.DialogResult = DialogResult.OK;
                };
                row.Controls.Add(button);
            }
            layout.Controls.Add(row);
            form.Controls.Add(layout);
            return layout;
        }
    }
}
