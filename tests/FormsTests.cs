/*
 * Drives the properties, permissions and check-in forms as a user would, then reads the result
 * back from the site store file that SiteStoreTests provides (m_Store). Paths turns
 * library-relative names into WebDAV paths and Context opens the site, and every form is given
 * both; Stored re-reads the store to find one item. Ui.Run shows a dialog and gives each window
 * that opens, nested dialogs included, the next handler in its list, so the handlers must follow
 * the exact order in which the windows appear. In the library that forces check-out, extra
 * check-out questions, a check-in form and reports are added to that order, and the tests also
 * edit the store directly to set up server-side changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanmeRix.Common.Controls.Forms;
using LanmeRix.SharePoint.Client.Controls.FieldControls;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using SELVARIA.Shell.SP.SPContextMenu.Forms;
using SELVARIA.Shell.SP.SPContextMenu.Forms.Metro;
using SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The extension's (004) properties and permissions forms, each test on its own copy of the sample
    /// site store, signed in as the Windows user (Bob), every window answered as a user would.
    /// </summary>
    public class FormsTests : SiteStoreTests
    {
        /// <summary>
        /// Relative paths with backslashes; Paths prefixes them with the WebDAV root and Stored
        /// turns them into store urls.
        /// </summary>
        private const string Report = @"Shared Documents\Report.docx", Design = @"Shared Documents\Specs\Design.docx";
        /// <summary>
        /// These sit in the library that forces check-out, so forms on them add check-out questions
        /// and a check-in form.
        /// </summary>
        private static readonly string[] Contracts = { @"Contracts\Contract-A.docx", @"Contracts\Contract-B.docx" };

        public FormsTests()
        {
            // Registered as a window that closes by itself, so it takes none of the handlers
            // passed to Ui.Run.
            Ui.SelfClosing.Add(typeof(ProgressWithCancel));
        }

        [Fact]
        public void PropertiesAreSavedToEverySelectedFileByApplyAndOk()
        {
            // Opened on two files at once, so a single edit must be written to both.
            Ui.Run(() => new ItemMetadataForm(Context(), Paths(Report, Design), false).ShowDialog(), f =>
            {
                LinkLabel library = Ui.All(f).OfType<LinkLabel>().Single(l => l.Name == "lbDocLib");
                Assert.Equal("http://sp.local:80/sites/team/Shared Documents/Forms/AllItems.aspx", library.Links[0].LinkData);
                // Nothing covers the library's link.
                Assert.Same(library, f.GetChildAtPoint(library.Location + new Size(2, 2)));
                Editor(f, "Title").Text = "Applied";
                // Apply writes to the store but leaves the form open, which is why the store can
                // be read while the dialog is still showing.
                Ui.Click("Apply")(f);
                Assert.True(f.Visible);
                Assert.Equal(new[] { "Applied", "Applied" }, new[] { Report, Design }.Select(p => (string)Stored(p)["values"]["Title"]));
                Editor(f, "Title").Text = "Saved";
                // OK saves the second value and closes the form, which ends Ui.Run.
                Ui.Click("OK")(f);
            });

            Assert.Equal(new[] { "Saved", "Saved" }, new[] { Report, Design }.Select(p => (string)Stored(p)["values"]["Title"]));
        }

        [Fact]
        public void PropertiesInALibraryThatForcesCheckOutAreCheckedOutThenCheckedInOrDiscarded()
        {
            // Clears Contract-B's check-out in the store, so the form must check it out itself.
            List<string> contracts = CheckedInContracts();

            // The form checks out the first file; Cancel discards that check-out.
            List<string> shown = Ui.Run(() => new ItemMetadataForm(Context(), contracts, false).ShowDialog(),
                Ui.Click("Yes"), Ui.Click("Cancel"), Ui.Click("Yes"), Ui.Click("OK"));
            // The fourth window is the report answered by the last OK; only the first file had
            // been checked out when Cancel was clicked, hence 1 of 2.
            Assert.Equal("Check out discarded\nThe check out for 1 of 2 selected files have been discarded.", shown[3]);
            // A missing checkedOutById means the file is checked in; casting the missing token to
            // int? gives null.
            Assert.All(Contracts, p => Assert.Null((int?)Stored(p).SelectToken("file.checkedOutById")));

            // Saving checks out the other file too; on close both are checked in as a minor version and kept checked out.
            shown = Ui.Run(() => new ItemMetadataForm(Context(), contracts, false).ShowDialog(),
                Ui.Click("Yes"),
                f =>
                {
                    Editor(f, "Title").Text = "Signed";
                    Ui.Click("OK")(f);
                },
                Ui.Click("Yes"), Ui.Click("Yes"),
                f =>
                {
                    // Choices on the check-in form for several files: a minor version, keep the
                    // check-out, and a comment that ends up in the version history.
                    Ui.All(f).OfType<RadioButton>().Single(r => r.Text == "Minor version (draft)").Checked = true;
                    Ui.All(f).OfType<RadioButton>().Single(r => r.Text == "Yes").Checked = true;
                    Ui.All(f).OfType<TextBox>().Single().Text = "Agreed";
                    Ui.Click("OK")(f);
                },
                Ui.Click("OK"), Ui.Click("OK"));

            // The third window is the question for the second file, which appears only when
            // saving, because the form checked out just the first file when it opened.
            Assert.EndsWith(@"Do you want to check out \\sp.local\DavWWWRoot\sites\team\Contracts\Contract-B.docx?", shown[2]);
            // The sixth and seventh windows report on the check-in and the retained check-out,
            // covering both files.
            Assert.Equal("Check In\n2 of 2 selected files have been checked in as Minor versions.", shown[5]);
            Assert.Equal("Retain Check Out\n2 of 2 selected files have been checked out.", shown[6]);
            foreach (string p in Contracts)
            {
                JObject item = Stored(p);
                Assert.Equal("Signed", (string)item["values"]["Title"]);
                Assert.Equal(10, (int?)item["file"]["checkedOutById"]);
                // The last version entry carries the minor-version label and the comment typed
                // into the check-in form.
                Assert.Equal("1.1 Agreed", $"{item["file"]["versions"].Last["label"]} {item["file"]["versions"].Last["comment"]}");
            }

            // A check-in refused for an empty required property (emptied on the server meanwhile)
            // leaves the file checked out: no check-out is retained on top of it.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            ((JObject)store.SelectToken("$..items[?(@.url == '/sites/team/Contracts/Contract-A.docx')].file")).Remove("checkedOutById");
            // Contract-A is now checked in, so the single-file form starts with a check-out
            // question again.
            System.IO.File.WriteAllText(m_Store, store.ToString());
            shown = Ui.Run(() => new ItemMetadataForm(Context(), Paths(Contracts[0]), false).ShowDialog(),
                Ui.Click("Yes"),
                f =>
                {
                    // Edited while the form is still open, so the server now holds an empty
                    // required Title that the check-in below refuses.
                    JObject server = JObject.Parse(System.IO.File.ReadAllText(m_Store));
                    server.SelectToken("$..items[?(@.url == '/sites/team/Contracts/Contract-A.docx')].values")["Title"] = "";
                    System.IO.File.WriteAllText(m_Store, server.ToString());
                    Ui.Click("OK")(f);
                },
                Ui.Click("Yes"),
                f =>
                {
                    // The single-file check-in form lists versions by label; 1.2 is chosen and the
                    // check-out is kept.
                    Ui.All(f).OfType<RadioButton>().Single(r => r.Text == "Yes").Checked = true;
                    Ui.All(f).OfType<RadioButton>().Single(r => r.Text == "1.2").Checked = true;
                    Ui.Click("OK")(f);
                },
                Ui.Click("OK"));
            // The fifth window is the error raised by the refused check-in.
            Assert.StartsWith("Error\nUnable to check in Contract-A.docx", shown[4]);
            // The file is still checked out by the form's own check-out, with no second check-out
            // added.
            Assert.Equal(10, (int?)Stored(Contracts[0])["file"]["checkedOutById"]);
        }

        [Fact]
        public void CheckInWithoutMinorVersionsNeedsNoVersionPickedAndIsMajor()
        {
            // Both styles get the same arguments through ICheckInForm and must behave alike.
            foreach (ICheckInForm form in new ICheckInForm[] { new CheckInVersionForm(false, 1, 0, true, false), new CheckInVersionMetroForm(false, 1, 0, true, false) })
            {
                using (form)
                    Ui.Run(() => form.ShowDialog(), Ui.Click("OK"));
                // Read after the using block has disposed the form, so the property must still
                // answer once the form is disposed.
                Assert.True(form.PublishAsMajor);
            }
        }

        [Fact]
        public void MetroPropertiesFormSavesTheChangedField()
        {
            // The Metro form must write one edit to both files, just like the plain one.
            Ui.Run(() => new ItemMetadataMetroForm(Context(), Paths(Report, Design), false).ShowDialog(), f =>
            {
                Editor(f, "Title").Text = "Saved";
                Ui.Click("OK")(f);
            });

            Assert.Equal(new[] { "Saved", "Saved" }, new[] { Report, Design }.Select(p => (string)Stored(p)["values"]["Title"]));

            // Where the library forces check-out, both files are checked in on close and kept checked out.
            List<string> shown = Ui.Run(() => new ItemMetadataMetroForm(Context(), CheckedInContracts(), false).ShowDialog(),
                Ui.Click("Yes"),
                f =>
                {
                    Editor(f, "Title").Text = "Signed";
                    Ui.Click("OK")(f);
                },
                Ui.Click("Yes"), Ui.Click("Yes"), KeepCheckOut, Ui.Click("OK"), Ui.Click("OK"));
            // KeepCheckOut answers the same check-in form that the plain form shows, so the report
            // falls at the same position.
            Assert.Equal("Retain Check Out\n2 of 2 selected files have been checked out.", shown[6]);
            Assert.All(Contracts, p => Assert.Equal(10, (int?)Stored(p)["file"]["checkedOutById"]));
        }

        [Fact]
        public void PermissionsAreMadeUniqueChangedAndInheritedAgainOnEverySelectedFile()
        {
            Ui.Run(() => new ItemPermissionsForm(Context(), Paths(Report, Design), false).ShowDialog(), f =>
                {
                    // The single check box switches inheritance; raising OnClick runs the form's
                    // click handler as a real click would, which setting Checked would not.
                    Raise(Ui.All(f).OfType<CheckBox>().Single(), "OnClick");
                    // Each Add Permissions opens a picker; windows opened while this handler runs
                    // take the handlers after it in turn, including the two Grant calls.
                    Ui.Click("Add Permissions")(f);
                    Ui.Click("Add Permissions")(f);
                    ListView permissions = Ui.All(f).OfType<ListView>().Single();
                    permissions.Items.Cast<ListViewItem>().Single(i => i.Text == "Team Visitors").Selected = true;
                    Raise(permissions, "OnDoubleClick");
                    // A grant added, then removed before saving, is not made.
                    permissions.Items.Cast<ListViewItem>().Single(i => i.Text == "Carol Diaz").Selected = true;
                    Raise(permissions, "OnDoubleClick");
                    Ui.Click("OK")(f);
                },
                Ui.Click("OK"), f => Grant(f, "Dave Reed", "Read"), f => Grant(f, "Carol Diaz", "Read"), Ui.Click("OK"), Ui.Click("OK"));

            foreach (string p in new[] { Report, Design })
            {
                Assert.True((bool)Stored(p)["hasUniqueRoleAssignments"]);
                // Each assignment is written as principal id, a colon and its role ids; the grant
                // removed before saving must not be among them.
                Assert.Equal(new[] { "3:1073741829", "4:1073741827", "12:1073741826" }, Stored(p)["roleAssignments"].Select(a => $"{a["principalId"]}:{string.Join(",", a["roleIds"])}"));
            }

            Ui.Run(() => new ItemPermissionsForm(Context(), Paths(Report, Design), false).ShowDialog(), f =>
                {
                    // Clicking the check box again makes both files inherit once more.
                    Raise(Ui.All(f).OfType<CheckBox>().Single(), "OnClick");
                    Ui.Click("OK")(f);
                },
                Ui.Click("OK"));

            Assert.All(new[] { Report, Design }, p => Assert.False((bool)Stored(p)["hasUniqueRoleAssignments"]));
            // Inheriting removes the item's own assignments entirely, so the token is missing
            // rather than an empty array.
            Assert.All(new[] { Report, Design }, p => Assert.Null(Stored(p)["roleAssignments"]));

            // Where the library forces check-out, both files are checked in on close and kept checked out.
            List<string> shown = Ui.Run(() => new ItemPermissionsForm(Context(), CheckedInContracts(), false).ShowDialog(),
                Ui.Click("Yes"),
                f =>
                {
                    Raise(Ui.All(f).OfType<CheckBox>().Single(), "OnClick");
                    Ui.Click("OK")(f);
                },
                Ui.Click("OK"), Ui.Click("Yes"), Ui.Click("Yes"), KeepCheckOut, Ui.Click("OK"), Ui.Click("OK"));
            // Last is used because the report is the final window, whatever comes before it.
            Assert.Equal("Retain Check Out\n2 of 2 selected files have been checked out.", shown.Last());
            Assert.All(Contracts, p => Assert.Equal(10, (int?)Stored(p)["file"]["checkedOutById"]));
        }

        [Fact]
        public void AGrantNeedsAUserOrGroupAndARoleAndIsQueuedOnce()
        {
            List<string> shown = Ui.Run(() => new ItemPermissionsForm(Context(), Paths(@"Shared Documents\Budget.xlsx"), false).ShowDialog(), f =>
                {
                    Ui.Click("Add Permissions")(f);
                    Ui.Click("Add Permissions")(f);
                    // Clicking Add Permissions twice for the same grant leaves a single entry in
                    // the list.
                    Assert.Single(Ui.All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>(), i => i.Text == "Dave Reed");
                    Ui.Click("Cancel")(f);
                },
                f =>
                {
                    // The first two calls fail and bring up the two error windows answered by OK;
                    // the third succeeds because the user picked in the second call stays
                    // selected.
                    Grant(f, null, null);
                    Grant(f, "Dave Reed", null);
                    Grant(f, null, "Read");
                },
                Ui.Click("OK"), Ui.Click("OK"), f => Grant(f, "Dave Reed", "Read"));

            Assert.Equal("Error\nYou must select at least one user or group.", shown[2]);
            Assert.Equal("Error\nYou must select at least one permission level.", shown[3]);
        }

        [Fact]
        public void APathOutsideSharePointIsShownAsNotInSharePoint()
        {
            // The non-SharePoint path comes first; the assert only needs the notice in the second
            // window's text.
            List<string> shown = Ui.Run(() => new ItemPermissionsForm(Context(), new List<string> { "/tmp/notes.txt", Paths(Report)[0] }, false).ShowDialog(),
                Ui.Click("OK"), Ui.Click("Cancel"));

            Assert.Contains("This file does not appear to be stored in SharePoint.", shown[1]);
        }

        /// <summary>The contracts (a library that forces check-out), both checked in first; their paths.</summary>
        private List<string> CheckedInContracts()
        {
            // Only Contract-B's check-out is removed; the store file is rewritten in place, so
            // every later Stored read and every form sees the change.
            JObject store = JObject.Parse(System.IO.File.ReadAllText(m_Store));
            ((JObject)store.SelectToken("$..items[?(@.url == '/sites/team/Contracts/Contract-B.docx')].file")).Remove("checkedOutById");
            System.IO.File.WriteAllText(m_Store, store.ToString());
            return Paths(Contracts);
        }

        /// <summary>Answers the check-in form for several files: a minor version, check-out kept.</summary>
        private static void KeepCheckOut(Form form)
        {
            // Same choices as the inline check-in handler in the check-out test, without a
            // comment.
            Ui.All(form).OfType<RadioButton>().Single(r => r.Text == "Minor version (draft)").Checked = true;
            Ui.All(form).OfType<RadioButton>().Single(r => r.Text == "Yes").Checked = true;
            Ui.Click("OK")(form);
        }

        private static ClientContext Context()
        {
            return new ClientContext("http://sp.local/sites/team");
        }

        private static List<string> Paths(params string[] files)
        {
            // The WebDAV root prefix makes the forms treat each path as a file on the team site.
            return files.Select(f => @"\\sp.local\DavWWWRoot\sites\team\" + f).ToList();
        }

        /// <summary>The stored item of the library path (as in Paths).</summary>
        private JObject Stored(string path)
        {
            // Backslashes become slashes to match the item url; the file is read on every call, so
            // it sees what a form has just saved, and a path with no matching item gives null.
            return (JObject)JObject.Parse(System.IO.File.ReadAllText(m_Store)).SelectToken($"$..items[?(@.url == '/sites/team/{path.Replace('\\', '/')}')]");
        }

        private static Control Editor(Form form, string field)
        {
            // Field editors are found through IFieldControl and picked by a Name equal to the
            // field name.
            return Ui.All(form).OfType<IFieldControl>().Cast<Control>().Single(c => c.Name == field);
        }

        /// <summary>Picks the user or group and the role in AddPeopleForm, each when given, then clicks OK.</summary>
        private static void Grant(Form form, string principal, string role)
        {
            // The picker has only one list box; FindStringExact returns -1 for a name that is not
            // there, and SetSelected throws for -1, so a wrong name fails the test.
            ListBox principals = Ui.All(form).OfType<ListBox>().Single();
            if (principal != null)
                principals.SetSelected(principals.FindStringExact(principal), true);
            if (role != null)
                Ui.All(form).OfType<CheckBox>().Single(c => c.Text == role).Checked = true;
            // OK is clicked even when nothing was picked, which is how the error windows are
            // brought up.
            Ui.Click("OK")(form);
        }

        /// <summary>Raises a control's event as a user's click would (On... method).</summary>
        private static void Raise(Control control, string method)
        {
            // The On... methods are protected, so they are reached through reflection; each one
            // looked up takes a single EventArgs.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
