/*
 * Base form that adds a helper for building an error provider with its icon to the right of a
 * given control, plus designer-set size and centring.
 */
using System.Windows.Forms;

using Microsoft.SharePoint.Client;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    public class BaseForm : LanmeRix.SharePoint.Client.Controls.Forms.BaseForm
    {
        internal ErrorProvider CreateErrorProvider(Control c)
        {
            ErrorProvider ep = new ErrorProvider();
            // Alignment and padding are set per control, so only c gets them on this provider.
            ep.SetIconAlignment(c, ErrorIconAlignment.MiddleRight);
            ep.SetIconPadding(c, 2);
            ep.BlinkRate = 1000;
            ep.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
            return ep;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "BaseForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }
    }
}
