/*
 * Exercises the shared SharePoint client helpers against the site store of SiteStoreTests: mapping
 * WebDAV, OneDrive-synced and local paths to URLs, opening a ClientContext with each kind of
 * sign-in, finding lists and items, checking permissions, converting to the site's time, ordering
 * version labels, and running the sample program. Team and Online are the on-premises and Office
 * 365 site roots that every URL here is built from. Tests that change shared state undo it or keep
 * it apart: the registry key has a random name and is deleted in finally, and console output is
 * restored in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LanmeRix.Common;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Helpers;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the common SharePoint client (002), each test on its own copy of the sample site store.
    /// </summary>
    public class SharePointClientTests : SiteStoreTests
    {
        private const string Team = "http://sp.local/sites/team";
        private const string Online = "https://example.sharepoint.com/sites/team";

        [Fact]
        public void WebDavAndLocalPathsToUrl()
        {
            // A plain host gives http with no port; the other forms below add https or an explicit
            // port.
            Assert.True(OnedriveHelper.TryGetSharePointURL(@"\\sp.local\DavWWWRoot\sites\team\Shared Documents\Report.docx", out string url));
            Assert.Equal(Team + "/Shared Documents/Report.docx", url);
            OnedriveHelper.TryGetSharePointURL(@"\\example.sharepoint.com@SSL\DavWWWRoot\sites\team\Shared Documents\Plan.docx", out url);
            Assert.Equal(Online + "/Shared Documents/Plan.docx", url);
            // Each @ part is a suffix of the host: @SSL switches to https and a number becomes the
            // port, so @SSL@8443 gives https with port 8443.
            OnedriveHelper.TryGetSharePointURL(@"\\sp.local@SSL@8443\DavWWWRoot\sites\team\a.docx", out url);
            Assert.Equal("https://sp.local:8443/sites/team/a.docx", url);
            OnedriveHelper.TryGetSharePointURL(@"\\sp.local@8080\DavWWWRoot\sites\team\a.docx", out url);
            Assert.Equal("http://sp.local:8080/sites/team/a.docx", url);
            // A local path outside any registered sync folder gives false.
            Assert.False(OnedriveHelper.TryGetSharePointURL(@"C:\Users\me\notes.txt", out url));
        }

        [Fact]
        public void OneDriveSyncFolderToUrl()
        {
            // A random parent folder, so the mount point exists on disk and matches no other
            // test's folder.
            string mount = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Team - Documents")).FullName;
            string file = Path.Combine(mount, "Plan.docx");
            System.IO.File.WriteAllText(file, "");
            // A random provider key under the OneDrive sync-engine path, mapping the mount folder
            // to a library URL.
            string key = @"Software\SyncEngines\Providers\OneDrive\" + Guid.NewGuid();
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("MountPoint", mount);
                k.SetValue("UrlNamespace", Online + "/Shared Documents/");
            }
            try
            {
                Assert.True(OnedriveHelper.TryGetSharePointURL(file, out string url));
                // The part of the path after the mount point is added to UrlNamespace.
                Assert.Equal(Online + "/Shared Documents/Plan.docx", url);
                // The mount point as registered may differ from the path in letter case.
                using (var k = Registry.CurrentUser.OpenSubKey(key, true))
                    k.SetValue("MountPoint", mount.ToUpperInvariant());
                Assert.True(OnedriveHelper.TryGetSharePointURL(file, out url));
                Assert.Equal(Online + "/Shared Documents/Plan.docx", url);
            }
            finally
            {
                // Deleted even when an assert fails, so the key does not stay in the user's
                // registry.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void ContextFromFileUrlFindsTheSite()
        {
            string file = Team + "/Shared Documents/Specs/Design.docx";
            // Three ways to get a context: a bare Uri, forms sign-in, and Office 365 credentials,
            // each resolving the file to its site.
            Assert.Equal(Team, ClientContextUtils.GetClientContextFromUrl(new Uri(file)).Web.Url);
            Assert.Equal(Team, ClientContextUtils.GetClientContextFromUrl(new FormsAuthenticationLoginInfo("carol", "Carol#2024"), file).Url);
            var alice = new SharePointOnlineCredentials("alice@example.com", new NetworkCredential("", "Alice#2024").SecurePassword);
            Assert.Equal(Online, ClientContextUtils.GetClientContextFromUrl(alice, Online + "/Shared Documents/Plan.docx").Url);

            // A subsite's own address gives that subsite, not its parent.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            // The clone keeps the first site's lists and items; only its url changes.
            JToken sub = store["sites"][0].DeepClone();
            sub["url"] = Team + "/sub";
            ((JArray)store["sites"]).Add(sub);
            System.IO.File.WriteAllText(m_Store, store.ToString());
            Assert.Equal(Team + "/sub", ClientContextUtils.GetClientContextFromUrl(Team + "/sub").Url);

            // No context when no address answers: no site there, or refused credentials.
            Assert.Null(ClientContextUtils.GetClientContextFromUrl("http://sp.local/nosite/x.docx"));
            // A failed sign-in gives null rather than throwing.
            Assert.Null(ClientContextUtils.GetClientContextFromUrl(new FormsAuthenticationLoginInfo("carol", "wrong"), file));
            Assert.Null(ClientContextUtils.GetClientContextFromUrl(new NetworkCredential("dave", "wrong", "SP"), file));
        }

        [Theory]
        [InlineData("SPO", "alice@example.com", "Alice#2024", Online + "/Shared Documents/Plan.docx")]
        [InlineData("FBA", "carol", "Carol#2024", Team + "/Shared Documents/Report.docx")]
        [InlineData("NTLM", @"SP\bob", "Bob#2024", Team + "/Contracts/Contract-A.docx")]
        public void StoredCredentialOpensContextAndCachesSiteUrl(string flow, string user, string password, string file)
        {
            // Stores the password for the file's host so the sign-in helpers can use it; the cache
            // entry for the file is cleared so the first login has to find the site itself.
            CredentialUtil.SetCredentials(HostUtils.GetSPHost(new Uri(file)), user, password);
            CacheLayer.Remove(file);
            Assert.True(Login(flow, file, out ClientContext ctx));
            // The expected site URL keeps a trailing slash: with "/team/" found at index i,
            // Substring(0, i + 6) ends just after that slash.
            Assert.Equal(file.Substring(0, file.IndexOf("/team/") + 6), ctx.Url);
            // The site URL is cached with the file URL as the key.
            Assert.Equal(ctx.Url, CacheLayer.Get<string>(file));
            Assert.True(Login(flow, file, out ctx));
            // The second login is answered from that cache and gives the same URL.
            Assert.Equal(CacheLayer.Get<string>(file), ctx.Url);
        }

        [Fact]
        public void ListAndItemFromUrl()
        {
            string file = Team + "/Shared Documents/Specs/Design.docx";
            ClientContext ctx = ClientContextUtils.GetClientContextFromUrl(file);
            // The path segment "Shared Documents" resolves to the list titled Documents.
            Assert.Equal("Documents", ClientContextUtils.GetListFromUrl(ctx, file).Title);
            ListItem item = ctx.GetListItemFromUrl(file);
            Assert.Equal("Design", item["Title"]);
            Assert.Equal("Design.docx", item.File.Name);
            Assert.Equal("Documents", item.ParentList.Title);
            // The _old lookup also resolves a folder, and it gives the file's item id.
            ListItem folder = ctx.GetListItemFromUrl_old(Team + "/Shared Documents/Specs");
            Assert.Equal(FileSystemObjectType.Folder, folder.FileSystemObjectType);
            Assert.Equal(4, ctx.GetListItemFromUrl_old(file).Id);
            // A missing file throws ServerException instead of returning null.
            Assert.Throws<ServerException>(() => ctx.GetListItemFromUrl(Team + "/Shared Documents/Missing.docx"));
        }

        [Fact]
        public void DoesUserHavePermissionChecksTheSignedInUser()
        {
            string folder = Team + "/Shared Documents/Specs";
            // The context opened without credentials may manage permissions, while the other
            // account may view but not edit.
            Assert.True(ClientContextUtils.DoesUserHavePermission(ClientContextUtils.GetClientContextFromUrl(folder), PermissionKind.ManagePermissions));
            ClientContext dave = ClientContextUtils.GetClientContextFromUrl(new NetworkCredential("dave", "Dave#2024", "SP"), folder);
            Assert.True(ClientContextUtils.DoesUserHavePermission(dave, PermissionKind.ViewListItems));
            Assert.False(ClientContextUtils.DoesUserHavePermission(dave, PermissionKind.EditListItems));
        }

        [Fact]
        public void ApplyRegionalSettingsGivesTheSiteTime()
        {
            ClientContext ctx = ClientContextUtils.GetClientContextFromUrl(Team + "/Shared Documents/Report.docx");
            DateTime modified = (DateTime)ctx.GetListItemFromUrl(Team + "/Shared Documents/Report.docx")["Modified"];
            // Modified is returned as stored and converted into the site's regional time.
            Assert.Equal(new DateTime(2024, 3, 1, 4, 0, 0), ctx.ApplyRegionalSettings(modified));
        }

        [Fact]
        public void IsOffice365()
        {
            Assert.True(ClientContextUtils.IsOffice365(Online + "/Shared Documents/Plan.docx"));
            // The on-premises root is not treated as Office 365.
            Assert.False(ClientContextUtils.IsOffice365(Team));
        }

        [Fact]
        public void DocumentLibraryLinkLabel()
        {
            string file = Team + "/Shared Documents/Report.docx";
            List list = ClientContextUtils.GetListFromUrl(ClientContextUtils.GetClientContextFromUrl(file), file);
            var label = new LinkLabel();
            ListHelper.SetDocumentLibraryLinkLabel(label, HostUtils.GetSPHost(new Uri(file)), list);
            Assert.Equal("Documents", label.Text);
            Assert.Equal("http://sp.local:80/sites/team/Shared Documents/Forms/AllItems.aspx", label.Links[0].LinkData);
            // An empty host makes the label show Error instead of throwing.
            ListHelper.SetDocumentLibraryLinkLabel(label, "", list);
            Assert.Equal("Error", label.Text);
        }

        [Fact]
        public void VersionLabelsOrderNumberByNumber()
        {
            var versions = new[] { "1.10", "2.0", "1.9", "1.0" }.Select(l => new ListItemVersionHistory { VersionLabel = l }).ToList();
            versions.Sort(new ListItemVersionHistoryComparer());
            // Labels are compared part by part as numbers, so 1.10 sorts after 1.9, where plain
            // string order would put it before.
            Assert.Equal(new[] { "1.0", "1.9", "1.10", "2.0" }, versions.Select(v => v.VersionLabel));
        }

        [Fact]
        public void ExamplePrintsSiteListItemAndEditRight()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Redirected so the program's lines can be checked; restored in finally so later tests
            // write to the real console again.
            Console.SetOut(output);
            try
            {
                // The URL is passed with %20 encoding, and Main returns 0 when it succeeds.
                Assert.Equal(0, SharePointClientExample.Program.Main(new[] { Team + "/Shared%20Documents/Budget.xlsx", "carol", "Carol#2024" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            // RemoveEmptyEntries drops the empty piece left after the final newline.
            Assert.Equal(new[] { "Site: " + Team, "List: Documents", "Item: Budget.xlsx (ID 2, File)", "May edit: no" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static bool Login(string flow, string file, out ClientContext ctx)
        {
            // Any flow other than SPO or FBA goes to the NTLM prompt; an empty message is passed
            // to each prompt helper.
            switch (flow)
            {
                case "SPO": return ClientContextUtilsTest.LoginPromptUntillSuccess("Sign in", "", file, out ctx);
                case "FBA": return ClientContextUtilsTest.FBA_LoginPromptUntillSuccess("Sign in", "", file, out ctx);
                default: return ClientContextUtilsTest.NTLM_LoginPromptUntillSuccess("Sign in", "", file, out ctx);
            }
        }
    }
}
