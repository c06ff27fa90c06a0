/*
 * Builds one form row from a dynamic property. A label from FlowControlFactory goes in the left
 * column and the field control in the right. FlowValue reads through to that field control.
 */
using System.Windows.Forms;
using LanmeRix.SharePoint.Client.Controls.Flow.FieldControls;

namespace LanmeRix.SharePoint.Client.Controls.Flow
{
    public partial class FlowFieldItemControl : UserControl
    {
        private Control m_BaseInPutControl;

        public dynamic FlowValue => ((IFlowControl) m_BaseInPutControl).FlowValue;

        public bool IsFile;

        public FlowFieldItemControl(string title, dynamic prop, bool required)
        {
            InitializeComponent();
            Name = title;
            FlowLayoutPanel label = FlowControlFactory.CreateFlowControlLabel(prop, required);
            tlpLayout.Controls.Add(label, 0, 0);

            IsFile = (prop.Value["type"] == "object");

            m_BaseInPutControl = (Control) FlowControlFactory.CreateFlowFieldControl(prop, required);

            // When the factory yields no control, the row keeps only its label.
            if (m_BaseInPutControl == null) return;
            // Anchoring left and right stretches the control across the wider 65% column.
            m_BaseInPutControl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            tlpLayout.Controls.Add(m_BaseInPutControl, 1, 0);
        }
    }
}
