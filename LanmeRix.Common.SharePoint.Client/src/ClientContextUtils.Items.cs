using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.SharePoint.Client;

namespace LanmeRix.Common.SharePoint.Client
{
    public static partial class ClientContextUtils
    {
        /// <summary>
        /// Gets the List Item of a file or a folder from the specified client context and the full URL:
        /// the item is looked up by its path in the list the URL names.
        /// </summary>
        /// <param name="cx">The Client context.</param>
        /// <param name="httppath">The full url path.</param>
        /// <returns>The item, loaded with its parent list; null when the URL names no item.</returns>
        public static ListItem GetListItemFromUrl_old(this ClientContext cx, string httppath)
        {
            ListItem li = null;
            List l = GetListFromUrl(cx, httppath);
            if (l != null)
            {
                string path = Uri.UnescapeDataString(new Uri(httppath).AbsolutePath);
                var query = new CamlQuery
                {
                    ViewXml = "<View Scope='RecursiveAll'><Query><Where><Eq><FieldRef Name='FileRef'/><Value Type='Text'>" +
                              SecurityElement.Escape(path) + "</Value></Eq></Where></Query></View>"
                };
                ListItemCollection items = l.GetItems(query);
                cx.Load(items);
                cx.ExecuteQuery();

                li = items.FirstOrDefault();
                if (li != null)
                {
                    cx.Load(li);
                    cx.Load(li.ParentList);
                    cx.ExecuteQuery();
                }
            }
            return li;
        }

        /// <summary>
        /// Gets the site's users and groups, loaded with Id, Title, LoginName and PrincipalType.
        /// </summary>
        public static IList<Principal> GetAllPrincipals(ClientContext cx)
        {
            var users = cx.Web.SiteUsers;
            var groups = cx.Web.SiteGroups;
            cx.Load(users);
            cx.Load(groups);
            cx.ExecuteQuery();

            List<Principal> principals = new List<Principal>(users);
            principals.AddRange(groups);
            return principals;
        }
    }
}
