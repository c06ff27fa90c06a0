/*
 * Plain text box for a flow input that returns its Text as FlowValue and, when IsRequired is set,
 * cancels validation and shows a required tooltip while the text is empty.
 */
using LanmeRix.Common.Extentions;
using System.ComponentModel;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowTextBox : TextBox, IFlowControl
    {
        public FlowTextBox()
        {
            this.CausesValidation = true;
        }
        public object FlowValue
        {
            get { return Text; }
        }

        public bool IsRequired { get; set; }

        protected override void OnValidating(CancelEventArgs e)
        {
            // Only emptiness is checked; any non-empty text, even spaces, passes.
            if (IsRequired && Text.Length == 0)
            {
                this.ShowToolTipError("Required Field", "You must enter a value");
                this.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
