using System;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.CrashReporter
{
    /// <summary>
    /// Shows an unexpected error: its message, and its full text to copy. Nothing is sent anywhere,
    /// as no telemetry key is set.
    /// </summary>
    public class CatchErrorForm : BaseForm
    {
        public CatchErrorForm(Exception ex)
        {
            Build<Label, TextBox, Button>(this, ex);
        }

        /// <summary>
        /// Lays out either crash form; the type parameters give WinForms or Metro controls.
        /// </summary>
        internal static void Build<TLabel, TText, TButton>(Form form, Exception ex)
            where TLabel : Label, new() where TText : TextBox, new() where TButton : Button, new()
        {
            // Metro forms draw their title in the client area, above y=60.
            int y = form is MetroForm ? 60 : 12;
            form.Text = ResourceStrings.STRING_UNEXPECTEDERROR;
            form.Icon = O365Helper.IsSPorSPO();
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ClientSize = new Size(560, y + 288);
            form.Controls.AddRange(new Control[]
            {
                new TLabel { Text = ex.Message, Location = new Point(12, y), Size = new Size(536, 40) },
                new TText { Text = ex.ToString(), ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                    Location = new Point(12, y + 44), Size = new Size(536, 200), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right },
                new TButton { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(473, y + 256), Anchor = AnchorStyles.Bottom | AnchorStyles.Right }
            });
        }
    }
}
