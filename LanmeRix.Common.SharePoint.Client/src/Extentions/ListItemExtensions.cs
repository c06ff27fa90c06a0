using Microsoft.SharePoint.Client;

namespace LanmeRix.Common.SharePoint.Client.Extentions
{
    public static class ListItemExtensions
    {
        /// <summary>
        /// Whether the signed-in user holds the permission on this item, fetched from the server.
        /// </summary>
        public static bool DoesUserHavePermissions(this ListItem item, PermissionKind kind)
        {
            item.Context.Load(item, i => i.EffectiveBasePermissions);
            item.Context.ExecuteQuery();
            return item.EffectiveBasePermissions.Has(kind);
        }

        /// <summary>
        /// Whether the item has a field of that internal name. The values are fetched only when they were
        /// not loaded before, so values set on the item and not yet saved are kept.
        /// </summary>
        public static bool ContainsField(this ListItem item, string internalName)
        {
            if (!item.IsPropertyAvailable("FieldValues"))
            {
                item.Context.Load(item);
                item.Context.ExecuteQuery();
            }
            return item.FieldValues.ContainsKey(internalName);
        }
    }
}
