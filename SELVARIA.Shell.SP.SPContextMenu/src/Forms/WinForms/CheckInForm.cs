using System.Windows.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    /// <summary>
    /// Check-in prompt for a library without minor versions: a comment and whether to keep the
    /// check-out. It always checks in a major version.
    /// </summary>
    public class CheckInForm : BaseForm, ICheckInForm
    {
        public bool PublishAsMajor { get; } = true;
        public bool KeepCheckout { get; private set; }

        public string Comment { get; private set; }

        public CheckInForm()
        {
            var c = new CheckInControls<Label, RadioButton, TextBox, Button>(this, false);
            Icon = O365Helper.IsSPorSPO();
            c.btnOK.Click += (s, e) =>
            {
                KeepCheckout = c.rbYes.Checked;
                Comment = c.tbComments.Text;
                DialogResult = DialogResult.OK;
            };
        }
    }
}
