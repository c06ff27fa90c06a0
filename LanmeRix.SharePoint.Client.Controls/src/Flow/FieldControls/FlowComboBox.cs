/*
 * A drop-down filled from a dynamic property: each value under its "enum" key becomes an item. The
 * selected item is the flow value. A required box blocks focus from leaving until an item is
 * picked.
 */
using System.ComponentModel;
using System.Windows.Forms;
using LanmeRix.Common.Extentions;


namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public class FlowComboBox : ComboBox, IFlowControl
    {
        public bool IsRequired { get; set; }

        private FlowComboBox()
        {
            CausesValidation = true;
        }
        // dynamic combobox
        public FlowComboBox(dynamic prop):this()
        {
            // Without an "enum" key the constructor adds no items.
            if (!prop.Value.ContainsKey("enum")) return;
            foreach (string item in prop.Value["enum"])
                Items.Add(item);
        }


        public dynamic FlowValue => SelectedItem;

        protected override void OnValidating(CancelEventArgs e)
        {
            // SelectedIndex is -1 while nothing is chosen. Cancelling the event keeps focus on
            // this box.
            if (IsRequired && SelectedIndex < 0)
            {
                this.ShowToolTipError("Required Field", "You must select a value");
                Focus();
                e.Cancel = true;
            }
            else
            {
                this.ClearToolTip();
            }
        }
    }
}
