/*
 * Holds six public string fields for one history entry and has no behaviour.
 */
namespace LanmeRix.Common.SharePoint.Client
{
    public class WFHistoryItem
    {
        public string UserID;
        public string Occured;
        public string EventType;
        public string Outcome;
        public string Description;
        public string WFName;
    }
}
