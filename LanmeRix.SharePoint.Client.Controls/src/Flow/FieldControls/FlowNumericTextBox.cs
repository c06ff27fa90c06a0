/*
 * Numeric text box for a flow input that exposes its Text as FlowValue and, when IsRequired is
 * set, refuses to lose focus while empty, showing a required tooltip.
 */
using LanmeRix.Common.Controls;
using LanmeRix.Common.Extentions;
using System.ComponentModel;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowNumericTextBox : NumericTextBox, IFlowControl
    {
        public FlowNumericTextBox()
        {
            this.CausesValidation = true;
        }

        public bool IsRequired { get; set; }

        public object FlowValue
        {
            get { return Text; }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // IsRequired defaults to false, so validation passes until a caller sets it.
            if (IsRequired && this.TextLength == 0)
            {
                this.ShowToolTipError("Required Field", "You must enter a value");
                base.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
