/*
 * Base form that handles F1 by calling the overridable ShowHelp and Escape by closing the form,
 * after the base form has processed the key.
 */
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Forms
{
    public class BaseForm : Form
    {
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            bool result = base.ProcessCmdKey(ref msg, keyData);

            if (keyData == Keys.F1)
            {
                ShowHelp();
                result = true;
            }
            else if (keyData == Keys.Escape)
            {
                // Escape closes the form but still returns the base result, so the key is not
                // reported as handled here.
                this.Close();
            }

            return result;
        }

        virtual protected void ShowHelp()
        {
        }
    }
}
