/*
 * A check box whose checked state is its flow value. Setting CausesValidation lets WinForms raise
 * Validating when focus leaves it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowBoolean : CheckBox, IFlowControl
    {
        public dynamic FlowValue => Checked;
        public bool IsRequired { get; set; }

        public FlowBoolean()
        {
            CausesValidation = true;
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
        }
    }
}
