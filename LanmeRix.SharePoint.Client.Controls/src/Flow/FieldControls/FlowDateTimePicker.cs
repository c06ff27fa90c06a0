/*
 * A date picker whose picked Value is the flow value. It shows dates in a custom format string
 * that the caller supplies.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowDateTimePicker : DateTimePicker, IFlowControl
    {
        public dynamic FlowValue => Value;
        public bool IsRequired { get; set; }

        private FlowDateTimePicker()
        {
            CausesValidation = true;
        }

        public FlowDateTimePicker(string customformat) : this()
        {

            // CustomFormat only takes effect while Format is Custom, so both are set together.
            Format = DateTimePickerFormat.Custom;
            CustomFormat = customformat;
        }


        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
        }
    }
}
