using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms
{
    /// <summary>
    /// The controls of the check-in forms, laid out in code as CheckInVersionMetroForm's designer
    /// lays out its own: each section has its title and description on the left and its question
    /// and input on the right, with OK and Cancel below. Without the version section the others
    /// move up. The type parameters give WinForms or Metro controls.
    /// </summary>
    internal class CheckInControls<TLabel, TRadio, TText, TButton>
        where TLabel : Label, new() where TRadio : RadioButton, new() where TText : TextBox, new() where TButton : Button, new()
    {
        internal readonly TRadio rbMinor = new TRadio { Text = "2.1", Enabled = false, AutoSize = true };
        internal readonly TRadio rbMajor = new TRadio { Text = "3.0", Enabled = false, AutoSize = true };
        internal readonly TLabel lbMinorDesc = new TLabel { Text = "Minor version (draft)", AutoSize = true };
        internal readonly TLabel lbMajorDesc = new TLabel { Text = "Major version (publish)", AutoSize = true };
        internal readonly TRadio rbYes = new TRadio { Text = "Yes", AutoSize = true };
        internal readonly TRadio rbNo = new TRadio { Text = "No", Checked = true, AutoSize = true };
        internal readonly TText tbComments = new TText { Multiline = true, Size = new Size(314, 93) };
        internal readonly TButton btnOK = new TButton { Text = "OK" };
        internal readonly TButton btnCancel = new TButton { Text = "Cancel", DialogResult = DialogResult.Cancel, CausesValidation = false };

        internal CheckInControls(Form form, bool withVersion)
        {
            // Metro forms draw their title in the client area, above y=60.
            int y = form is MetroForm ? 60 : 12;
            // With the version section, OK waits for a version to be picked.
            btnOK.Enabled = !withVersion;
            if (withVersion)
            {
                TableLayoutPanel versions = new TableLayoutPanel { ColumnCount = 2, Size = new Size(314, 68) };
                versions.Controls.AddRange(new Control[] { rbMinor, lbMinorDesc, rbMajor, lbMajorDesc });
                Section(form, y, "Version", "Select the type of version you would like to check in.", "What kind of version would you like to check in?", versions);
                y += 107;
            }
            FlowLayoutPanel retain = new FlowLayoutPanel { Size = new Size(307, 27) };
            retain.Controls.AddRange(new Control[] { rbYes, rbNo });
            Section(form, y, ResourceStrings.STRING_RETAINCHECKOUT, "Other users will not see your changes until you check in. If you wish to continue editing, you can retain your check out after checking in.", "Retain your check out after checking in?", retain);
            Section(form, y + 97, "Comments", "Type comments describing what has changed in this version.", "Comments:", tbComments);

            btnCancel.Location = new Point(515, y + 234);
            btnOK.Location = new Point(596, y + 234);
            form.Controls.AddRange(new Control[] { btnOK, btnCancel });
            form.Text = ResourceStrings.TEXT_CHECKIN;
            form.ClientSize = new Size(679, y + 274);
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
        }

        private static void Section(Form form, int y, string title, string description, string question, Control input)
        {
            input.Location = new Point(354, y + 22);
            form.Controls.AddRange(new Control[]
            {
                new TLabel { Text = title, AutoSize = true, Location = new Point(23, y) },
                new TLabel { Text = description, Location = new Point(23, y + 19), Size = new Size(315, 70) },
                new TLabel { Text = question, AutoSize = true, Location = new Point(354, y) },
                input
            });
        }
    }
}
