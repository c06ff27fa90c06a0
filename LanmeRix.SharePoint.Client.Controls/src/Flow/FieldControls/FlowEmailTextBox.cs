/*
 * A text box whose text is the flow value. It is checked when focus leaves: a required box must
 * not be empty, and the text must then pass MailUtil's email check.
 */
using System.ComponentModel;
using System.Windows.Forms;
using LanmeRix.Common;
using LanmeRix.Common.Extentions;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowEmailTextBox : TextBox, IFlowControl
    {
        public dynamic FlowValue => Text;
        public bool IsRequired { get; set; }

        public FlowEmailTextBox()
        {
            CausesValidation = true;
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (IsRequired && Text.Length == 0)
            {
                this.ShowToolTipError("Required Field", "You must enter an email address");
                Focus();
                e.Cancel = true;
                // Returning here stops the empty required box from also getting the invalid-email
                // message.
                return;
            }

            // This check runs whether or not the box is required.
            if (!MailUtil.IsValidEmailAddress(Text))
            {
                this.ShowToolTipError("Invalid Email", "You must enter an valid email address");
                Focus();
                e.Cancel = true;
                return;
            }
            // Only reached when both checks pass, so any earlier error tip is cleared.
            this.ClearToolTip();
        }
    }
}
