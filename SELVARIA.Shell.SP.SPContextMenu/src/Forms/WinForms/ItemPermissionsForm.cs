/*
 * Shows and edits the permissions of one or more local files that map to SharePoint list items,
 * and writes the changes back through the client object model. The constructor resolves each path
 * to a list item. Init then loads the principals and the first item's role assignments into the
 * list view, and when several files are selected it compares them with the other files. Edits are
 * not sent at once: Add, Delete and double-click fill an add queue and a remove queue, and the
 * inheritance checkbox sets a flag. Save applies all of these to each item in a background worker,
 * in the order inheritance, removals, additions. In libraries that force checkout, items may be
 * checked out along the way, and FormClosing then offers to check them back in or, after Cancel,
 * to discard the checkouts.
 */
using LanmeRix.Common;
using LanmeRix.Common.Controls.Forms;
using LanmeRix.Common.Forms;
using LanmeRix.Common.Helpers;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Extentions;
using LanmeRix.Common.SharePoint.Client.Helpers;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using File = Microsoft.SharePoint.Client.File;
using SELVARIA.Shell.SP.SPContextMenu.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    public partial class ItemPermissionsForm : BaseForm, SharedMethods
    {
        /// <summary>
        /// Set only by btnCancel_Click. FormClosing uses it to choose between offering check-in and
        /// offering to discard checkouts.
        /// </summary>
        private bool WasCancelClicked;
        /// <summary>
        /// Set when this form checks a file out, in LoadFirstItemInUI or UpdateFiles. While it is
        /// false, FormClosing does nothing.
        /// </summary>
        private bool WasCheckedOut;

        /// <summary>
        /// Maps each resolved SharePoint absolute URL back to the local path it came from, so
        /// UpdateFiles can name the local file in its checkout prompt. Dictionary.Add throws if two
        /// selected paths resolve to the same URL.
        /// </summary>
        private readonly Dictionary<string, string> urltofile = new Dictionary<string, string>();
        /// <summary>
        /// Counts selected paths, not resolved list items, so a path with no SharePoint URL still
        /// counts towards making this true.
        /// </summary>
        private bool m_IsMultiSelected => m_SelectedFiles.Count > 1;
        /// <summary>
        /// Fixed at construction and used as the progress total for the check-in, checkout and
        /// discard workers.
        /// </summary>
        private readonly int selectedCount;
        /// <summary>
        /// Principal and role pairs read from the first file. LoadMultipleFiles compares every
        /// other file against this list.
        /// </summary>
        private List<PermissionSet> sp_FirstSelectedItemPermissions = new List<PermissionSet>();
        /// <summary>
        /// Loaded fresh in LoadFirstItemInUI together with its role assignments. Its
        /// HasUniqueRoleAssignments drives the checkbox and the enabled state of the list and the
        /// Add button.
        /// </summary>
        private ListItem sp_FirstSelectedListItem;
        /// <summary>
        /// The items that edits, check-ins and discards work on. The constructor fills it in
        /// selection order and skips paths with no SharePoint URL; LoadMultipleFiles rebuilds it
        /// with the first item at the head.
        /// </summary>
        private readonly List<ListItem> sp_SelectedFilesListItems = new List<ListItem>();
        /// <summary>
        /// Parent list of the first item. Its ForceCheckout and EnableMinorVersions settings choose
        /// the checkout and check-in paths.
        /// </summary>
        private Microsoft.SharePoint.Client.List m_List;
        private readonly List<string> m_SelectedFiles;
        private readonly List<string> m_OtherSelectedFiles;
        private readonly ClientContext m_ctx;
        private readonly FileInfo m_FirstSelectedFileInfo;
        private readonly Uri m_FirstSelectedFileUri;
        /// <summary>
        /// Every principal returned by ClientContextUtils.GetAllPrincipals, reloaded by Init. Rows
        /// are matched to principals by Id, or by Title when a row is deleted.
        /// </summary>
        private IList<Microsoft.SharePoint.Client.Principal> m_PrincipalList;
        /// <summary>
        /// While true, cbInheritPerms_CheckedChanged ignores changes, so code that sets the
        /// checkbox from server state does not count as a user edit.
        /// </summary>
        private bool InheritanceChangeFrozen;
        /// <summary>
        /// Set by a user-driven checkbox change. Save writes anything only when this is set or one
        /// of the queues is non-empty.
        /// </summary>
        private bool InheritanceChange;
        private readonly bool m_IsOverSize;
        /// <summary>
        /// Grants queued by btnAdd_Click and written to every item by
        /// Single_HandleAddingPermissions. Cleared by Init and after an UpdateFiles run that
        /// handles every item.
        /// </summary>
        private readonly IList<PermissionSet> m_PermissionAddQueue = new List<PermissionSet>();
        /// <summary>
        /// Grants queued by MarkPrincipalforDeletion and taken off items by
        /// Single_HandleRemovePermssion. It has the same lifetime as the add queue.
        /// </summary>
        private readonly IList<PermissionSet> m_PermissionRemoveQueue = new List<PermissionSet>();

        /// <summary>
        /// Builds the form for the given paths. The first path is the one whose permissions are
        /// shown in full. At least one path must resolve to a SharePoint item, because m_List comes
        /// from the first resolved item and First throws on an empty list.
        /// </summary>
        public ItemPermissionsForm(ClientContext ctx, List<string> Selectedfilescollection, bool IsOverSize) : base()
        {
            // Must run first, because the following lines overwrite the designer's texts with
            // localized strings.
            InitializeComponent();
            this.Icon = O365Helper.IsSPorSPO();
            FormClosing += ItemPermissionsForm_FormClosing;
            m_ctx = ctx;
            m_SelectedFiles = Selectedfilescollection;
            m_IsOverSize = IsOverSize;
            btnAdd.Text = ResourceStrings.ADD_PERMISSION_TITLE;
            lDocLib.Text = ResourceStrings.DOC_LIB_LABELTEXT;
            lbUnqPerms.Text = ResourceStrings.UNQUIEPERM_LABELTEXT;
            lbPermissions.Columns[0].Text = ResourceStrings.LISTVIEWCOLUMN_USERNAME;
            lbPermissions.Columns[1].Text = ResourceStrings.LISTVIEWCOLUMN_PERMLEVEL;
            // Copy of the selection without the first path. List.Remove drops only the first
            // match, so a path selected twice stays here once.
            m_OtherSelectedFiles = m_SelectedFiles.ToList();
            m_OtherSelectedFiles.Remove(FirstfilePath);
            m_FirstSelectedFileInfo = new FileInfo(FirstfilePath);
            selectedCount = m_SelectedFiles.Count;
            // Each path that resolves is loaded with its role assignments, which costs server
            // round trips per file, before Init runs. Paths that do not resolve are passed over
            // without a message.
            foreach (string file in m_SelectedFiles)
            {
                if (OnedriveHelper.TryGetSharePointURL(file, out Uri url))
                {
                    ListItem li = GetListItemFromUrl(m_ctx, url.AbsoluteUri);
                    sp_SelectedFilesListItems.Add(li);
                    urltofile.Add(url.AbsoluteUri, file);
                }
            }
            // Resolved separately so that LoadFirstItemInUI can reload the first item by its URL.
            OnedriveHelper.TryGetSharePointURL(FirstfilePath, out m_FirstSelectedFileUri);
            // Parent list of the first resolved item. LoadFirstItemInUI later replaces it with the
            // first selected item's own parent list.
            m_List = sp_SelectedFilesListItems.First().ParentList;

            // Init loads principals, permissions and the library link, and it runs again after
            // each Apply.
            Init();
            SharpShellHelper.Debug("ItemPermissionsForm loaded");
        }

        /// <summary>
        /// Runs on every close. Nothing happens unless this form checked something out. Closing
        /// with OK or the title bar leaves WasCancelClicked false and leads to the check-in offer;
        /// Cancel leads to the offer to discard the checkouts.
        /// </summary>
        private void ItemPermissionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (WasCheckedOut)
            {
                if (!WasCancelClicked)
                {
                    // The first item stands for the whole selection in the prompt and supplies the
                    // version numbers to the check-in dialog.
                    ListItem li = sp_SelectedFilesListItems.First();

                    if (MessageBox.Show(m_IsMultiSelected ? $"The selected files were checked out. Do you wish to attempt to check them back in?" : $"{li.File.Name} was checked out. Do you wish to check it back in?",
                        ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        ICheckInForm cif = null;
                        // Lists with minor versions get the dialog that can choose major or minor.
                        // Otherwise a plain comment dialog is used and every check-in is major.
                        if (m_List.EnableMinorVersions == true)
                            cif = new CheckInVersionForm(m_List.EnableMinorVersions, li.File.MajorVersion, li.File.MinorVersion, m_IsMultiSelected, m_IsOverSize);
                        else
                            cif = new CheckInForm();
                        // The dialog is disposed only after all the work below, which reads its
                        // Comment, PublishAsMajor and KeepCheckout.
                        using (cif)
                        {
                            if (cif.ShowDialog() == DialogResult.OK)
                            {
                                // Only the minor-version branch uses cit. The branch without minor
                                // versions always checks in as major.
                                CheckinType cit = cif.PublishAsMajor ? CheckinType.MajorCheckIn : CheckinType.MinorCheckIn;
                                string majororminorstring = cif.PublishAsMajor ? "Major" : "Minor";
                                string msg = "";

                                if (m_List.EnableMinorVersions == true)
                                {
                                    if (m_IsMultiSelected)
                                    {
                                        int CheckInCount = 0;
                                        // The worker reloads each selected file from the server
                                        // instead of using the cached items, so a file checked in
                                        // elsewhere in the meantime is skipped. Only files checked
                                        // out by the current user are checked in. A file checked
                                        // out by someone else is announced in the progress text
                                        // but left alone.
                                        ProgressWithCancel pwc = new ProgressWithCancel("CheckIn", selectedCount, (sender1, e1) =>
                                        {
                                            var worker = sender1 as BackgroundWorker;
                                            bool skipAll = false;

                                            // Cancellation is checked before each file, so the
                                            // progress dialog stops between files, not in the
                                            // middle of one.
                                            foreach (var l_file in m_SelectedFiles)
                                            {
                                                if (worker != null && worker.CancellationPending)
                                                {
                                                    e1.Cancel = true;
                                                    break;
                                                }
                                                if (OnedriveHelper.TryGetSharePointURL(l_file, out Uri foundp))
                                                {
                                                    File f = ClientContextUtils.GetListItemFromUrl(m_ctx, foundp.AbsoluteUri).File;
                                                    if (f.IsCheckedOut())
                                                    {
                                                        worker?.ReportProgress(CheckInCount, $"Checking in {f.Name}");
                                                        if (f.IsCheckedOutbyMe())
                                                        {
                                                            f.CheckIn(cif.Comment, cit);
                                                            try
                                                            {
                                                                m_ctx.ExecuteQuery();
                                                                // The count goes up only after the server accepts
                                                                // the check-in, so it counts successes. For example,
                                                                // it ends at 3 when two of five files are refused.
                                                                worker?.ReportProgress(++CheckInCount, $"{f.Name} checked in.");
                                                            }
                                                            catch (ServerException se) when (se.Message == "You must fill out all required properties before checking in this document.")
                                                            {
                                                                // A check-in refused for missing required properties
                                                                // leaves the file checked out. The user picks Skip,
                                                                // Skip All or Cancel for that file.
                                                                using (FileCheckInOptionsForm fcio = new FileCheckInOptionsForm(l_file))
                                                                {
                                                                    var answer = CheckInOptions.Skip;
                                                                    // After Skip All, answer stays Skip and no more
                                                                    // dialogs appear for files refused later.
                                                                    if (!skipAll)
                                                                        answer = fcio.ShowDialog();
                                                                    if (answer == CheckInOptions.SkipAll)
                                                                        skipAll = true;
                                                                    // Cancel leaves the foreach, so the remaining files
                                                                    // are not tried.
                                                                    if (answer == CheckInOptions.Cancel)
                                                                        break;
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }, O365Helper.IsSPorSPO());
                                        // Shown when the worker ends, for example "2 of 3 selected
                                        // files have been checked in as Major versions."
                                        pwc.OnWorkCompleted += (a, b) =>
                                        {
                                            msg = string.Format("{0} of {1} selected " + "files" +
                                                " have been checked in as {2} versions.", CheckInCount, this.m_SelectedFiles.Count(), majororminorstring);

                                            MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        };
                                        pwc.ShowDialog();
                                    }
                                    else
                                    {
                                        // The check-in is only queued on the context and is sent
                                        // by the ExecuteQuery below, so msg is built before the
                                        // server answers.
                                        li.File.CheckIn(cif.Comment, cit);
                                        msg = $"{li.File.Name} is now checked in as a {majororminorstring} version.";
                                        try
                                        {
                                            m_ctx.ExecuteQuery();
                                            MessageBox.Show(msg, @"Check In", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                        catch (ServerException se) when (se.Message == "You must fill out all required properties before checking in this document.")
                                        {
                                            MessageBox.Show($"Unable to check in {li.File.Name} as You must fill out all required properties before checking in this file.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }

                                    }
                                }
                                else
                                {
                                    //NO minor versions
                                    if (m_IsMultiSelected)
                                    {
                                        int CheckInCount = 0;

                                        // Same flow as the minor-version worker, except that every
                                        // check-in is major.
                                        ProgressWithCancel pwc = new ProgressWithCancel("CheckIn", selectedCount, (sender1, e1) =>
                                        {
                                            var worker = sender1 as BackgroundWorker;
                                            bool skipAll = false;
                                            foreach (var l_file in m_SelectedFiles)
                                            {
                                                if (worker != null && worker.CancellationPending)
                                                {
                                                    e1.Cancel = true;
                                                    break;
                                                }

                                                if (OnedriveHelper.TryGetSharePointURL(l_file, out Uri foundp))
                                                {
                                                    File f = ClientContextUtils.GetListItemFromUrl(m_ctx, foundp.AbsoluteUri).File;
                                                    if (f.IsCheckedOut())
                                                    {
                                                        worker?.ReportProgress(CheckInCount, $"Checking in {f.Name}");
                                                        if (f.IsCheckedOutbyMe())
                                                        {
                                                            f.CheckIn(cif.Comment, CheckinType.MajorCheckIn);
                                                            try
                                                            {
                                                                m_ctx.ExecuteQuery();
                                                                worker?.ReportProgress(++CheckInCount, $"{f.Name} checked in.");
                                                            }
                                                            catch (ServerException se) when (se.Message == "You must fill out all required properties before checking in this document.")
                                                            {
                                                                using (FileCheckInOptionsForm fcio = new FileCheckInOptionsForm(l_file))
                                                                {
                                                                    var answer = CheckInOptions.Skip;
                                                                    if (!skipAll)
                                                                        answer = fcio.ShowDialog();
                                                                    if (answer == CheckInOptions.SkipAll)
                                                                        skipAll = true;
                                                                    if (answer == CheckInOptions.Cancel)
                                                                        break;
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }, O365Helper.IsSPorSPO());
                                        pwc.OnWorkCompleted += (a, b) =>
                                        {
                                            msg = $"{CheckInCount} of {m_SelectedFiles.Count()} selected files"
                                                                            + " have been" + " checked " + "in" + ".";
                                            MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            Win32Helper.RefreshExplorerWindow();
                                        };
                                        pwc.ShowDialog();
                                    }
                                    else
                                    {
                                        li.File.CheckIn(cif.Comment, CheckinType.MajorCheckIn);
                                        msg = $"{li.File.Name} is now checked in.";
                                        try
                                        {
                                            m_ctx.ExecuteQuery();
                                            MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                        catch (ServerException se) when (se.Message == "You must fill out all required properties before checking in this document.")
                                        {
                                            MessageBox.Show($"Unable to check in {li.File.Name} as You must fill"
                                                + $" out all required properties before checking in this file.",
                                                ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }

                                    }
                                }

                                // Keeping the checkout is done as a second pass: the files are
                                // checked in above and then checked out again, so the new version
                                // is saved and the user keeps the file checked out.
                                if (cif.KeepCheckout)
                                {
                                    if (m_IsMultiSelected)
                                    {
                                        int CheckOutCount = 0;
                                        // Only files that are now checked in are checked out again
                                        // and counted. A file whose check-in was refused is still
                                        // checked out and is skipped.
                                        ProgressWithCancel pwc = new ProgressWithCancel("Retaining Checkout", selectedCount, (sender1, e1) =>
                                        {
                                            var worker = sender1 as BackgroundWorker;

                                            foreach (var l_file in m_SelectedFiles)
                                            {
                                                if (worker != null && worker.CancellationPending)
                                                {
                                                    e1.Cancel = true;
                                                    break;
                                                }

                                                if (OnedriveHelper.TryGetSharePointURL(l_file, out Uri foundp))
                                                {
                                                    File f = ClientContextUtils.GetListItemFromUrl(m_ctx, foundp.AbsoluteUri).File;
                                                    if (f.IsCheckedIn())
                                                    {
                                                        worker?.ReportProgress(CheckOutCount, $"Checking out {f.Name}");
                                                        f.CheckOut();
                                                        m_ctx.ExecuteQuery();

                                                        worker?.ReportProgress(++CheckOutCount, $"{f.Name} checked out .");
                                                    }

                                                }
                                            }
                                        }, O365Helper.IsSPorSPO());
                                        pwc.OnWorkCompleted += (a, b) =>
                                        {
                                            msg = $"{CheckOutCount} of {m_SelectedFiles.Count()} selected files" +
                                                    " have been" + " checked out" + ".";
                                            MessageBox.Show(msg, @"Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            Win32Helper.RefreshExplorerWindow();
                                        };
                                        pwc.ShowDialog();
                                    }
                                    else if (li.File.IsCheckedIn())
                                    {
                                        // A refused check-in left the file checked out.
                                        li.File.CheckOut();
                                        msg = $"{li.File.Name} is now checked in, but retaining check out.";
                                        m_ctx.ExecuteQuery();
                                        MessageBox.Show(msg, @"Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }

                                    Win32Helper.RefreshExplorerWindow();
                                }
                                Win32Helper.RefreshExplorerWindow();
                            }
                        }
                    }
                }
                else if (WasCancelClicked && WasCheckedOut)
                {
                    // Reached only after Cancel, because the enclosing test already requires
                    // WasCheckedOut.
                    string msg;
                    if (MessageBox.Show("Do you wish to discard the checked out file(s)?", "Discard Checkout", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {

                        if (m_IsMultiSelected)
                        {
                            // The multi-file discard runs only when
                            // CheckandWarnLotsofFilesSelected returns true. Otherwise nothing is
                            // discarded.
                            if (SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
                            {
                                int DiscardCount = 0;
                                ProgressWithCancel pwc = new ProgressWithCancel("Discarding Checkout", selectedCount, (sender1, e1) =>
                                {
                                    var worker = sender1 as BackgroundWorker;
                                    foreach (var l_file in m_SelectedFiles)
                                    {
                                        if (worker != null && worker.CancellationPending)
                                        {
                                            e1.Cancel = true;
                                            break;
                                        }
                                        if (OnedriveHelper.TryGetSharePointURL(l_file, out Uri foundp))
                                        {
                                            // Each file is reloaded from the server. The test here
                                            // is for any checkout, not only one held by the
                                            // current user.
                                            File f = ClientContextUtils.GetListItemFromUrl(m_ctx, foundp.AbsoluteUri).File;
                                            if (f.IsCheckedOut())
                                            {
                                                worker?.ReportProgress(DiscardCount, $"Dicarding Checkout for {f.Name}");
                                                try
                                                {
                                                    f.UndoCheckOut();
                                                    m_ctx.ExecuteQuery();
                                                    worker?.ReportProgress(++DiscardCount, $"Checkout for {f.Name} has been discarded");
                                                }
                                                catch (ServerException se) when
                                                (se.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                                                {
                                                    // A file with no checked-in version cannot have its
                                                    // checkout discarded. The file is logged and
                                                    // reported, is not counted, and the loop moves on to
                                                    // the next file.
                                                    msg = $"You cannot discard the check out because there is no checked in version of {f.Name}. Please delete {f.Name} instead.";
                                                    SharpShellHelper.Log(msg);
                                                    worker?.ReportProgress(DiscardCount, $"Discarding checkout for {f.Name} has failed.");
                                                    MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }, O365Helper.IsSPorSPO());
                                pwc.OnWorkCompleted += (a, b) =>
                                {
                                    // For example "The check out for 4 of 5 selected files have
                                    // been discarded." The second number is the selection count,
                                    // which includes paths that did not resolve.
                                    msg = $"The check out for {DiscardCount} of {selectedCount} selected files" +
                                            " have been" + " discarded" + ".";
                                    MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    Win32Helper.RefreshExplorerWindow();
                                };
                                pwc.ShowDialog();
                            }
                        }
                        else
                        {
                            // With a single file, the discard runs directly on the first cached
                            // item, with no progress dialog.
                            File f = sp_SelectedFilesListItems.First().File;
                            try
                            {
                                f.UndoCheckOut();
                                m_ctx.ExecuteQuery();
                                msg = $"The check out for {f.Name} has been discarded.";
                                MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            catch (ServerException se) when (
                            se.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                            {
                                msg = $"You cannot discard the check out because there is no checked in version of {f.Name}. Please delete {f.Name} instead.";
                                SharpShellHelper.Log(msg);
                                MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        Win32Helper.RefreshExplorerWindow();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// The first path in selection order. The form uses this file as the reference for display
        /// and comparison.
        /// </summary>
        private string FirstfilePath => m_SelectedFiles.First();

        /// <summary>
        /// Resets all pending edits and reloads everything from the server, so after Apply the view
        /// shows the server's state. Any exception while loading puts the not-SharePoint label over
        /// the form, logs the error and shows the full exception text.
        /// </summary>
        private void Init()
        {
            // The queues and flags are cleared first, so a reload after Apply starts with nothing
            // pending.
            m_PermissionRemoveQueue.Clear();
            m_PermissionAddQueue.Clear();
            InheritanceChangeFrozen = false;
            InheritanceChange = false;

            lbPermissions.Items.Clear();
            btnApply.Enabled = false;
            try
            {
                // Principals must be loaded before LoadFirstItemInUI, which looks up each row's
                // principal in this list.
                m_PrincipalList = ClientContextUtils.GetAllPrincipals(m_ctx);
                LoadFirstItemInUI();
                // The list and the site URL are fetched in one round trip and then used for the
                // document library link label.
                m_ctx.Load(m_List);
                m_ctx.Load(m_ctx.Site, x => x.Url);
                m_ctx.ExecuteQuery();
                ListHelper.SetDocumentLibraryLinkLabel(lbDocLib, HostUtils.GetSPHost(new Uri(m_ctx.Site.Url)), m_List);
                if (m_IsMultiSelected)
                {
                    LoadMultipleFiles();
                }
                // Rows start sorted in descending order by the username column.
                SortListView(0);
            }
            catch (Exception ex)
            {
                HandleNotSharePoint();
                SharpShellHelper.Error("Error while loading file(s)", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only user-driven changes count; changes made while InheritanceChangeFrozen is set are
        /// ignored. A counted change sets InheritanceChange and enables Apply.
        /// </summary>
        private void cbInheritPerms_CheckedChanged(object sender, EventArgs e)
        {
            if (InheritanceChangeFrozen)
                return;

            InheritanceChange = true;
            EnableActionButtons();
        }

        /// <summary>
        /// AutoCheck is off on this checkbox, so a click does not toggle it. This handler sets
        /// Checked only after the user confirms. Checked means the item has its own unique
        /// permissions, matching HasUniqueRoleAssignments.
        /// </summary>
        private void cbInheritPerms_Click(object sender, EventArgs e)
        {
            CheckBox sndr = (CheckBox)sender;
            // Going from unchecked to checked means breaking inheritance. Confirming enables the
            // list and the Add button, so permissions can be edited before Save.
            if (sndr.Checked == false)
            {
                if (MessageBox.Show(ResourceStrings.ABOUTUNIQUEPERMS, ResourceStrings.MSGBOXHEADER,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    EnablePermissionControls(true);
                    sndr.Checked = true;
                }
                else
                {
                    // Assigning the value the box already has leaves Checked unchanged, so
                    // CheckedChanged does not fire.
                    sndr.Checked = false;
                }
            }
            else
            {
                // Confirming a return to inherited permissions disables the permission controls.
                // The queues are not cleared here, so edits already queued still go to Save.
                if (MessageBox.Show(ResourceStrings.ABOUTTOINHERITPERMS, ResourceStrings.MSGBOXHEADER,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    EnablePermissionControls(false);
                    sndr.Checked = false;
                }
                else
                {
                    sndr.Checked = true;
                }
            }
        }

        /// <summary>
        /// After one confirmation, removes every selected row, while the prompt names only the
        /// first selected row's principal. A row must be selected, since SelectedItems[0] is read
        /// before anything else.
        /// </summary>
        private void lbPermissions_DoubleClick(object sender, EventArgs e)
        {
            var perm2remove = lbPermissions.SelectedItems[0].Text;
            if (MessageBox.Show(m_IsMultiSelected ? ResourceStrings.MULTI__REMOVEALLPERMS.Fx(perm2remove, Environment.NewLine)
                    : ResourceStrings.SINGLE_REMOVEALLPERMS.Fx(m_FirstSelectedFileInfo.Name, perm2remove, Environment.NewLine),
                    ResourceStrings.MSGBOXHEADER, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                // Each row is queued for removal and taken off the view. Nothing reaches the
                // server until Save.
                foreach (ListViewItem perm in lbPermissions.SelectedItems)
                {
                    MarkPrincipalforDeletion(perm);
                }
                EnableActionButtons();
            }
        }

        /// <summary>
        /// Builds a new comparer for the clicked column. The order toggles when the comparer
        /// reports this column as the last one sorted; otherwise it is set to descending.
        /// </summary>
        private void lbPermissions_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            var sorter = new ListViewItemComparer(e.Column);
            lbPermissions.ListViewItemSorter = sorter;
            if (sorter.LastSortedColumn == e.Column)
            {
                lbPermissions.Sorting = lbPermissions.Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                lbPermissions.Sorting = SortOrder.Descending;
            }
            lbPermissions.Sort();
        }

        /// <summary>
        /// The Delete key queues all selected rows for removal, as double-click does, but with a
        /// Yes/No prompt.
        /// </summary>
        private void lbPermissions_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Fx formats only the single-file string. The multi-file string is shown as it
                // stands.
                if (MessageBox.Show(m_IsMultiSelected ? ResourceStrings.AREYOUSURE_DELETEUSERSALLFILES : ResourceStrings.AREYOUSURE_DELETEUSERFILE
                    .Fx(m_FirstSelectedFileInfo.Name), ResourceStrings.AREYOUSURE, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (ListViewItem p in lbPermissions.SelectedItems)
                    {
                        MarkPrincipalforDeletion(p);
                    }
                    EnableActionButtons();
                }
            }
        }

        /// <summary>
        /// As ItemMetadataForm.GetListItemFromUrl, and with the item's role assignments (members
        /// and role bindings), which the permission lists read.
        /// </summary>
        public ListItem GetListItemFromUrl(ClientContext cc, string AbsoluteUrl)
        {
            // Either the file or the folder is loaded, with its fields, depending on the item
            // type, so li.File is loaded only for files.
            ListItem li = ClientContextUtils.GetListItemFromUrl_old(cc, AbsoluteUrl);
            if (li.FileSystemObjectType == FileSystemObjectType.File)
            {
                cc.Load(li.File);
                cc.Load(li.File.ListItemAllFields);
            }
            else //Load as Folder
            {
                cc.Load(li.Folder);
                cc.Load(li.Folder.ListItemAllFields);
            }
            cc.Load(li.ParentList.Fields);
            cc.Load(li.ParentList, l => l.DefaultViewUrl);
            cc.Load(li, x => x.HasUniqueRoleAssignments);
            cc.Load(li.RoleAssignments);
            cc.ExecuteQuery();
            // The first ExecuteQuery fills RoleAssignments. Each assignment's Member and bindings
            // can be requested only once the collection holds its entries, which is why a second
            // round trip follows.
            foreach (RoleAssignment ra in li.RoleAssignments)
            {
                cc.Load(ra.Member);
                cc.Load(ra.RoleDefinitionBindings);
            }
            cc.ExecuteQuery();
            return li;
        }

        /// <summary>
        /// Loads the first selected item into the view. In libraries that force checkout, a user
        /// with edit rights is offered a checkout; declining disables the inheritance checkbox and
        /// OK. Editing stays enabled only when the item has unique permissions and, under forced
        /// checkout, is checked out by the current user.
        /// </summary>
        public void LoadFirstItemInUI()
        {
            // Stays true unless forced checkout applies, so libraries without forced checkout
            // never block editing here.
            bool isCheckedOutbyMe = true;
            ListItem li = sp_SelectedFilesListItems.First();
            bool permissions = li.DoesUserHavePermissions(PermissionKind.EditListItems);


            // ForceCheckout, CheckOutType and the item fields needed by the checkout tests below
            // are fetched in one round trip.
            m_ctx.Load(li.Folder);
            m_ctx.Load(m_List, x => x.ForceCheckout);
            m_ctx.Load(li.File, x => x.CheckOutType);
            m_ctx.Load(li.FileSystemObjectType == FileSystemObjectType.File ? li.File.ListItemAllFields :
                li.Folder.ListItemAllFields);
            m_ctx.ExecuteQuery();

            // Both conditions are needed. A user without edit rights is never prompted and keeps
            // isCheckedOutbyMe true.
            if (permissions && m_List.ForceCheckout)
            {
                // Only informs the user. The code carries on, and isCheckedOutbyMe below turns
                // false, which disables editing.
                if (li.File.IsCheckedOutButNotByMe())
                {
                    MessageBox.Show($"{li.File.Name} cannot be checked out as it is currently checked out by {li.File.CheckedOutByUser.Title}."
                        , "Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                if (li.File.IsCheckedIn())
                {
                    if (DialogResult.Yes == MessageBox.Show("This list requires items to be checked out in order to be edited. Do you wish to check this file out?",
                        "Check Out Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        // WasCheckedOut makes FormClosing later offer to check the file back in or
                        // to discard the checkout.
                        li.File.CheckOut();
                        m_ctx.ExecuteQuery();
                        WasCheckedOut = true;
                    }
                    else
                    {
                        // Declining keeps the item read-only in this form. The list and Add button
                        // are disabled further down, because the file is not checked out by the
                        // current user.
                        cbInheritPerms.Enabled = false;
                        btnOK.Enabled = false;
                    }
                }

                // The fields are reloaded after a possible checkout, so the checkout state read
                // next is current.
                li.File.ListItemAllFields.RefreshLoad();
                m_ctx.ExecuteQuery();
                isCheckedOutbyMe = li.File.IsCheckedOutbyMe();
            }

            try
            {

                // The first item is loaded again by its own URL with its role assignments,
                // separately from the cached item used above.
                sp_FirstSelectedListItem = GetListItemFromUrl(m_ctx, m_FirstSelectedFileUri.AbsoluteUri);
                m_List = sp_FirstSelectedListItem.ParentList;
                sp_FirstSelectedItemPermissions = GetPermissionsFor(sp_FirstSelectedListItem);
                foreach (var ps in sp_FirstSelectedItemPermissions)
                {
                    // Each pair must have a matching principal in m_PrincipalList. First throws
                    // when none matches, and the catch below handles it.
                    Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(pi => pi.Id == ps.PrincipalID);
                    int index = GetImageIndex(p);

                    string PrincipalName = ps.PrincipalName;
                    string RoleName = ps.RoleName;

                    // Blank names and roles are shown with placeholder texts.
                    if (string.IsNullOrEmpty(PrincipalName))
                        PrincipalName = ResourceStrings.UNKNOWN_MEMBER;

                    if (string.IsNullOrEmpty(RoleName))
                        RoleName = ResourceStrings.UNKNOWN_ROLE;

                    AddListItem(PrincipalName, RoleName, index, Color.Black);
                }
                // The freeze keeps this server-driven assignment from counting as a user change of
                // inheritance.
                InheritanceChangeFrozen = true;
                cbInheritPerms.Checked = sp_FirstSelectedListItem.HasUniqueRoleAssignments;
                InheritanceChangeFrozen = false;
                // Both must hold. For example, an item with unique permissions that another user
                // has checked out under forced checkout leaves Add and the list disabled.
                btnAdd.Enabled = sp_FirstSelectedListItem.HasUniqueRoleAssignments & isCheckedOutbyMe;
                lbPermissions.Enabled = sp_FirstSelectedListItem.HasUniqueRoleAssignments & isCheckedOutbyMe;
            }

            catch (Exception ex)
            {
                SharpShellHelper.Error("Error while populating the sheet control", ex);
                HandleNotSharePoint();
                // Rethrown so that Init's own handler reports the error as well.
                throw;
            }
        }

        /// <summary>
        /// Merges the other files' permissions with the first file's into three groups, shown by
        /// colour. Black rows are on the first file and on every other file with unique
        /// permissions. Red rows are on the first file but missing from at least one of the others.
        /// Blue rows are on some other file but not on the first. For example, first {A:Read,
        /// B:Edit} and second {A:Read, C:Read} give A:Read black, B:Edit red and C:Read blue.
        /// </summary>
        private void LoadMultipleFiles()
        {
            List<PermissionSet> FoundOnFirst = sp_FirstSelectedItemPermissions.ToList();
            List<PermissionSet> FoundOnOtherFiles = new List<PermissionSet>();
            List<PermissionSet> FoundDistinctTolOtherFiles = new List<PermissionSet>();
            // The item list is rebuilt from freshly loaded items, with the first item first, so
            // later saves and check-ins use these objects.
            sp_SelectedFilesListItems.Clear();
            sp_SelectedFilesListItems.Add(sp_FirstSelectedListItem);
            foreach (var file in m_OtherSelectedFiles)
            {
                if (OnedriveHelper.TryGetSharePointURL(file, out Uri foundp))
                {
                    // Each other file is loaded again with its role assignments. Files that
                    // inherit are kept in the item list but are not compared.
                    ListItem CurrentItemToBeChecked = GetListItemFromUrl(m_ctx, foundp.AbsoluteUri);
                    sp_SelectedFilesListItems.Add(CurrentItemToBeChecked);
                    if (CurrentItemToBeChecked.HasUniqueRoleAssignments)
                    {
                        List<PermissionSet> ci_psl = GetPermissionsFor(CurrentItemToBeChecked);
                        // Pairs are matched on principal Id and role Id, not on names.
                        var NotFoundOnFirst = ci_psl.Where(lst1 => !FoundOnFirst.Any(x => x.PrincipalID == lst1.PrincipalID && x.RoleID == lst1.RoleID)).ToList();
                        foreach (var item in NotFoundOnFirst)
                        {
                            // Deduplicated across files, so a pair found on several other files is
                            // listed once in blue.
                            if (!FoundDistinctTolOtherFiles.Any(ps => ps.PrincipalID == item.PrincipalID && ps.RoleID == item.RoleID))
                            {
                                FoundDistinctTolOtherFiles.Add(item);
                            }
                        }

                        var DistinctOtherPermissions = FoundOnFirst.Where(p => !ci_psl.Any(p2 => p2.PrincipalID == p.PrincipalID && p2.RoleID == p.RoleID)).ToList();
                        // Except drops pairs already collected, so a first-file pair missing from
                        // several files is shown once in red.
                        FoundOnOtherFiles.AddRange(DistinctOtherPermissions.Except(FoundOnOtherFiles).ToList());
                    }
                }
            }
            // Moving the red pairs out of FoundOnFirst leaves it holding only the pairs that every
            // compared file shares.
            foreach (var ps2remove in FoundOnOtherFiles)
            {
                if (FoundOnFirst.Contains(ps2remove))
                    FoundOnFirst.Remove(ps2remove);
            }//Remove them so that our loop below works

            // True when any item's HasUniqueRoleAssignments differs from the first item's. The
            // checkbox then shows the mixed state, and Single_HandleFileInheritance leaves
            // inheritance untouched while the box stays indeterminate.
            bool diff = sp_SelectedFilesListItems.Any(x => !x.HasUniqueRoleAssignments == sp_FirstSelectedListItem.HasUniqueRoleAssignments);
            lbPermissions.Items.Clear();
            // These assignments run while InheritanceChangeFrozen is false, so a change of Checked
            // here goes through cbInheritPerms_CheckedChanged.
            if (diff)
            {
                cbInheritPerms.CheckState = CheckState.Indeterminate;
                cbInheritPerms.Checked = true;
            }
            else
            {
                cbInheritPerms.Checked = sp_FirstSelectedListItem.HasUniqueRoleAssignments;
            }
            // Unlike LoadFirstItemInUI, this code does not replace blank names and roles with
            // placeholders.
            foreach (var ps in FoundOnFirst)
            {
                Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(x => x.Id == ps.PrincipalID);
                int index = GetImageIndex(p);
                AddListItem(ps.PrincipalName, ps.RoleName, index, Color.Black);
            }

            foreach (var ps in FoundOnOtherFiles)
            {
                Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(x => x.Id == ps.PrincipalID);
                int index = GetImageIndex(p);
                AddListItem(ps.PrincipalName, ps.RoleName, index, Color.Red);
            }

            foreach (var ps in FoundDistinctTolOtherFiles)
            {
                Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(x => x.Id == ps.PrincipalID);
                int index = GetImageIndex(p);
                AddListItem(ps.PrincipalName, ps.RoleName, index, Color.Blue);
            }
        }

        /// <summary>
        /// Writes only when there is a pending change and CheckandWarnLotsofFilesSelected agrees.
        /// It returns true in every case, so callers carry on even when nothing was written.
        /// </summary>
        public Boolean Save()
        {
            if ((InheritanceChange == true || m_PermissionAddQueue.Count > 0 || m_PermissionRemoveQueue.Count > 0) && SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
            {
                UpdateFiles();
            }
            return true;
        }

        public void UpdateFiles()
        {
            // Working copy of the items. What is left in it when the worker ends tells the
            // completion handler whether every item was handled.
            List<ListItem> ProcessQueue = new List<ListItem>(sp_SelectedFilesListItems);
            // These flags span the whole run, so one "to all" answer covers every remaining item.
            bool YesToAll = false;
            bool NoToAll = false;

            ProgressWithCancel pwc = new ProgressWithCancel("Permissions", m_SelectedFiles.Count, (sender1, e1) =>
            {
                var worker = sender1 as BackgroundWorker;

                // The increment step decrements and then increments, so i stays 0. Each pass takes
                // the head item, and RemoveAt(0) at the end drops it, until the queue is empty;
                // progress reports therefore always pass 0 as the index.
                for (int i = 0; i < ProcessQueue.Count; i--, i++)
                {
                    ListItem itemtobeprocessed = ProcessQueue[i];
                    bool permissions = true;

                    // Checkout is handled only under forced checkout. Otherwise every item goes
                    // straight to the edits.
                    if (m_List.ForceCheckout)
                    {
                        if (itemtobeprocessed.File.CheckOutType == CheckOutType.None && !itemtobeprocessed.File.IsCheckedOutButNotByMe())
                        {
                            // Finds the local path for the prompt by comparing each stored URL's
                            // unescaped path with the file's server-relative URL, ignoring case.
                            // If nothing matches, the server-relative URL is shown.
                            string localFile = urltofile.FirstOrDefault(kv => string.Equals(Uri.UnescapeDataString(new Uri(kv.Key).AbsolutePath), itemtobeprocessed.File.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)).Value
                                ?? itemtobeprocessed.File.ServerRelativeUrl;
                            using (FileCheckOutOptionsForm fco = new FileCheckOutOptionsForm(localFile))
                            {
                                var button = ButtonOptions.No;
                                // Once the user picks Yes to All or No to All, no more prompts
                                // appear and that answer holds for the rest of the items.
                                if (!(YesToAll | NoToAll))
                                {
                                    button = fco.ShowDialog();
                                    YesToAll = button == ButtonOptions.YesAll;
                                    NoToAll = button == ButtonOptions.NOAll;
                                }
                                if ((button == ButtonOptions.Yes | YesToAll) && !NoToAll)
                                {
                                    // WasCheckedOut is set so that FormClosing offers to check
                                    // these files back in or discard them.
                                    itemtobeprocessed.File.CheckOut();
                                    m_ctx.ExecuteQuery();
                                    WasCheckedOut = true;
                                }
                            }
                        }
                        // CheckOutType and the fields are reloaded so the test below sees a
                        // checkout just made or declined. An item not checked out by the current
                        // user is skipped but still leaves the queue.
                        itemtobeprocessed.File.Context.Load(itemtobeprocessed.File, f => f.CheckOutType);
                        itemtobeprocessed.File.ListItemAllFields.RefreshLoad();
                        m_ctx.ExecuteQuery();
                        permissions = itemtobeprocessed.File.IsCheckedOutbyMe();
                    }
                    if (permissions)
                    {
                        // Each item gets inheritance first, then removals, then additions, and
                        // each step sends its own ExecuteQuery.
                        worker?.ReportProgress(i, @"Processing File Inheritance");
                        Single_HandleFileInheritance(itemtobeprocessed);
                        worker?.ReportProgress(i, @"Processing Removing Permissions");
                        Single_HandleRemovePermssion(itemtobeprocessed);
                        worker?.ReportProgress(i, @"Processing Adding Permissions");
                        Single_HandleAddingPermissions(itemtobeprocessed);
                    }
                    ProcessQueue.RemoveAt(i);
                }
            }, O365Helper.IsSPorSPO());
            // The queues are cleared only when every item has left the queue. If an exception
            // stopped the worker early, the pending edits stay queued for another try.
            pwc.OnWorkCompleted += (a, b) =>
            {
                if (ProcessQueue.Count == 0)
                {
                    //Ok all files have been processed clear the queues
                    m_PermissionAddQueue.Clear();
                    m_PermissionRemoveQueue.Clear();
                }
            };
            pwc.ShowDialog();
        }

        /// <summary>
        /// Applies the checkbox to one item. Checked breaks inheritance and copies the current role
        /// assignments (clearSubscopes is false); unchecked restores inheritance; indeterminate
        /// leaves the item as it is.
        /// </summary>
        private void Single_HandleFileInheritance(ListItem li)
        {
            try
            {
                if (cbInheritPerms.CheckState != CheckState.Indeterminate)
                {
                    if (cbInheritPerms.Checked)
                    {
                        if (!li.HasUniqueRoleAssignments)
                        {
                            li.BreakRoleInheritance(true, false);
                        }
                    }
                    else
                    {
                        if (li.HasUniqueRoleAssignments)
                        {
                            li.ResetRoleInheritance();
                        }
                    }
                    // Update and ExecuteQuery run even when no change was needed, which costs one
                    // round trip per item.
                    li.Update();
                    m_ctx.ExecuteQuery();
                }
            }
            catch (Exception E)
            {
                // Failures are logged with the checkbox state and the item's state, then rethrown
                // to the UpdateFiles worker.
                SharpShellHelper.Error("Error while handing FIle inhertiance", E);
                SharpShellHelper.Error($"this.cbInheritPerms.Checked={this.cbInheritPerms.Checked}, li.HasUniqueRoleAssignments={li.HasUniqueRoleAssignments}");
                throw;
            }
        }

        /// <summary>
        /// Adds each queued grant to an item with unique permissions as a role assignment binding.
        /// Items that inherit are skipped. HasUniqueRoleAssignments is the value loaded with the
        /// item, and nothing here reloads it.
        /// </summary>
        private void Single_HandleAddingPermissions(ListItem li)
        {
            int PID = 0;
            int RID = 0;

            if (m_PermissionAddQueue.Count > 0)
            {
                // A copy for each item, so the shared queue stays whole for the next item.
                List<PermissionSet> l_PermissionAddQueue = m_PermissionAddQueue.ToList();
                //Handling ADD in a current li
                if (li.HasUniqueRoleAssignments)
                {
                    try
                    {
                        for (int index = 0; index < l_PermissionAddQueue.Count; index++)
                        {
                            PermissionSet ps = l_PermissionAddQueue[index];

                            if (ps != null)
                            {
                                PID = ps.PrincipalID;
                                RID = ps.RoleID;
                                RoleDefinition rd = m_ctx.Web.RoleDefinitions.GetById(RID);

                                if (rd != null)
                                {
                                    Microsoft.SharePoint.Client.Principal em = m_PrincipalList.First(pi => pi.Id == PID);
                                    if (em != null)
                                    {
                                        // Each grant gets its own binding collection holding one
                                        // role. All additions for the item are sent together by
                                        // the ExecuteQuery after the loop.
                                        RoleDefinitionBindingCollection collRDB = new RoleDefinitionBindingCollection(m_ctx);
                                        collRDB.Add(rd);
                                        li.RoleAssignments.Add(em, collRDB);
                                        li.Update();
                                        // Removing the handled entry and stepping index back keeps
                                        // the loop on the entry that moved into this slot. For
                                        // example, with three entries that are all handled, index
                                        // stays 0 and the list ends empty.
                                        l_PermissionAddQueue.RemoveAt(index);
                                        index--;
                                    }
                                }
                            }
                        }

                        // Entries left over are those whose role or principal checks did not pass.
                        // They are only logged.
                        if (l_PermissionAddQueue.Count() != 0)
                            SharpShellHelper.Log("l_PermissionAddQueue was not 0");
                        m_ctx.ExecuteQuery();
                    }
                    catch (Exception E)
                    {
                        // PID and RID hold the last grant reached when the error was raised.
                        SharpShellHelper.Error($"Error while adding perrmision to item," +
                            $" PID={PID}, RoleID={RID}", E);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the queued grants off an item with its own role assignments: the role is unbound
        /// from the principal, whose assignment is deleted when that was its last role. Grants the
        /// item does not hold are passed over. UpdateFiles clears the queue once all items are done.
        /// </summary>
        private void Single_HandleRemovePermssion(ListItem li)
        {
            int PID = 0;
            int RID = 0;

            if (m_PermissionRemoveQueue.Count > 0 && li.HasUniqueRoleAssignments)
            {
                try
                {
                    foreach (PermissionSet ps in m_PermissionRemoveQueue)
                    {
                        PID = ps.PrincipalID;
                        RID = ps.RoleID;
                        // The lookup uses the assignments loaded with the item. A principal with
                        // no assignment gives null, and the grant is passed over.
                        RoleAssignment ra = li.RoleAssignments.FirstOrDefault(a => a.PrincipalId == PID);
                        RoleDefinition rd = ra?.RoleDefinitionBindings.FirstOrDefault(d => d.Id == RID);
                        if (rd == null)
                            continue;
                        if (ra.RoleDefinitionBindings.Count() == 1)
                        {
                            ra.DeleteObject();
                        }
                        else
                        {
                            ra.RoleDefinitionBindings.Remove(rd);
                            ra.Update();
                        }
                    }
                    // All deletions and unbindings for the item are sent in this one round trip.
                    m_ctx.ExecuteQuery();
                }
                catch (Exception E)
                {
                    SharpShellHelper.Error($"Error while removing permission from item," +
                        $" PID={PID}, RoleID={RID}", E);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds one row with name and permission-level columns, the icon index and a text colour.
        /// LoadMultipleFiles uses the colour to show how widely a grant is shared.
        /// </summary>
        private void AddListItem(string Username, string PermissionLevel, int ImageIndex,
            Color fc)
        {
            ListViewItem lvi = new ListViewItem(new String[] { Username, PermissionLevel }, ImageIndex)
            {
                ForeColor = fc
            };
            try
            {
                lbPermissions.Items.Add(lvi);
            }
            catch (NullReferenceException)
            {
                SharpShellHelper.Log("Adding to ListView something null?");
                throw;
            }
        }

        /// <summary>
        /// Only Apply is switched here. OK stays usable unless LoadFirstItemInUI disabled it.
        /// </summary>
        private void EnableActionButtons()
        {
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Rebuilds a PermissionSet from a row. The principal is found by its title in the first
        /// column and the role by its name in the second column.
        /// </summary>
        private void MarkPrincipalforDeletion(ListViewItem lvi)
        {
            if (lvi != null)
            {
                Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(a => a.Title == lvi.Text);
                if (p != null)
                {
                    // The Load and ExecuteQuery cost one round trip and fetch the role's Id and
                    // Name for the queued pair.
                    RoleDefinition rd = m_ctx.Web.RoleDefinitions.GetByName(lvi.SubItems[1].Text);
                    m_ctx.Load(rd);
                    m_ctx.ExecuteQuery();
                    if (rd != null)
                    {
                        PermissionSet ps2remove = new PermissionSet(p.Id, p.Title, rd.Id, rd.Name);
                        // Removal is only queued here and the row is hidden. The server is changed
                        // when Save runs. A grant still waiting to be added is just taken off that
                        // queue.
                        if (!m_PermissionAddQueue.Remove(ps2remove))
                            m_PermissionRemoveQueue.Add(ps2remove);
                        lbPermissions.Items.Remove(lvi);
                    }
                }
            }
        }

        /// <summary>
        /// Called once per Init to apply the starting descending order on the given column.
        /// </summary>
        private void SortListView(int col)
        {
            lbPermissions.ListViewItemSorter = new ListViewItemComparer(col);
            lbPermissions.Sorting = SortOrder.Descending;
            lbPermissions.Sort();
        }

        /// <summary>
        /// Flattens role assignments into one pair per principal and bound role; for example, a
        /// member with Read and Edit gives two pairs. Hidden roles and assignments with no member
        /// are skipped. It needs the members and bindings that GetListItemFromUrl loads.
        /// </summary>
        private List<PermissionSet> GetPermissionsFor(ListItem li)
        {
            if (li == null)
                throw new ArgumentNullException(nameof(li));

            List<PermissionSet> psl = new List<PermissionSet>();
            foreach (RoleAssignment ra in li.RoleAssignments)
            {
                foreach (RoleDefinition rd in ra.RoleDefinitionBindings)
                {
                    if (rd.Hidden == false && ra.Member != null)
                    {
                        psl.Add(new PermissionSet(ra.Member.Id, ra.Member.Title,
                            rd.Id, rd.Name));
                    }
                }
            }
            return psl;
        }

        /// <summary>
        /// Covers the form with a label that fills its client area, and logs that the first path
        /// was not recognised as a SharePoint file. Both load error handlers call it.
        /// </summary>
        private void HandleNotSharePoint()
        {
            //UI should only support value if this is a SharePoint file
            Label l = new Label
            {
                Text = ResourceStrings.NOTSPFILE,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(l);
            SharpShellHelper.Error($"{FirstfilePath} does not appear" +
                $" to be in SharePoint as far as we can detect!");
        }

        /// <summary>
        /// Turns editing of the permission list and the Add button on or off together.
        /// </summary>
        private void EnablePermissionControls(bool value)
        {
            lbPermissions.Enabled = value;
            btnAdd.Enabled = value;
        }

        /// <summary>
        /// Picks the small icon: 1 (User.bmp) for users and for a null principal, and 0 (Users.bmp)
        /// for SharePoint groups, security groups and every other principal type.
        /// </summary>
        private int GetImageIndex(Microsoft.SharePoint.Client.Principal p)
        {
            int index = 0;
            if (p == null || p.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
            {
                index = 1;
            }
            else if (p.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup || p.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup)
            {
                index = 0;
            }
            return index;
        }

        /// <summary>
        /// Opens AddPeopleForm and queues each returned grant that is not already queued, showing
        /// it as a black row at once. The server is changed only by Save.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                using (AddPeopleForm ap = new AddPeopleForm(m_ctx))
                {
                    if (ap.ShowDialog() == DialogResult.OK)
                    {
                        foreach (PermissionSet ps in ap.PermissionsToAdd)
                        {
                            // First throws if the chosen principal is missing from
                            // m_PrincipalList, which Init loaded. The exception goes to
                            // ExceptionHelper below.
                            Microsoft.SharePoint.Client.Principal p = m_PrincipalList.First(pi => pi.Id == ps.PrincipalID);
                            if (p != null)
                            {
                                // The duplicate test relies on PermissionSet's own equality.
                                if (!m_PermissionAddQueue.Contains(ps))
                                {
                                    m_PermissionAddQueue.Add(ps);
                                    int index = GetImageIndex(p);
                                    AddListItem(p.Title, ps.RoleName, index, Color.Black);
                                }
                            }
                        }

                        // Apply is enabled when anything is queued, including grants left over
                        // from an earlier add.
                        if (m_PermissionAddQueue.Count > 0)
                        {
                            EnableActionButtons();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Saves and then closes. Closing runs FormClosing, which may offer to check files back in.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (Save())
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    MessageBox.Show(ResourceStrings.ERROR_SAVE, ResourceStrings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Saves, then Init reloads from the server and clears the queues and flags, so the view
        /// matches what was written.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                if (Save())
                {
                    Init();
                    btnApply.Enabled = false;
                }
                else
                {
                    MessageBox.Show(ResourceStrings.PROBLEM_PERSISTS, ResourceStrings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // DialogResult is set to None so the modal form stays open after Apply.
                DialogResult = DialogResult.None;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The flag is set before the form closes, so FormClosing takes the discard path.
            WasCancelClicked = true;
            // Setting the form's DialogResult closes a modal dialog. The Cancel button has
            // CausesValidation turned off, so validation does not block it.
            DialogResult = DialogResult.Cancel;
        }
    }
}
