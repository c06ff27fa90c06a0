using System.Windows.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// The Metro twin of CheckInForm: a comment and whether to keep the check-out; it always checks
    /// in a major version.
    /// </summary>
    public class CheckInMetroForm : BaseMetroForm, ICheckInForm
    {
        public bool PublishAsMajor { get; } = true;
        public bool KeepCheckout { get; private set; }

        public string Comment { get; private set; }

        public CheckInMetroForm()
        {
            var c = new CheckInControls<MetroLabel, MetroRadioButton, MetroTextBox, MetroButton>(this, false);
            BorderStyle = MetroFormBorderStyle.FixedSingle;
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
