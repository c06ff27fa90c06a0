/*
 * A label for the flow form. Its FlowValue is never assigned, so it stays null, and it takes no
 * part in validation.
 */
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowLabel : Label, IFlowControl
    {
        public dynamic FlowValue { get; }
        public bool IsRequired { get; set; }

        public FlowLabel()
        {
            CausesValidation = false;
        }
    }
}
