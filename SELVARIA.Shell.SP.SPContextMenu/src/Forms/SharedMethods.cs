using Microsoft.SharePoint.Client;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms
{
    /// <summary>
    /// What the forms that edit every selected file at once have in common: find the item behind a
    /// file's URL, show the first selected item, and save the changes to all of them.
    /// </summary>
    public interface SharedMethods
    {
        ListItem GetListItemFromUrl(ClientContext cc, string AbsoluteUrl);

        void LoadFirstItemInUI();

        bool Save();

        void UpdateFiles();
    }
}
