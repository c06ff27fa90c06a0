/*
 * Exposes a read-only flow value and a settable required flag.
 */
namespace LanmeRix.SharePoint.Client.Controls.Flow.FieldControls
{
    public interface IFlowControl
    {
        object FlowValue
        {
            get;
        }

        bool IsRequired { get; set; }
    }
}
