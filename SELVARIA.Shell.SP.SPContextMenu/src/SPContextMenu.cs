using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LanmeRix.Common.Helpers;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Extentions;
using LanmeRix.Common.SharePoint.Client.Helpers;
using Microsoft.SharePoint.Client;
using SELVARIA.Shell.SP.SPContextMenu.Forms.Metro;
using SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace SELVARIA.Shell.SP.SPContextMenu
{
    /// <summary>
    /// The context menu Explorer loads: a SharePoint menu for files that live in a SharePoint
    /// library, whose items open the extension's forms for the selected files.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    public class SPContextMenu : SharpContextMenu
    {
        /// <summary>
        /// Set by the first menu action of the process, which starts the licence cache timer and
        /// the update check.
        /// </summary>
        internal static bool Started;

        protected override bool CanShowMenu()
        {
            return FirstUrl() != null;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            SharpShellHelper.UseMetro = RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_UseMetro) == "1";
            var root = new ToolStripMenuItem(ResourceStrings.MI_SHAREPOINT, O365Helper.GetIconIsSPOvsSP(FirstUrl()).ToBitmap());
            root.DropDownItems.Add(Item(ResourceStrings.MI_METADATA, null, ShowProperties));
            root.DropDownItems.Add(Item(ResourceStrings.MI_SHAREDWITH, Resources.permissions, ShowPermissions));
            root.DropDownItems.Add(Item(ResourceStrings.MI_VERHISTORY, Resources.versionsHS, ShowVersionHistory));
            root.DropDownItems.Add(Item(ResourceStrings.MI_WORKFLOW, Resources.wficon, ShowWorkflowHistory));
            root.DropDownItems.Add(Item(ResourceStrings.MI_UNPUBLISH, Resources.UNPUB, Unpublish));
            var licensing = new ToolStripMenuItem(ResourceStrings.MI_LICENSING, Resources.AGLogo);
            licensing.DropDownItems.Add(ResourceStrings.MI_ACTIVATETRIAL, null, (s, e) => Run(() => Activate(false)));
            licensing.DropDownItems.Add(ResourceStrings.MI_ENTER_ACT_KEY, null, (s, e) => Run(() => Activate(true)));
            root.DropDownItems.Add(licensing);
            var menu = new ContextMenuStrip();
            menu.Items.Add(root);
            return menu;
        }

        /// <summary>
        /// A menu item whose action runs only while the licence is valid; otherwise the cached
        /// licence response's errors are shown.
        /// </summary>
        private ToolStripMenuItem Item(string text, Image image, Action<ClientContext, List<string>, bool> action)
        {
            return new ToolStripMenuItem(text, image, (s, e) => Run(() =>
            {
                if (AGLicenseHelper.IsValidateLicenseResponse())
                    SignInAndRun(action);
                else
                    AGLicenseHelper.ShowAnyErrors(AGLicenseHelper.GetValidateLicenseResponse());
            }));
        }

        /// <summary>
        /// Runs a menu action. The first one of the process starts the licence cache timer and the
        /// update check; any exception reaches the crash form.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                if (!Started)
                {
                    Started = true;
                    AGLicenseHelper.StartCacheTimer();
                    NetSparkleHelper.CheckForUpdates();
                }
                action();
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        private Uri FirstUrl()
        {
            Uri uri = null;
            SelectedItemPaths.FirstOrDefault(p => OnedriveHelper.TryGetSharePointURL(p, out uri));
            return uri;
        }

        /// <summary>
        /// The work behind the licence check: signs in to the site of the selected files (SharePoint
        /// Online, forms when the host's ISFBA setting is "1", else Windows), then runs the action
        /// with the context, the selected paths and whether they are more than the large-selection
        /// setting. A cancelled sign-in runs nothing.
        /// </summary>
        internal void SignInAndRun(Action<ClientContext, List<string>, bool> action)
        {
            List<string> files = SelectedItemPaths.ToList();
            bool isOverSize = files.Count > ShellSettings.GetLargeNumberOfFilesSettings();
            Uri uri = FirstUrl();
            string url = uri.AbsoluteUri, heading = ResourceStrings.STRING_AUTHENTICATION;
            ClientContext ctx;
            bool signedIn = ClientContextUtils.IsOffice365(url) ? ClientContextUtilsTest.LoginPromptUntillSuccess(heading, url, url, out ctx)
                : RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegHostsKey + @"\" + uri.Host, ShellSettings.Regkey_IsFBA) == "1"
                    ? ClientContextUtilsTest.FBA_LoginPromptUntillSuccess(heading, url, url, out ctx)
                    : ClientContextUtilsTest.NTLM_LoginPromptUntillSuccess(heading, url, url, out ctx);
            if (signedIn)
            {
                using (ctx)
                {
                    action(ctx, files, isOverSize);
                }
            }
        }

        internal static void ShowProperties(ClientContext ctx, List<string> files, bool isOverSize)
        {
            using (Form form = SharpShellHelper.UseMetro ? new ItemMetadataMetroForm(ctx, files, isOverSize) : (Form)new ItemMetadataForm(ctx, files, isOverSize))
            {
                form.ShowDialog();
            }
        }

        internal static void ShowPermissions(ClientContext ctx, List<string> files, bool isOverSize)
        {
            using (var form = new ItemPermissionsForm(ctx, files, isOverSize))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The first file's versions, the current one included. A version the user picks to revert
        /// to is restored; only a user who may edit the file can pick one.
        /// </summary>
        internal void ShowVersionHistory(ClientContext ctx, List<string> files, bool isOverSize)
        {
            Uri url = FirstUrl();
            ListItem item = ctx.GetListItemFromUrl(url.AbsoluteUri);
            Microsoft.SharePoint.Client.File file = item.File;
            ctx.Load(file.Versions);
            ctx.Load(file.ModifiedBy);
            ctx.ExecuteQuery();
            foreach (FileVersion version in file.Versions)
                ctx.Load(version.CreatedBy);
            ctx.ExecuteQuery();
            string web = ctx.Web.Url.TrimEnd('/') + "/";
            List<ListItemVersionHistory> versions = file.Versions.Select(v => new ListItemVersionHistory
            {
                ID = v.ID.ToString(), Modified = v.Created.ToLocalTime(), Modifiedby = v.CreatedBy.Title, Size = v.Size.ToString(),
                Comments = v.CheckInComment, VersionLabel = v.VersionLabel, IsCurrentVersion = v.IsCurrentVersion, Url = new Uri(web + v.Url)
            }).ToList();
            versions.Add(new ListItemVersionHistory
            {
                ID = (file.MajorVersion * 512 + file.MinorVersion).ToString(), Modified = file.TimeLastModified.ToLocalTime(), Modifiedby = file.ModifiedBy.Title,
                Size = file.Length.ToString(), Comments = file.CheckInComment, VersionLabel = file.UIVersionLabel, IsCurrentVersion = true, Url = url
            });
            using (var form = new ItemVersionHistoryMetroForm(file.Name, item.DoesUserHavePermissions(PermissionKind.EditListItems), versions))
            {
                if (form.ShowDialog() == DialogResult.Retry)
                {
                    file.Versions.RestoreByLabel(form.VersionLabelToRevertTo);
                    ctx.ExecuteQuery();
                    WindowsExplorerHelper.RefreshExplorer(string.Format(ResourceStrings.MSG_VERSION_REVERTED, form.VersionLabelToRevertTo), ResourceStrings.STRING_VERSIONREVERT);
                }
            }
        }

        /// <summary>
        /// The first file's entries in the site's Workflow History list.
        /// </summary>
        internal void ShowWorkflowHistory(ClientContext ctx, List<string> files, bool isOverSize)
        {
            ListItem item = ctx.GetListItemFromUrl(FirstUrl().AbsoluteUri);
            ListItemCollection entries = ctx.Web.Lists.GetByTitle("Workflow History").GetItems(new CamlQuery
            {
                ViewXml = $"<View><Query><Where><And><Eq><FieldRef Name='Item'/><Value Type='Integer'>{item.Id}</Value></Eq>" +
                          $"<Eq><FieldRef Name='List'/><Value Type='Text'>{{{item.ParentList.Id}}}</Value></Eq></And></Where></Query></View>"
            });
            ctx.Load(entries);
            ctx.ExecuteQuery();
            List<WFHistoryItem> history = entries.Select(e => new WFHistoryItem
            {
                Occured = ((DateTime)e["Occurred"]).ToLocalTime().ToString("g"), UserID = (e["User"] as FieldUserValue)?.LookupValue,
                WFName = Convert.ToString(e["WorkflowAssociation"]), EventType = Convert.ToString(e["Event"]),
                Outcome = Convert.ToString(e["Outcome"]), Description = Convert.ToString(e["Description"])
            }).ToList();
            using (var form = new ItemWorkflowHistoryMetroForm(history))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for a comment, then unpublishes the current version of each selected file with it.
        /// </summary>
        internal static void Unpublish(ClientContext ctx, List<string> files, bool isOverSize)
        {
            using (var form = new CommentMetroForm(ResourceStrings.TYPE_A_DESCRIPTION, files.Count > 1, isOverSize))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    return;
                foreach (string path in files)
                {
                    if (OnedriveHelper.TryGetSharePointURL(path, out Uri uri))
                    {
                        ctx.GetListItemFromUrl(uri.AbsoluteUri).File.UnPublish(form.Comment);
                        ctx.ExecuteQuery();
                    }
                }
            }
            Win32Helper.RefreshExplorerWindow();
        }

        /// <summary>
        /// Activates a licence key, or a trial without one, with the details the user enters.
        /// </summary>
        private static void Activate(bool withKey)
        {
            using (var form = new LicenseActivationForm(withKey))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    string[] d = form.Details;
                    AGLicenseHelper.ActivateLicense(d[0], d[1], d[2], d[3], d[4], d[5]);
                }
            }
        }
    }
}
