/*
 * Edits SharePoint metadata for one or more local files and writes each edit back to every
 * selected item. The constructor maps each local path to a SharePoint URL, loads the matching list
 * items, and shows an editor built from the first item. Field edits collect in a shared dictionary
 * until OK or Apply calls Save, which passes them to UpdateFiles and then, item by item, to
 * UpdateSingleItem. On lists that force check-out, the form may check files out while loading or
 * saving and records this in WasCheckedOut. When the form closes, that flag and WasCancelClicked
 * decide whether to offer a check-in, with an optional retained check-out, or to discard the
 * check-out.
 */
using LanmeRix.Common.Controls.Forms;
using LanmeRix.Common.Helpers;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Extentions;
using LanmeRix.Common.SharePoint.Client.Helpers;
using LanmeRix.SharePoint.Client.Controls;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpShellHelper = SELVARIA.Shell.SP.SPContextMenu.Helpers.SharpShellHelper;
using ExceptionHelper = SELVARIA.Shell.SP.SPContextMenu.Helpers.ExceptionHelper;
using O365Helper = SELVARIA.Shell.SP.SPContextMenu.Helpers.O365Helper;
namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    /// <summary>
    /// A form to edit the metadata of the selected files.
    /// </summary>
    public partial class ItemMetadataForm : BaseForm, SharedMethods
    {
        /// <summary>
        /// Set only by the Cancel button. FormClosing reads it with WasCheckedOut to choose between
        /// the check-in prompt and the discard prompt.
        /// </summary>
        bool WasCancelClicked = false;
        /// <summary>
        /// Holds the local paths as given. The check-in, retain and discard loops map these paths
        /// to URLs again instead of reusing the loaded items, so they see the current server state.
        /// </summary>
        private readonly IList<string> m_SelectedFiles;
        /// <summary>
        /// Passed on to CheckandWarnLotsofFilesSelected and to the check-in version dialog.
        /// </summary>
        private readonly bool m_IsOverSize;
        /// <summary>
        /// Raised by every field change and lowered only after UpdateFiles returns. While it is
        /// false, Save writes nothing and reports success.
        /// </summary>
        bool HasChanged = false;
        /// <summary>
        /// Has one entry per selected path that maps to a SharePoint URL, in selection order. Paths
        /// that don't map are left out, so it can be shorter than m_SelectedFiles. The first entry
        /// drives the editor and the single-file check-in and discard.
        /// </summary>
        List<ListItem> sp_SelectedFilesListItems = new List<ListItem>();
        /// <summary>
        /// Built from the first item only. Its OnFieldChanged events feed m_fieldstoupdate.
        /// </summary>
        SPListItemControl m_SPListItemControl;
        /// <summary>
        /// Maps a field internal name to its new value. A later edit of the same field replaces the
        /// earlier value, and the same values are written to every selected item.
        /// </summary>
        private readonly Dictionary<string, object> m_fieldstoupdate = new Dictionary<string, object>();
        /// <summary>
        /// The key is a SharePoint absolute URL and the value is the local path it came from.
        /// UpdateFiles reads it only to name a file in the check-out dialog.
        /// </summary>
        Dictionary<string, string> urltofile = new Dictionary<string, string>();
        /// <summary>
        /// Shared by every load, update, check-in and check-out. Requests are queued on it and only
        /// reach the server when ExecuteQuery runs.
        /// </summary>
        private readonly ClientContext m_ctx;
        /// <summary>
        /// The parent list of the first loaded item. Its ForceCheckout, EnableMinorVersions and
        /// Fields settings are applied to all selected items.
        /// </summary>
        private readonly List m_List;
        private readonly bool m_IsMultiSelected;
        /// <summary>
        /// Becomes true once this form has checked out a file, either in LoadFirstItemInUI or in
        /// UpdateFiles. It is never reset, so one check-out is enough to trigger the closing
        /// prompts.
        /// </summary>
        bool WasCheckedOut = false;
        /// <summary>
        /// Counts m_SelectedFiles, including paths with no SharePoint URL. The progress dialogs and
        /// the discard summary use it as their total.
        /// </summary>
        readonly int selectedCount = 0;
        /// <summary>
        /// Example: with three paths of which two map to SharePoint URLs, two list items load,
        /// m_IsMultiSelected is true, and the editor shows the first of the two.
        /// </summary>
        public ItemMetadataForm(ClientContext ctx, List<string> SelectedFiles, bool IsOverSize)
        {
            if (ctx is null)
                throw new ArgumentNullException(nameof(ctx));



            if (SelectedFiles is null)
                throw new ArgumentNullException(nameof(SelectedFiles));
            // An empty selection is refused here because the code below and the closing handler
            // call First() on the loaded items.
            if (SelectedFiles.Count == 0)
                throw new ArgumentOutOfRangeException(nameof(SelectedFiles), "There must be atleast 1 selected file supplied");

            // Creates the controls before anything below touches panel1 or the buttons.
            InitializeComponent();

            //Tell the stupid Form to actually use the icon that we set to the Icon property.
            Icon = O365Helper.IsSPorSPO();
            // The handler runs the check-in or discard flow however the form is closed, whether by
            // OK, Cancel or the window's close box.
            this.FormClosing += new FormClosingEventHandler(ItemMetadataForm_FormClosing);
            m_ctx = ctx;
            m_SelectedFiles = SelectedFiles;
            m_IsOverSize = IsOverSize;
            selectedCount = m_SelectedFiles.Count;
            // Counts raw paths, so a selection of two where only one maps to SharePoint still
            // takes the multi-file branches when closing.
            m_IsMultiSelected = selectedCount > 1;
            try
            {

                foreach (var file in m_SelectedFiles)
                {
                    // Paths without a SharePoint URL are skipped silently. Each mapped path costs
                    // one server round trip inside GetListItemFromUrl.
                    if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                    {
                        ListItem selectedlistitem = GetListItemFromUrl(m_ctx, uri.AbsoluteUri);
                        sp_SelectedFilesListItems.Add(selectedlistitem);
                        // Add throws when two paths resolve to the same URL, and the catch below
                        // then handles that exception like any other.
                        urltofile.Add(uri.AbsoluteUri, file);

                    }
                }
                // First throws when no path mapped to a URL, which sends control to the
                // not-SharePoint message. m_List must be assigned before LoadFirstItemInUI runs,
                // because that method loads it.
                m_List = sp_SelectedFilesListItems.First().ParentList;
                //Show SPListItem in UI
                LoadFirstItemInUI();
                SharpShellHelper.Debug("ItemMetadataForm loaded");
            }
            catch (Exception ex)
            {

                // Any failure while loading, not only a mapping failure, replaces the editor with
                // the not-SharePoint notice.
                HandleNotSharePoint(ex);
                SharpShellHelper.Error(ex.ToString(), ex);
                //Turn off elements
                btnApply.Enabled = false;
                btnOK.Enabled = false;
                btnCancel.Enabled = true;
                // Rethrows so the caller sees the failure. The button states set above matter only
                // if the caller still shows the form.
                throw;
            }
        }

        /// <summary>
        /// Clears the editor panel, fills it with a centred notice, then logs the exception.
        /// </summary>
        private void HandleNotSharePoint(Exception ex)
        {
            panel1.Controls.Clear();
            var ctrl = new Label
            {
                Text = ResourceStrings.NOTSPFILE,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            panel1.Controls.Add(ctrl);

            SharpShellHelper.Error("file does not appear to be in SharePoint as far as we can detect!", ex);
        }

        /// <summary>
        /// Does nothing unless this form checked a file out. Closing by any route other than Cancel
        /// offers a check-in, while Cancel offers to discard the check-out. All these dialogs and
        /// server calls run inside the closing event, before the form is gone.
        /// </summary>
        private void ItemMetadataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (WasCheckedOut && !WasCancelClicked)
            {

                // The first item names the file in the prompt and supplies the version numbers for
                // the dialog. In the single-file branches it is the only file touched.
                var li = sp_SelectedFilesListItems.First();
                //Dialog to ask if the user wishes to check the file(s) back in
                if (MessageBox.Show(m_IsMultiSelected ? "The selected files were checked out. Do you wish to attempt to check them back in?" : li.File.Name + " was checked out. Do you wish to check it back in?", ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    //ask for minor version comment and whether to publish as major version
                    ICheckInForm checkInForm;

                    //MinorVersionEnabled or not is the only way of knowing without wasting your users bandwidth?!

                    if (m_List.EnableMinorVersions)
                    {
                        // Lists with minor versions get the dialog that knows the first file's
                        // current major and minor version. Other lists get the plain check-in
                        // dialog, whose PublishAsMajor is still read below.
                        checkInForm = new CheckInVersionForm(enableminorversion: m_List.EnableMinorVersions, li.File.MajorVersion, li.File.MinorVersion, m_IsMultiSelected, m_IsOverSize);
                    }
                    else
                    {
                        checkInForm = new CheckInForm();
                    }
                    // The dialog is disposed when this block ends, after every branch below has
                    // read its Comment, PublishAsMajor and KeepCheckout.
                    using (checkInForm)
                    {
                        if (checkInForm.ShowDialog() == DialogResult.OK)
                        {
                            // Example: PublishAsMajor true gives MajorCheckIn and the word "Major"
                            // in the summary; false gives MinorCheckIn and "Minor".
                            CheckinType checkinType = checkInForm.PublishAsMajor ? CheckinType.MajorCheckIn : CheckinType.MinorCheckIn;
                            string majororminorstring = checkInForm.PublishAsMajor ? "Major" : "Minor";
                            string msg = "";
                            if (m_List.EnableMinorVersions)
                            {
                                if (m_IsMultiSelected)
                                {
                                    int CheckInCount = 0;
                                    // The work runs in the progress dialog's worker. CheckInCount
                                    // is captured by this closure and read later by
                                    // OnWorkCompleted.
                                    ProgressWithCancel pwc = new ProgressWithCancel("CheckIn", selectedCount, (sender1, e1) =>
                                    {
                                        var worker = sender1 as System.ComponentModel.BackgroundWorker;
                                        bool SkipAll = false;
                                        foreach (var file in m_SelectedFiles)
                                        {
                                            // Cancelling the progress dialog stops before the next
                                            // file, and files already handled stay checked in.
                                            if (worker != null && worker.CancellationPending)
                                            {
                                                e1.Cancel = true;
                                                return;
                                            }
                                            else
                                            {
                                                if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                                {
                                                    var f = ClientContextUtils.GetListItemFromUrl(m_ctx, uri.AbsoluteUri).File;
                                                    // Files that are not checked out are passed over. A
                                                    // file checked out by another user is announced in
                                                    // the progress text but neither checked in nor
                                                    // counted.
                                                    if (f.IsCheckedOut())
                                                    {
                                                        worker?.ReportProgress(CheckInCount, "Checking in " + f.Name);
                                                        if (f.IsCheckedOutbyMe())
                                                        {

                                                            f.CheckIn(checkInForm.Comment, checkinType);

                                                            try
                                                            {
                                                                // The count rises only after the server accepts the
                                                                // check-in.
                                                                m_ctx.ExecuteQuery();
                                                                worker?.ReportProgress(++CheckInCount, f.Name + " checked in.");
                                                            }
                                                            catch (ServerException ex) when (ex.Message == "You must fill out all required properties before checking in this document.")
                                                            {
                                                                // When the server refuses a check-in for missing
                                                                // required fields, the user chooses skip, skip all
                                                                // or cancel. After Skip All the dialog no longer
                                                                // appears and later refusals are skipped. Cancel
                                                                // ends the loop without marking the work as
                                                                // cancelled.
                                                                using (var cif = new FileCheckInOptionsForm(file))
                                                                {
                                                                    CheckInOptions cio = CheckInOptions.Skip;
                                                                    if (!SkipAll)
                                                                        cio = cif.ShowDialog();
                                                                    if (cio == CheckInOptions.SkipAll)
                                                                        SkipAll = true;
                                                                    if (cio == CheckInOptions.Cancel)
                                                                        return;

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }, O365Helper.IsSPorSPO());
                                    // The summary counts against all selected paths. Example: with
                                    // three files and one refusal it reads "2 of 3 selected files
                                    // have been checked in as Major versions."
                                    pwc.OnWorkCompleted += (a, b) =>
                                    {
                                        msg = string.Format("{0} of {1} selected files have been checked in as {2} versions.", CheckInCount, m_SelectedFiles.Count, majororminorstring);
                                        _ = MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    };
                                    _ = pwc.ShowDialog();
                                }
                                else
                                {
                                    // The check-in is only queued here. The success message
                                    // appears only if ExecuteQuery returns without throwing.
                                    li.File.CheckIn(checkInForm.Comment, checkinType);
                                    msg = li.File.Name + " is now checked in as a " + majororminorstring + " version.";
                                    try
                                    {
                                        m_ctx.ExecuteQuery();
                                        _ = MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    catch (ServerException ex) when (ex.Message == "You must fill out all required properties before checking in this document.")
                                    {
                                        // A refusal leaves the file checked out, which the
                                        // KeepCheckout branch below takes into account.
                                        _ = MessageBox.Show("Unable to check in " + li.File.Name + " as You must fill out all required properties before checking in this file.", ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                            //Not MInorVersions are available
                            else
                            {
                                // Same loop as the minor-version branch, except every check-in is
                                // major because the list keeps no minor versions.
                                if (m_IsMultiSelected)
                                {
                                    int CheckInCount = 0;
                                    ProgressWithCancel pwc = new ProgressWithCancel("CheckIn", selectedCount, (sender1, e1) =>
                                    {
                                        var worker = sender1 as System.ComponentModel.BackgroundWorker;
                                        bool SkipAll = false;
                                        foreach (var file in m_SelectedFiles)
                                        {
                                            if (worker != null && worker.CancellationPending)
                                            {
                                                e1.Cancel = true;
                                                return;
                                            }
                                            else
                                            {
                                                if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                                {
                                                    var f = ClientContextUtils.GetListItemFromUrl(m_ctx, uri.AbsoluteUri).File;
                                                    if (f.IsCheckedOut())
                                                    {
                                                        worker?.ReportProgress(CheckInCount, "Checking in " + f.Name);
                                                        if (f.IsCheckedOutbyMe())
                                                        {
                                                            // Always a major check-in here; the dialog's
                                                            // PublishAsMajor choice is only used in the summary
                                                            // text.
                                                            f.CheckIn(checkInForm.Comment, CheckinType.MajorCheckIn);
                                                            try
                                                            {
                                                                m_ctx.ExecuteQuery();
                                                                worker?.ReportProgress(++CheckInCount, f.Name + " checked in.");
                                                            }
                                                            catch (ServerException ex) when (ex.Message == "You must fill out all required properties before checking in this document.")
                                                            {
                                                                using (var cif = new FileCheckInOptionsForm(file))
                                                                {
                                                                    var cio = CheckInOptions.Skip;
                                                                    if (!SkipAll)
                                                                        cio = cif.ShowDialog();
                                                                    if (cio == CheckInOptions.SkipAll)
                                                                        SkipAll = true;
                                                                    if (cio == CheckInOptions.Cancel)
                                                                        return;

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }, O365Helper.IsSPorSPO());
                                    pwc.OnWorkCompleted += (a, b) =>
                                    {
                                        msg = string.Format("{0} of {1} selected files have been checked in.", CheckInCount, m_SelectedFiles.Count);
                                        _ = MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        // Refreshes Explorer once the multi-file check-in
                                        // finishes.
                                        Win32Helper.RefreshExplorerWindow();
                                    };
                                    _ = pwc.ShowDialog();
                                }
                                else
                                {
                                    // Single file on a list without minor versions, so the
                                    // check-in is always major.
                                    li.File.CheckIn(checkInForm.Comment, CheckinType.MajorCheckIn);
                                    msg = li.File.Name + " is now checked in.";
                                    try
                                    {
                                        m_ctx.ExecuteQuery();
                                        _ = MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    catch (ServerException ex) when (ex.Message == "You must fill out all required properties before checking in this document.")
                                    {
                                        _ = MessageBox.Show("Unable to check in " + li.File.Name + " as You must fill out all required properties before checking in this file.", ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                            // Runs after the check-in branches and checks the files out again, so
                            // they stay checked out to the user after the new version is saved.
                            if (checkInForm.KeepCheckout)
                            {
                                if (m_IsMultiSelected)
                                {
                                    int CheckOutCount = 0;
                                    // Each file that is now checked in is checked out again. Files
                                    // whose check-in was refused are still checked out and are
                                    // passed over without counting.
                                    ProgressWithCancel pwc = new ProgressWithCancel("Retaining Checkout", selectedCount, (sender1, e1) =>
                                    {

                                        var worker = sender1 as System.ComponentModel.BackgroundWorker;
                                        foreach (var file in m_SelectedFiles)
                                        {
                                            if (worker != null && worker.CancellationPending)
                                            {
                                                e1.Cancel = true;
                                                return;
                                            }
                                            else
                                            {
                                                if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                                {
                                                    var f = ClientContextUtils.GetListItemFromUrl(m_ctx, uri.AbsoluteUri).File;
                                                    // Checks the current state fetched just above, so
                                                    // only files that actually checked in are checked
                                                    // out again.
                                                    if (f.IsCheckedIn())
                                                    {
                                                        worker?.ReportProgress(CheckOutCount, "Checking out " + f.Name);
                                                        f.CheckOut();
                                                        m_ctx.ExecuteQuery();
                                                        worker?.ReportProgress(++CheckOutCount, f.Name + " checked out .");

                                                    }
                                                }
                                            }
                                        }
                                    }, O365Helper.IsSPorSPO());
                                    pwc.OnWorkCompleted += (a, b) =>
                                    {
                                        msg = string.Format("{0} of {1} selected files have been checked out.", CheckOutCount, m_SelectedFiles.Count);
                                        _ = MessageBox.Show(msg, "Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        Win32Helper.RefreshExplorerWindow();
                                    };
                                    _ = pwc.ShowDialog();
                                }
                                else if (li.File.IsCheckedIn())
                                {
                                    // Only after a check-in that went through: a refused one left
                                    // the file checked out.
                                    li.File.CheckOut();
                                    msg = li.File.Name + " is now checked in, but retaining check out.";
                                    m_ctx.ExecuteQuery();
                                    _ = MessageBox.Show(msg, "Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                Win32Helper.RefreshExplorerWindow();

                            }
                            Win32Helper.RefreshExplorerWindow();

                        }
                    }

                }

            }
            //If form closed due to cancel hit, enabled and file was checked in. (discarded unchanged metadangta, but file was checked in)
            else if (WasCancelClicked && WasCheckedOut)
            {
                //Check if User wants to discard checkout
                if (MessageBox.Show("Do you wish to discard the checked out file(s)?", "Discard Checkout", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // For a multi-file selection, the warning helper gates the whole discard;
                    // declining it leaves every check-out in place.
                    if (m_IsMultiSelected)
                    {
                        if (SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
                        {
                            int DiscardCount = 0;
                            //discard the checkout
                            ProgressWithCancel pwc = new ProgressWithCancel("Discarding Checkout", selectedCount, (object sender1, DoWorkEventArgs e1) =>
                            {
                                var worker = sender1 as System.ComponentModel.BackgroundWorker;
                                foreach (var file in m_SelectedFiles)
                                {
                                    if (worker != null && worker.CancellationPending)
                                    {
                                        e1.Cancel = true;
                                        return;
                                    }
                                    else
                                    {
                                        if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                        {
                                            var f = ClientContextUtils.GetListItemFromUrl(m_ctx, uri.AbsoluteUri).File;
                                            if (f.IsCheckedOut())
                                            {
                                                // Reports the running count before each discard,
                                                // then again after a successful one.
                                                worker?.ReportProgress(DiscardCount, "Dicarding Checkout for " + f.Name);
                                                try
                                                {
                                                    f.UndoCheckOut();
                                                    m_ctx.ExecuteQuery();
                                                    worker?.ReportProgress(++DiscardCount, "Checkout for " + f.Name + " has been discarded");
                                                }
                                                catch (ServerException ex) when (ex.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                                                {
                                                    // A file with no checked-in version cannot have its
                                                    // check-out discarded. The message is logged and
                                                    // shown, the count does not rise, and the loop goes
                                                    // on to the next file.
                                                    var msg = "You cannot discard the check out because there is no checked in version of " + f.Name + ". Please delete " + f.Name + " instead.";
                                                    SharpShellHelper.Log(msg);
                                                    worker?.ReportProgress(DiscardCount, "Discarding checkout for " + f.Name + " has failed.");
                                                    _ = MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                            }
                                        }
                                    }
                                }
                            }, O365Helper.IsSPorSPO());
                            pwc.OnWorkCompleted += (a, b) =>
                            {
                                // The total is selectedCount, so paths that never mapped to
                                // SharePoint still appear in the denominator.
                                var msg = string.Format("The check out for {0} of {1} selected files have been discarded.", DiscardCount, selectedCount);
                                _ = MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                Win32Helper.RefreshExplorerWindow();
                            };
                            _ = pwc.ShowDialog();
                        }
                    }
                    else
                    {
                        // The single-file branch reuses the loaded item instead of mapping the
                        // path again, and skips the many-files warning.
                        var f = sp_SelectedFilesListItems.First().File;
                        try
                        {
                            f.UndoCheckOut();
                            m_ctx.ExecuteQuery();
                            var msg = "The check out for " + f.Name + " has been discarded.";
                            _ = MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (ServerException ex) when (ex.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                        {
                            var msg = "You cannot discard the check out because there is no checked in version of " + f.Name + ". Please delete " + f.Name + " instead.";
                            SharpShellHelper.Log(msg);
                            _ = MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    Win32Helper.RefreshExplorerWindow();
                }
            }
        }

        /// <summary>
        /// Loads the list item for the given url together with its file or folder,
        /// the fields of its parent list and the default view url of that list.
        /// </summary>
        /// <param name="AbsoluteUrl">path to the file, use Uri.AbsoluteUri.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListItem GetListItemFromUrl(ClientContext cc, string AbsoluteUrl)
        {
            // Queues loads for the item's file or folder, chosen by the item's type, plus the
            // parent list's fields and its DefaultViewUrl, then sends them all in one
            // ExecuteQuery. Reading FileSystemObjectType relies on the helper having loaded it,
            // since the client object model throws on properties that were not loaded.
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
            // These are the fields UpdateSingleItem later searches through m_List.Fields.
            cc.Load(li.ParentList.Fields);
            cc.Load(li.ParentList, l => l.DefaultViewUrl);
            cc.ExecuteQuery();
            return li;
        }

        /// <summary>
        /// Closes only after a save that succeeded or had nothing to do. Otherwise DialogResult
        /// None keeps the form open so the user can correct and retry.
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
                    DialogResult = DialogResult.None;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Saves and keeps the form open. Apply is disabled until the next field change re-enables
        /// it. If Save returns false, for example because the many-files warning was declined,
        /// Apply stays enabled.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                if (Save())
                {
                    btnApply.Enabled = false;
                }
                DialogResult = DialogResult.None;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The flag is set before the click closes the form, as FormClosing reads it to choose
            // the discard path.
            WasCancelClicked = true;
            // Setting DialogResult closes a modal form, which raises FormClosing with
            // WasCancelClicked already true.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Needs m_List and the first item already loaded by the constructor. It makes up to four
        /// round trips. On lists that force check-out, it may check the file out and disables the
        /// editor unless the current user holds the check-out.
        /// </summary>
        public void LoadFirstItemInUI()
        {
            m_ctx.Load(m_List);
            //We need to obtain the current URL of the WEB as EncodedAbsoluteUrl is to the SP site not the file.
            m_ctx.Load(m_ctx.Site, x => x.Url);
            m_ctx.ExecuteQuery();
            //Regenerate hyperlink
            ListHelper.SetDocumentLibraryLinkLabel(lbDocLib, HostUtils.GetSPHost(new Uri(m_ctx.Site.Url)), m_List);

            //clear control space
            panel1.Controls.Clear();

            //We assume the form is enabled as the user should be viewing a file.
            bool FormEnabled = true;
            //Obtain a workable copy.
            ListItem li = sp_SelectedFilesListItems.First();
            // The permission result decides whether the check-out offer below is made at all.
            // Without edit permission the editor stays enabled and no check-out is attempted.
            bool hasPermissions = li.DoesUserHavePermissions(kind: PermissionKind.EditListItems);
            // Loads the field values of the file or the folder, matching the item's type, so the
            // editor shows current metadata.
            m_ctx.Load((li.FileSystemObjectType == FileSystemObjectType.File) ? li.File.ListItemAllFields : li.Folder.ListItemAllFields);

            //refresh values
            m_ctx.ExecuteQuery();

            //Trying to help out by doing a checkout, if required.

            //At this point we have successfully loaded the Metadata form and its SPList & SPListItem
            if (hasPermissions && m_List.ForceCheckout)
            {
                // The notice is informational only. The editor ends up disabled because the file
                // is not checked out by the current user.
                if (li.File.IsCheckedOutButNotByMe())
                {
                    _ = MessageBox.Show(li.File.Name + " cannot be checked out as it is currently checked out by " + li.File.CheckedOutByUser.Title + ".", "Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                //Member needs to be checked out.
                if (li.File.IsCheckedIn() && MessageBox.Show("This list requires items to be checked out in order to be edited. Do you wish to check this file out?", "Check Out Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Declining the question leaves the file checked in and the editor disabled.
                    li.File.CheckOut();
                    //get new status which would need to be loaded to workout if it was CheckedoutByMe.
                    m_ctx.Load(li.File);
                    m_ctx.Load(li.File.CheckedOutByUser);
                    m_ctx.ExecuteQuery();
                    // Once this is set, closing the form offers a check-in, or a discard when the
                    // form is closed with Cancel.
                    WasCheckedOut = true;
                }
                //Reload in case it has not been check out
                li.File.ListItemAllFields.RefreshLoad();
                m_ctx.ExecuteQuery();

                // Example: a file left checked in, or checked out by another user, gives a
                // read-only editor; a file checked out by the current user gives an editable one.
                FormEnabled = li.File.IsCheckedOutbyMe();
            }
            // Only the first item is shown, but the values edited here are later written to every
            // selected item.
            m_SPListItemControl = new SPListItemControl(li: li)
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };
            // Each change lands in m_fieldstoupdate and enables Apply.
            m_SPListItemControl.OnFieldChanged += M_SPListItemControl_OnFieldChanged;
            m_SPListItemControl.Enabled = FormEnabled;

            panel1.Controls.Add(m_SPListItemControl);

        }
        /// <summary>
        /// Returns true when the save succeeded or there was nothing to save. Returns false when
        /// validation fails, the many-files warning is declined, or any exception occurs. This
        /// includes the ServerException rethrown by UpdateSingleItem, which is logged and reported
        /// here.
        /// </summary>
        public bool Save()
        {
            var ret = false;
            try
            {
                if (ValidateChildren())
                {
                    if (HasChanged)
                    {
                        // Declining the warning leaves HasChanged and the pending fields
                        // untouched, so a later Save can try again.
                        if (SharpShellHelper.CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
                        {
                            UpdateFiles();

                            ret = true;

                            // Reached only when UpdateFiles returned, so a failed update keeps the
                            // pending fields for a retry.
                            HasChanged = false;
                        }

                        //clear changed list so that we wont call again.
                        if (ret == true)
                        {
                            m_fieldstoupdate?.Clear();
                        }
                    }
                    else
                    {
                        // Nothing changed -- so don't save anything.
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                SharpShellHelper.Error(ResourceStrings.ERROR_OK_BUTTON_PUSHED, ex);
                _ = MessageBox.Show("There was an error while attemping to save", ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Applies the pending fields to every loaded item in turn. It works through a copy so that
        /// sp_SelectedFilesListItems stays whole for the closing handler.
        /// </summary>
        public void UpdateFiles()
        {
            if (m_fieldstoupdate.Count > 0)
            {
                var lis = new List<ListItem>(sp_SelectedFilesListItems);
                bool YesToAll = false;
                bool NoToAll = false;

                // The step i--, i++ leaves i at 0, and RemoveAt(i) drops the item just handled, so
                // each pass takes the head of the copy until it is empty. Example: with items A, B
                // and C, the passes handle A, B and C while Count goes 3, 2, 1, 0.
                for (var i = 0; i < lis.Count; i--, i++)
                {
                    var li = lis[i];
                    //Check if we need to Check in
                    bool AllowUpdate = true;
                    // On lists without forced check-out, every item goes straight to the update.
                    if (m_List.ForceCheckout)
                    {
                        //check if it is not checked out yet
                        if (li.File.CheckOutType == CheckOutType.None && !li.File.IsCheckedOutButNotByMe())
                        {
                            // urltofile maps a URL to the local path, found by the URL's path. The
                            // path is only used to name the file in the dialog.
                            string localFile = urltofile.FirstOrDefault(kv => string.Equals(Uri.UnescapeDataString(new Uri(kv.Key).AbsolutePath), li.File.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)).Value
                                ?? li.File.ServerRelativeUrl;
                            // The dialog offers Yes, No, Yes to All and No to All. An All answer
                            // is remembered, and the dialog is not shown for later files.
                            using (var foco = new FileCheckOutOptionsForm(localFile))
                            {
                                ButtonOptions opts = ButtonOptions.No;
                                if (!(YesToAll | NoToAll))
                                {

                                    opts = foco.ShowDialog();
                                    YesToAll = opts == ButtonOptions.YesAll;
                                    NoToAll = opts == ButtonOptions.NOAll;
                                }
                                // Example: after Yes to All, later files skip the dialog with opts
                                // left at No, yet YesToAll still checks them out. After No to All,
                                // nothing further is checked out.
                                if ((opts == ButtonOptions.Yes | YesToAll) && !NoToAll)
                                {
                                    li.File.CheckOut();
                                    m_ctx.ExecuteQuery();
                                    WasCheckedOut = true;
                                }
                            }

                        }
                        //ok, that should now be fresh
                        li.File.Context.Load(li.File, f => f.CheckOutType);
                        // Refreshes the check-out state and field values so AllowUpdate reflects
                        // any check-out just made, here or by another user.
                        li.File.ListItemAllFields.RefreshLoad();
                        m_ctx.ExecuteQuery();
                        // Files left checked in, or checked out by another user, are skipped
                        // without a message.
                        AllowUpdate = li.File.IsCheckedOutbyMe();
                    }
                    if (AllowUpdate)
                    {
                        // A ServerException from the update leaves this loop, so the remaining
                        // items go unprocessed and the pending fields stay in place.
                        UpdateSingleItem(li);
                        //refresh in case of changes
                        li.RefreshLoad();
                        // Sends the reload queued on the item so it holds the values the server
                        // now has.
                        m_ctx.ExecuteQuery();
                    }
                    lis.RemoveAt(i);
                }
                // Reached with an empty copy whenever the loop completes.
                if (lis.Count == 0)
                    m_fieldstoupdate?.Clear();
            }
        }

        /// <summary>
        /// Items the user can't edit are passed over with no message and no Update call.
        /// </summary>
        private void UpdateSingleItem(ListItem item)
        {
            if (item.DoesUserHavePermissions(PermissionKind.EditListItems))
            {

                if (m_fieldstoupdate != null && m_fieldstoupdate.Count > 0)
                {
                    foreach (var kvp in m_fieldstoupdate)
                    {

                        //might be better/worth an additional check to make sure the file actually has the field. How have I got this far without this extra line?
                        if (item.ContainsField(kvp.Key))
                        {
                            //was the field from taxonomy?
                            Field field = m_List.Fields.First(f => f.InternalName == kvp.Key);
                            //this should correct any issues were we are trying to load
                            if (field.TypeAsString == ("TaxonomyFieldType") || field.TypeAsString == ("TaxonomyFieldTypeMulti"))
                            {
                                // Taxonomy values go through the field's own setters instead of
                                // the indexer. With the as casts below, a stored value of any
                                // other type reaches the setter as null.
                                TaxonomyField tf = m_ctx.CastTo<TaxonomyField>(field);
                                if (tf.AllowMultipleValues)
                                {
                                    TaxonomyFieldValueCollection tmfvc = kvp.Value as TaxonomyFieldValueCollection;
                                    tf.SetFieldValueByValueCollection(item, tmfvc);
                                }
                                else
                                {
                                    TaxonomyFieldValue tfv = kvp.Value as TaxonomyFieldValue;
                                    tf.SetFieldValueByValue(item, tfv);
                                }
                            }
                            else
                            {
                                // Other field types take the value exactly as the editor raised
                                // it.
                                item[kvp.Key] = kvp.Value;
                            }
                        }
                    }
                }
                try
                {

                    // All of the item's field changes travel in one Update and one round trip.
                    // Update runs even when no pending field matched the item.
                    item.Update();
                    m_ctx.ExecuteQuery();
                }
                catch (ServerException ex)
                {

                    // Logs the error and tells the user, then rethrows so Save can catch it and
                    // return false.
                    SharpShellHelper.Error(string.Format(ResourceStrings.ERROR_UPDATING_ITEM, item.File.Name), ex);
                    //Temp until we work out a full story about why this might fail.
                    _ = MessageBox.Show("There was an unexpected error when trying to update " + item.File.Name + "- " + ex.Message, "Unexpected error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    throw;
                }
            }
        }

        /// <summary>
        /// The last value for each field wins. HasChanged and Apply are set on every change, even
        /// when the new value matches the stored one.
        /// </summary>
        private void M_SPListItemControl_OnFieldChanged(object sender, ChangedEventArgs e)
        {
            if
            (
                m_fieldstoupdate
                    .Keys
                    .Contains(e.FieldInternalName)
            )
            {
                m_fieldstoupdate[e.FieldInternalName] = e.FieldValue;
            }
            else
            {
                m_fieldstoupdate.Add(e.FieldInternalName, e.FieldValue);
            }
            HasChanged = true;

            //Enable apply button.
            btnApply.Enabled = true;
        }
    }
}
