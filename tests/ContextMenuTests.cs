/*
 * Drives the SharePoint shell context menu end to end against a sample site store: each test picks
 * a path in one of the three forms the menu recognises, builds the menu for it, stores a
 * credential, then clicks an action and answers every dialog it raises in turn. Ui.Run takes the
 * action followed by one handler per form, applies the handlers in the order the forms appear, and
 * returns one string per shown form, which the asserts read as caption, newline, then text. The
 * menu keeps the selection from QueryContextMenu, which is why tests call Root before SignInAndRun
 * even when they discard its result. Settings, the credential store, the registry and environment
 * variables are process-wide, so every test sets what it relies on and restores what it adds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LanmeRix.Common;
using LanmeRix.Common.Helpers;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Helpers;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using SELVARIA.Shell.SP.SPContextMenu;
using SELVARIA.Shell.SP.SPContextMenu.Forms.Metro;
using SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The context menu Explorer loads (004), handed the selected paths as Explorer does. Each test
    /// works on its own copy of the sample store; the licence service is the refusing stand-in, so
    /// the gated actions are tried from behind the gate (SignInAndRun).
    /// </summary>
    public class ContextMenuTests : SiteStoreTests
    {
        private const string Team = @"\\sp.local\DavWWWRoot\sites\team\";
        private const string Online = @"\\example.sharepoint.com@SSL\DavWWWRoot\sites\team\Shared Documents\";

        public ContextMenuTests()
        {
            // IgnoreUpdates keeps the update check from adding a dialog to every click, so each
            // test sees only its own forms; UseMetro 0 makes the WinForms forms the default.
            Settings.Set(ShellSettings.Regkey_LicensingUrl, Environment.GetEnvironmentVariable("LICENSE_SERVICE_URL"));
            Settings.Set(ShellSettings.Regkey_IgnoreUpdates, "1");
            Settings.Set(ShellSettings.Regkey_UseMetro, "0");
        }

        /// <summary>
        /// Stores the user's credential for the host of the path, and whether the host uses forms sign-in.
        /// </summary>
        private static void SignInAs(string path, string user, string password, bool fba = false)
        {
            // The credential is keyed by GetSPHost of the mapped URL, but the forms sign-in flag
            // goes under a registry key named by the bare host, so both stores must be written for
            // the menu to find them.
            OnedriveHelper.TryGetSharePointURL(path, out Uri uri);
            CredentialUtil.SetCredentials(HostUtils.GetSPHost(uri), user, password);
            RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegHostsKey + @"\" + uri.Host, ShellSettings.Regkey_IsFBA, fba ? "1" : "0", RegistryValueKind.String);
        }

        private static ToolStripMenuItem Root(SPContextMenu menu, params string[] paths)
        {
            // A path the menu does not treat as SharePoint yields null here rather than throwing;
            // otherwise the menu must hold exactly one top item, or Single throws.
            return (ToolStripMenuItem)menu.QueryContextMenu(paths)?.Items.Cast<ToolStripItem>().Single();
        }

        private static ToolStripMenuItem Item(ToolStripMenuItem parent, string text)
        {
            // Single throws when no submenu item has this text or several do, and the cast throws
            // if the submenu holds a separator.
            return parent.DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        [Fact]
        public void MenuIsOfferedForSharePointPathsWithItsItems()
        {
            // A random temp folder registered as a OneDrive sync root (MountPoint plus
            // UrlNamespace) makes files inside it count as SharePoint files; the random GUID key
            // keeps runs apart.
            string mount = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string synced = Path.Combine(mount, "Plan.docx");
            System.IO.File.WriteAllText(synced, "");
            string key = @"Software\SyncEngines\Providers\OneDrive\" + Guid.NewGuid();
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("MountPoint", mount);
                k.SetValue("UrlNamespace", "https://example.sharepoint.com/sites/team/Shared Documents/");
            }
            try
            {
                // notes.txt sits directly in the temp folder, outside the registered mount, so no
                // menu is offered.
                Assert.Null(Root(new SPContextMenu(), Path.Combine(Path.GetTempPath(), "notes.txt")));
                foreach (string path in new[] { Team + @"Shared Documents\Report.docx", Online + "Plan.docx", synced })
                {
                    ToolStripMenuItem root = Root(new SPContextMenu(), path);
                    Assert.Equal("SharePoint", root.Text);
                    Assert.NotNull(root.Image);
                    Assert.Equal(new[] { "Edit Properties", "Shared With", "Version History", "Workflow History", "Unpublish this Version", "Licensing" },
                        root.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                    // Only Edit Properties is drawn without an icon; the five items after it each
                    // carry one.
                    Assert.Equal(new[] { false, true, true, true, true, true }, root.DropDownItems.Cast<ToolStripItem>().Select(i => i.Image != null));
                    Assert.Equal(new[] { "Activate Trial", "Enter Activation Key" }, Item(root, "Licensing").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                }
            }
            finally
            {
                // The sync-root key is removed even when an assert fails, so later tests do not
                // see a stray mount.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void RefusedLicenceShowsItsErrorsAndOpensNoForm()
        {
            // With the licence refused, every action except Licensing raises two errors in a fixed
            // order, LicenseNotFound then InvalidAuthentication; the returned list holding exactly
            // these two proves no action form opened.
            ToolStripMenuItem root = Root(new SPContextMenu(), Team + @"Shared Documents\Report.docx");
            foreach (ToolStripMenuItem item in root.DropDownItems.Cast<ToolStripMenuItem>().Where(i => i.Text != "Licensing"))
            {
                Assert.Equal(new[]
                {
                    "License Validation Error\nError Code:LicenseNotFound Message: The supplied license was not found, please contact LanmeRix",
                    "License Validation Error\nError Code:InvalidAuthentication Message: We were unable to perform the nessacary application authentication, please contact LanmeRix"
                }, Ui.Run(item.PerformClick, Ui.Click("OK"), Ui.Click("OK")));
            }
        }

        [Fact]
        public void RefusedSignInAsksAtThePromptUntilRightAndCancelRunsNothing()
        {
            // CREDUI_INPUT makes the credential prompt read one line per prompt, user and password
            // split by a tab, with an empty line meaning Cancel.
            string plan = Online + "Plan.docx";
            OnedriveHelper.TryGetSharePointURL(plan, out Uri uri);
            string host = HostUtils.GetSPHost(uri), answers = Path.GetTempFileName();
            // The credential prompt's answers: a wrong password, the right one, then Cancel.
            System.IO.File.WriteAllText(answers, "alice@example.com\tnope\nalice@example.com\tAlice#2024\n\n");
            Environment.SetEnvironmentVariable("CREDUI_INPUT", answers);
            var sites = new List<string>();
            try
            {
                var menu = new SPContextMenu();
                Root(menu, plan);
                // The stored password is refused, so the prompt is used: nope is refused too,
                // Alice#2024 is accepted, the action runs once and the accepted password replaces
                // the stored one.
                SignInAs(plan, "alice@example.com", "wrong");
                menu.SignInAndRun((ctx, files, isOverSize) => sites.Add(ctx.Url));
                Assert.Equal(new[] { "https://example.sharepoint.com/sites/team/" }, sites);
                Assert.Equal("Alice#2024", CredentialUtil.GetCredential(host).Password);

                // On the second round the prompt reads the empty line, so the action never runs,
                // sites stays at one entry, and the stored wrong password is left in place.
                SignInAs(plan, "alice@example.com", "wrong");
                menu.SignInAndRun((ctx, files, isOverSize) => sites.Add(ctx.Url));
                Assert.Single(sites);
                Assert.Equal("wrong", CredentialUtil.GetCredential(host).Password);
            }
            finally
            {
                // Cleared here so no later test's prompt reads this answer file.
                Environment.SetEnvironmentVariable("CREDUI_INPUT", null);
                System.IO.File.Delete(answers);
            }
        }

        [Theory]
        [InlineData("0", typeof(ItemMetadataForm))]
        [InlineData("1", typeof(ItemMetadataMetroForm))]
        public void PropertiesOpenInTheStyleTheSettingPicks(string useMetro, Type style)
        {
            string report = Team + @"Shared Documents\Report.docx";
            Settings.Set(ShellSettings.Regkey_UseMetro, useMetro);
            SignInAs(report, "carol", "Carol#2024", true);
            var menu = new SPContextMenu();
            Root(menu, report);

            // The handler both checks which form class the UseMetro setting produced and closes
            // it; Single confirms that form was the only one shown.
            List<string> shown = Ui.Run(() => menu.SignInAndRun(SPContextMenu.ShowProperties), f =>
            {
                Assert.IsType(style, f);
                Ui.Click("Cancel")(f);
            });

            // The item's metadata appears as a whole line of the form's shown text.
            Assert.Contains("\nQuarterly report\n", shown.Single());
        }

        [Fact]
        public void PermissionsOpenForTheSelectedFile()
        {
            string budget = Team + @"Shared Documents\Budget.xlsx";
            SignInAs(budget, @"SP\bob", "Bob#2024");
            var menu = new SPContextMenu();
            Root(menu, budget);
            var rows = new List<string>();

            Ui.Run(() => menu.SignInAndRun(SPContextMenu.ShowPermissions), f =>
            {
                rows.AddRange(Ui.All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text));
                Ui.Click("Cancel")(f);
            });

            // Sorted before comparing because the test does not rely on the order in which the
            // dialog lists principals.
            Assert.Equal(new[] { "Carol Diaz", "Team Owners" }, rows.OrderBy(r => r));
        }

        [Fact]
        public void VersionHistoryRevertsToTheChosenVersionWhereTheUserMayEdit()
        {
            string report = Team + @"Shared Documents\Report.docx";
            var menu = new SPContextMenu();
            Root(menu, report);
            var labels = new List<string>();
            Action<Form> pickOldest = f =>
            {
                ListView versions = Ui.All(f).OfType<ListView>().Single();
                labels.AddRange(versions.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Versions are listed newest first (3.0, 2.0, 1.0), so index 2 is the oldest.
                versions.Items[2].Selected = true;
            };

            SignInAs(report, @"SP\dave", "Dave#2024");
            Ui.Run(() => menu.SignInAndRun(menu.ShowVersionHistory), f =>
            {
                pickOldest(f);
                // Dave may not edit the file, so Revert stays disabled and the dialog is only
                // closed.
                Assert.False(Ui.All(f).OfType<Button>().Single(b => b.Text == "Revert").Enabled);
                Ui.Click("Close")(f);
            });
            SignInAs(report, @"SP\bob", "Bob#2024");
            // Bob may edit, so three forms appear in order: the history itself, the Yes
            // confirmation, then the OK notice at index 2.
            List<string> shown = Ui.Run(() => menu.SignInAndRun(menu.ShowVersionHistory), f =>
            {
                pickOldest(f);
                Ui.Click("Revert")(f);
            }, Ui.Click("Yes"), Ui.Click("OK"));

            // The history was opened twice and listed the same three versions both times.
            Assert.Equal(new[] { "3.0", "2.0", "1.0", "3.0", "2.0", "1.0" }, labels);
            Assert.Equal("Revert Version\nThe file has been reverted to version 1.0.", shown[2]);
            ListItem item = ClientContextUtils.GetListItemFromUrl("http://sp.local/sites/team/Shared Documents/Report.docx");
            Assert.Equal("Report", item["Title"]);
            // Reverting adds a new version rather than removing later ones: three versions plus
            // the revert to 1.0 gives 4.0, and the title comes back as Report.
            Assert.Equal("4.0", item.File.UIVersionLabel);
        }

        [Fact]
        public void WorkflowHistoryListsTheFilesEntries()
        {
            SignInAs(Team, @"SP\bob", "Bob#2024");
            Func<string, List<string>> rows = path =>
            {
                var menu = new SPContextMenu();
                Root(menu, path);
                var shown = new List<string>();
                Ui.Run(() => menu.SignInAndRun(menu.ShowWorkflowHistory), f =>
                {
                    shown.AddRange(Ui.All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                        .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))));
                    Ui.Click("OK")(f);
                });
                return shown;
            };

            Assert.Equal(new[]
            {
                "Bob Miller|Approval|1||Approval started",
                "Carol Diaz|Approval|6|Approved|Task approved by Carol Diaz",
                "Bob Miller|Approval|2|Completed|Approval completed"
            }, rows(Team + @"Shared Documents\Report.docx"));
            // A file with no workflow entries gives an empty list, not an error.
            Assert.Empty(rows(Team + @"Shared Documents\Budget.xlsx"));
            // The sign-in keeps the site's URL under the file's URL, beside the menu's icon.
            Assert.Equal("http://sp.local/sites/team/", CacheLayer.Get<string>("http://sp.local/sites/team/Shared%20Documents/Report.docx"));
        }

        [Fact]
        public void UnpublishTakesTheComment()
        {
            string contract = Team + @"Contracts\Contract-A.docx";
            SignInAs(contract, @"SP\bob", "Bob#2024");
            var menu = new SPContextMenu();
            Root(menu, contract);

            Ui.Run(() => menu.SignInAndRun(SPContextMenu.Unpublish), f =>
            {
                // Unpublish shows a single text box, whose text becomes the check-in comment.
                Ui.All(f).OfType<TextBox>().Single().Text = "Signed in error";
                Ui.Click("OK")(f);
            });

            Microsoft.SharePoint.Client.File file = ClientContextUtils.GetListItemFromUrl("http://sp.local/sites/team/Contracts/Contract-A.docx").File;
            // Unpublishing leaves the file at the minor version 0.3.
            Assert.Equal("0.3", file.UIVersionLabel);
            Assert.Equal("Signed in error", file.CheckInComment);
        }

        [Fact]
        public void LicenceKeyAndDetailsReachTheServiceAndItsErrorsAreShown()
        {
            ToolStripMenuItem licensing = Item(Root(new SPContextMenu(), Online + "Plan.docx"), "Licensing");
            // A fresh GUID in the first box makes this run's request the only log line that
            // contains it.
            string[] details = { Guid.NewGuid().ToString(), "Zoe", "Quist", "Fabrikam", "zoe@fabrikam.example", "555 0199" };

            List<string> shown = Ui.Run(Item(licensing, "Enter Activation Key").PerformClick, f =>
            {
                // Text boxes are filled in the order Ui.All returns them, one detail each.
                TextBox[] boxes = Ui.All(f).OfType<TextBox>().ToArray();
                for (int i = 0; i < details.Length; i++)
                    boxes[i].Text = details[i];
                Ui.Click("OK")(f);
            }, Ui.Click("OK"));

            // Index 0 is the activation form itself; index 1 is the service's refusal.
            Assert.Equal("License Validation Error\nError Code:InvalidAuthentication Message: We were unable to perform the nessacary application authentication, please contact LanmeRix", shown[1]);
            string activation = System.IO.File.ReadLines(Environment.GetEnvironmentVariable("LICENSE_SERVICE_LOG")).Single(l => l.Contains(details[0]));
            // The refusing service still logs the request, so every detail must have reached it
            // within that one line.
            Assert.All(details, d => Assert.Contains(d, activation));
            // The refusal leaves the stored first name and activation id empty.
            Assert.Equal("", RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_FirstName));
            Assert.Equal("", RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_ActivationId));
        }

        [Fact]
        public void UpdateCheckRunsOnceAtFirstUse()
        {
            // OfferUpdate, together with IgnoreUpdates 0, sets up an update to be offered, and
            // resetting Started makes the next click count as the first use of the process.
            Settings.OfferUpdate();
            Settings.Set(ShellSettings.Regkey_IgnoreUpdates, "0");
            SPContextMenu.Started = false;
            ToolStripMenuItem properties = Item(Root(new SPContextMenu(), Team + @"Shared Documents\Report.docx"), "Edit Properties");
            // The update question (Cancel: no update) comes from the updater beside the licence errors.
            Action<Form> answer = f => Ui.Click(Ui.All(f).OfType<Button>().Any(b => b.Text == "Cancel") ? "Cancel" : "OK")(f);

            // The first click shows three forms, the update question and the two licence errors;
            // answer clicks Cancel where the form has one and OK otherwise.
            List<string> first = Ui.Run(properties.PerformClick, answer, answer, answer);
            List<string> second = Ui.Run(() =>
            {
                properties.PerformClick();
                // The pause gives an update prompt raised late time to appear while handlers are
                // still attached, so its absence in the second list holds.
                Thread.Sleep(1500);
            }, answer, answer);

            Assert.Single(first, s => s.Contains("A new update has been detected (99.0)"));
            Assert.DoesNotContain(second, s => s.Contains("update"));
        }
    }
}
