/*
 * Contract for a control that applies localized text through one method.
 */
namespace LanmeRix.SharePoint.Client.Controls
{
    public interface ILocalize
    {
        void LocalizeControl();
    }
}
