using System;
using LanmeRix.Common;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Extentions;
using Microsoft.SharePoint.Client;

namespace SharePointClientExample
{
    /// <summary>
    /// The library's example: for the URL of a SharePoint file or folder, prints the site, the list and the
    /// item found, and whether the signed-in user may edit the item.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: SharePointClientExample URL [user password]. Without a user the Windows sign-in is used.
        /// A given user is stored for the host, then signs in to SharePoint Online, with Windows for a
        /// DOMAIN\user name, or with forms otherwise; a refused one is asked for again at the credential
        /// prompt, and a cancelled prompt ends with "Not signed in.".
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.WriteLine(@"usage: SharePointClientExample URL [user password]");
                return 2;
            }
            string url = args[0];
            try
            {
                ClientContext ctx;
                if (args.Length == 1)
                {
                    ctx = ClientContextUtils.GetClientContextFromUrl(url);
                    if (ctx == null)
                    {
                        Console.WriteLine("No SharePoint site answers at " + url);
                        return 1;
                    }
                }
                else
                {
                    CredentialUtil.SetCredentials(HostUtils.GetSPHost(new Uri(url)), args[1], args[2]);
                    bool signedIn = ClientContextUtils.IsOffice365(url) ? ClientContextUtilsTest.LoginPromptUntillSuccess("Sign in", url, url, out ctx)
                        : args[1].Contains(@"\") ? ClientContextUtilsTest.NTLM_LoginPromptUntillSuccess("Sign in", url, url, out ctx)
                        : ClientContextUtilsTest.FBA_LoginPromptUntillSuccess("Sign in", url, url, out ctx);
                    if (!signedIn)
                    {
                        Console.WriteLine("Not signed in.");
                        return 1;
                    }
                }

                List list = ClientContextUtils.GetListFromUrl(ctx, url);
                ListItem item = ctx.GetListItemFromUrl_old(url);
                Console.WriteLine("Site: " + ctx.Web.Url);
                Console.WriteLine("List: " + (list == null ? "(none)" : list.Title));
                if (item == null)
                {
                    Console.WriteLine("Item: (none)");
                }
                else
                {
                    Console.WriteLine("Item: " + item["FileLeafRef"] + " (ID " + item.Id + ", " + item.FileSystemObjectType + ")");
                    Console.WriteLine("May edit: " + (item.DoesUserHavePermissions(PermissionKind.EditListItems) ? "yes" : "no"));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }
    }
}
