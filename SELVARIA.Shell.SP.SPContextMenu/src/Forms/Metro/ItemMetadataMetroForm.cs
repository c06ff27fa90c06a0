/*
 * Shows and edits the SharePoint metadata of one or more local files in a modal dialog: the
 * constructor maps each path to a SharePoint URL, loads the matching list items through one shared
 * ClientContext and renders only the first item's fields in an SPListItemControl. Each field edit
 * is recorded by internal name, and OK or Apply writes the recorded values to each resolved item
 * the user may edit, first offering to check files out when the library forces checkout. Any
 * checkout taken by the dialog sets a flag that FormClosing reads: a normal close offers to check
 * the files back in, optionally keeping them checked out, while Cancel offers to discard the
 * checkout. Multi-file check-in, re-checkout and discard run in ProgressWithCancel workers that
 * resolve each selected path again and count successes for a summary message.
 */
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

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
using System.Linq;
using System.Windows.Forms;

using File = Microsoft.SharePoint.Client.File;
using ServerException = Microsoft.SharePoint.Client.ServerException;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    public class ItemMetadataMetroForm : BaseMetroForm, SharedMethods
    {
        /// <summary>
        /// Set only by the Cancel button; FormClosing uses it to choose between the check-in prompt
        /// and the discard prompt, so closing through the title bar counts as not cancelled.
        /// </summary>
        private bool WasCancelClicked = false;

        /// <summary>
        /// Local paths exactly as passed in, including any that did not resolve to SharePoint; the
        /// closing workers resolve these again rather than reusing the loaded list items.
        /// </summary>
        private readonly IList<string> m_SelectedFiles;

        /// <summary>
        /// Passed unchanged to CheckandWarnLotsofFilesSelected and to the version check-in form;
        /// this class does not read it otherwise.
        /// </summary>
        private readonly bool m_IsOverSize;

        /// <summary>
        /// Set by any field edit and cleared only after UpdateFiles returns normally, so Save skips
        /// the server when nothing was edited since the last successful save.
        /// </summary>
        private bool HasChanged = false;

        /// <summary>
        /// Edit control for the first resolved item; it is disabled when forced checkout could not
        /// give the current user the checkout.
        /// </summary>
        private SPListItemControl m_SPListItemControl;

        /// <summary>
        /// Items for the paths that resolved, in selection order; it can be shorter than
        /// m_SelectedFiles, and its first entry supplies the list, the shown fields and the file
        /// named in single-file prompts.
        /// </summary>
        private readonly List<Microsoft.SharePoint.Client.ListItem> sp_SelectedFilesListItems = new List<Microsoft.SharePoint.Client.ListItem>();

        /// <summary>
        /// One context for every query, including those issued from the progress dialogs' DoWork
        /// handlers.
        /// </summary>
        private readonly Microsoft.SharePoint.Client.ClientContext m_ctx;

        /// <summary>
        /// List of the first resolved item; its ForceCheckout, EnableMinorVersions and Fields
        /// settings are applied to every selected item.
        /// </summary>
        private readonly Microsoft.SharePoint.Client.List m_List;

        /// <summary>
        /// True when more than one path was passed, whether or not each one resolved.
        /// </summary>
        private readonly bool m_IsMultiSelected;

        /// <summary>
        /// Latest value per field internal name from the edit control; a second edit of a field
        /// replaces the first. Emptied after a successful save.
        /// </summary>
        private readonly Dictionary<string, object> m_fieldstoupdate = new Dictionary<string, object>();

        /// <summary>
        /// True once this dialog has checked out at least one file; it drives the close-time
        /// prompts.
        /// </summary>
        private bool WasCheckedOut = false;

        /// <summary>
        /// Number of paths passed, used as the progress maximum and in the summary messages;
        /// unresolved paths count too.
        /// </summary>
        private readonly int selectedCount;
        /// <summary>
        /// Maps each resolved absolute SharePoint URL to the local path it came from, so the
        /// checkout prompt can name the local file. Keys are unique, so two paths resolving to the
        /// same URL make Add throw.
        /// </summary>
        private readonly Dictionary<string, string> urltofile = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemMetadataMetroForm"/> class.
        /// </summary>
        /// <param name="SelectedFiles"></param>
        /// <exception cref="ArgumentNullException">.</exception>
        public ItemMetadataMetroForm(Microsoft.SharePoint.Client.ClientContext ctx, List<string> SelectedFiles, bool IsOverSize)
        {
            if (ctx is null)
            {
                throw new ArgumentNullException(nameof(ctx));
            }

            if (SelectedFiles is null)
            {
                throw new ArgumentNullException(nameof(SelectedFiles));
            }

            // An empty list is rejected before any UI is built; a non-empty list whose paths all
            // fail to resolve is caught later, when First finds no item.
            if (SelectedFiles.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(SelectedFiles), $"There must be atleast 1 selected file supplied");
            }

            InitializeComponent();
            // Its handler runs the check-in and discard prompts when the dialog closes.
            FormClosing += ItemMetadataForm_FormClosing;

            Icon = O365Helper.IsSPorSPO();
            m_ctx = ctx;
            m_SelectedFiles = SelectedFiles;
            m_IsOverSize = IsOverSize;

            selectedCount = m_SelectedFiles.Count;

            m_IsMultiSelected = selectedCount > 1;

            try
            {
                // Paths that TryGetSharePointURL cannot map are skipped without notice; each
                // mapped one costs a server round trip in GetListItemFromUrl.
                foreach (string file in m_SelectedFiles)
                {
                    if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                    {
                        Microsoft.SharePoint.Client.ListItem spitem = GetListItemFromUrl(m_ctx, uri.AbsoluteUri);
                        sp_SelectedFilesListItems.Add(spitem);
                        urltofile.Add(uri.AbsoluteUri, file);
                    }
                }

                // Throws when no path resolved, which sends control to the catch below.
                m_List = sp_SelectedFilesListItems.First().ParentList;

                // Needs m_List set first, since it loads and reads it.
                LoadFirstItemInUI();
            }
            catch (Exception ex)
            {
                // Any failure here, not only a non-SharePoint path, replaces the panel with the
                // not-in-SharePoint label and disables OK and Apply before the exception is
                // rethrown, so the constructor does not return.
                HandleNotSharePoint(ex);
                SharpShellHelper.Error(ex.ToString(), ex);
                btnApply.Enabled = false;
                btnOK.Enabled = false;
                btnCancel.Enabled = true;

                throw;
            }
        }

        /// <summary>
        /// Clears the edit panel and shows a centred error label in its place, then logs the
        /// exception with a fixed message.
        /// </summary>
        private void HandleNotSharePoint(Exception ex)
        {
            panel1.Controls.Clear();
            Label lblerror = new Label()
            {
                Text = ResourceStrings.NOTSPFILE,
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            panel1.Controls.Add(lblerror);
            SharpShellHelper.Error($"file does not appear to be in SharePoint as far as we can detect!", ex);
        }

        /// <summary>
        /// Chooses by the two flags: checked out and not cancelled offers check-in, checked out and
        /// cancelled offers discard, and with no checkout by this dialog nothing is asked. e.Cancel
        /// is never set here, so the form closes whatever the answers.
        /// </summary>
        private void ItemMetadataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (WasCheckedOut && !WasCancelClicked)
            {
                Microsoft.SharePoint.Client.ListItem firstListItem = sp_SelectedFilesListItems.First();

                // The single-file wording names the first resolved item, which is the only one
                // when the selection holds one path.
                DialogResult res = MessageBox.Show(m_IsMultiSelected ? "The selected files were checked out. Do you wish to attempt to check them back in?" : firstListItem.File.Name + " was checked out. Do you wish to check it back in?", ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    ICheckInForm cif;
                    // Libraries with minor versions get the version form, seeded with the first
                    // file's current major and minor numbers; others get the plain form, whose
                    // major/minor choice is ignored below.
                    if (m_List.EnableMinorVersions)
                    {
                        cif = new CheckInVersionMetroForm(m_List.EnableMinorVersions, firstListItem.File.MajorVersion, firstListItem.File.MinorVersion, m_IsMultiSelected, m_IsOverSize);
                    }
                    else
                    {
                        cif = new CheckInMetroForm();
                    }

                    using (cif)
                    {
                        if (cif.ShowDialog() == DialogResult.OK)
                        {
                            // Computed once from the dialog's choice and applied to every file in
                            // the minor-versions branch.
                            CheckinType cit = cif.PublishAsMajor ? CheckinType.MajorCheckIn : CheckinType.MinorCheckIn;

                            string majororminorstring = cif.PublishAsMajor ? "Major" : "Minor";

                            string msg = "";
                            if (m_List.EnableMinorVersions)
                            {
                                if (m_IsMultiSelected)
                                {
                                    int CheckInCount = 0;
                                    // Each selected path is resolved again and only files checked
                                    // out by the current user are checked in; CheckInCount is
                                    // shared with the completion handler. The cancel check runs
                                    // before each file, so a cancel takes effect before the next
                                    // file starts.
                                    ProgressWithCancel checkinprog = new ProgressWithCancel("CheckIn", selectedCount, new DoWorkEventHandler((sender1, e1) =>
                                       {
                                           BackgroundWorker worker = sender1 as BackgroundWorker;
                                           bool SkipAll = false;
                                           foreach (string file in m_SelectedFiles)
                                           {
                                               if (worker != null)
                                               {
                                                   if (worker.CancellationPending)
                                                   {
                                                       e1.Cancel = true;
                                                       return;
                                                   }
                                               }

                                               if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                               {
                                                   File file1 = m_ctx.GetListItemFromUrl(uri.AbsoluteUri).File;

                                                   if (file1.IsCheckedOut())
                                                   {
                                                       worker?.ReportProgress(CheckInCount, "Checking in " + file1.Name);

                                                       if (file1.IsCheckedOutbyMe())
                                                       {
                                                           file1.CheckIn(cif.Comment, cit);

                                                           try
                                                           {
                                                               m_ctx.ExecuteQuery();
                                                               // The count rises only after the server accepts the
                                                               // check-in, so refused files are left out of the
                                                               // summary.
                                                               worker?.ReportProgress(++CheckInCount, file1.Name + " checked in.");
                                                           }
                                                           catch (ServerException ex)
                                                           when (ex.Message == "You must fill out all required properties before checking in this document.")
                                                           {
                                                               // Only a server error with exactly this message
                                                               // lands here; any other propagates out of the DoWork
                                                               // handler. The options dialog is skipped once Skip
                                                               // All was chosen, leaving result at Skip so the loop
                                                               // moves on; Cancel returns from the handler and
                                                               // leaves the remaining files unprocessed.
                                                               using (FileCheckInOptionsMetroForm cio = new FileCheckInOptionsMetroForm(file))
                                                               {
                                                                   CheckInOptions result = CheckInOptions.Skip;
                                                                   if (!SkipAll)
                                                                   {
                                                                       result = cio.ShowDialog();
                                                                   }
                                                                   if (result == CheckInOptions.SkipAll)
                                                                   {
                                                                       SkipAll = true;
                                                                   }

                                                                   if (result == CheckInOptions.Cancel)
                                                                   {
                                                                       return;
                                                                   }
                                                               }
                                                           }
                                                       }
                                                   }
                                               }
                                           }
                                       }), O365Helper.IsSPorSPO());

                                    // Reads the CheckInCount the worker updated; the denominator
                                    // counts every path passed, resolved or not.
                                    checkinprog.OnWorkCompleted += new ProgressWithCancel.Completed((a, b) =>
                                    {
                                        msg = $"{CheckInCount} of {m_SelectedFiles.Count} selected files have been checked in as {majororminorstring} versions.";
                                        MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    });
                                    checkinprog.ShowDialog();
                                }
                                else
                                {
                                    // Queued on the first item's file and sent by ExecuteQuery;
                                    // the success message is built first but shown only when the
                                    // query succeeds.
                                    firstListItem.File.CheckIn(cif.Comment, cit);
                                    msg = firstListItem.File.Name + " is now checked in as a " + majororminorstring + " version.";

                                    try
                                    {
                                        m_ctx.ExecuteQuery();
                                        MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    catch (ServerException ex)
                                   when (ex.Message == "You must fill out all required properties before checking in this document.")
                                    {
                                        MessageBox.Show("Unable to check in " + firstListItem.File.Name + " as You must fill out all required properties before checking in this file.", ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                            else
                            {
                                // Without minor versions every check-in is major, whatever the
                                // form returned.
                                if (m_IsMultiSelected)
                                {
                                    int CheckInCount = 0;
                                    ProgressWithCancel checkinprog = new ProgressWithCancel("CheckIn", selectedCount, new DoWorkEventHandler((sender1, e1) =>
                                       {
                                           BackgroundWorker worker = sender1 as BackgroundWorker;
                                           bool SkipAll = false;

                                           foreach (string file in m_SelectedFiles)
                                           {
                                               if (worker != null)
                                               {
                                                   if (worker.CancellationPending)
                                                   {
                                                       e1.Cancel = true;
                                                       return;
                                                   }
                                               }

                                               if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                               {
                                                   File file1 = m_ctx.GetListItemFromUrl(uri.AbsoluteUri).File;

                                                   if (file1.IsCheckedOut())
                                                   {
                                                       worker?.ReportProgress(CheckInCount, "Checking in " + file1.Name);

                                                       if (file1.IsCheckedOutbyMe())
                                                       {
                                                           file1.CheckIn(cif.Comment, CheckinType.MajorCheckIn);

                                                           try
                                                           {
                                                               m_ctx.ExecuteQuery();
                                                               worker?.ReportProgress(++CheckInCount, file1.Name + " checked in.");
                                                           }
                                                           catch (ServerException ex)
                                                         when (ex.Message == "You must fill out all required properties before checking in this document.")
                                                           {
                                                               // Same skip, skip-all and cancel handling as the
                                                               // minor-versions worker above.
                                                               using (FileCheckInOptionsMetroForm cio = new FileCheckInOptionsMetroForm(file))
                                                               {
                                                                   CheckInOptions result = CheckInOptions.Skip;
                                                                   if (!SkipAll)
                                                                   {
                                                                       result = cio.ShowDialog();
                                                                   }
                                                                   if (result == CheckInOptions.SkipAll)
                                                                   {
                                                                       SkipAll = true;
                                                                   }

                                                                   if (result == CheckInOptions.Cancel)
                                                                   {
                                                                       return;
                                                                   }
                                                               }
                                                           }
                                                       }
                                                   }
                                               }
                                           }
                                       }), O365Helper.IsSPorSPO());

                                    // Unlike the minor-versions branch, this completion handler
                                    // also refreshes Explorer.
                                    checkinprog.OnWorkCompleted += new ProgressWithCancel.Completed((a, b) =>
                                    {
                                        msg = $"{CheckInCount} of {m_SelectedFiles.Count} selected files have been checked in.";
                                        MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        //refresh explorer window
                                        Win32Helper.RefreshExplorerWindow();
                                    });
                                    checkinprog.ShowDialog();
                                }
                                else
                                {
                                    firstListItem.File.CheckIn(cif.Comment, CheckinType.MajorCheckIn);
                                    msg = firstListItem.File.Name + " is now checked in.";
                                    try
                                    {
                                        m_ctx.ExecuteQuery();
                                        _ = MessageBox.Show(msg, ResourceStrings.TEXT_CHECKIN, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    catch (ServerException ex)
                                    when (ex.Message == "You must fill out all required properties before checking in this document.")
                                    {
                                        MessageBox.Show("Unable to check in " + firstListItem.File.Name + " as You must fill out all required properties before checking in this file."
                                            , ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }

                            // Runs after the check-in step has finished: a second pass checks the
                            // checked-in files out again, so the new version is stored while the
                            // user keeps the checkout.
                            if (cif.KeepCheckout)
                            {
                                if (m_IsMultiSelected)
                                {
                                    int CheckOutCount = 0;

                                    ProgressWithCancel checkOutProg = new ProgressWithCancel("Retaining Checkout", selectedCount, new DoWorkEventHandler((sender1, e1) =>
                                    {
                                        BackgroundWorker worker = sender1 as BackgroundWorker;
                                        foreach (string file in m_SelectedFiles)
                                        {
                                            if (worker != null)
                                            {
                                                if (worker.CancellationPending)
                                                {
                                                    e1.Cancel = true;
                                                    return;
                                                }
                                            }

                                            if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                            {
                                                File f = m_ctx.GetListItemFromUrl(uri.AbsoluteUri).File;

                                                // Only files that are checked in are touched, so a
                                                // file whose check-in was refused is not checked out
                                                // again; an error from CheckOut or the query
                                                // propagates out of the handler.
                                                if (f.IsCheckedIn())
                                                {
                                                    worker?.ReportProgress(CheckOutCount, "Checking out " + f.Name);

                                                    f.CheckOut();
                                                    m_ctx.ExecuteQuery();
                                                    worker?.ReportProgress(++CheckOutCount, f.Name + " checked out .");
                                                }
                                            }
                                        }
                                    }), O365Helper.IsSPorSPO());
                                    // The count covers files checked out again, out of every path
                                    // passed.
                                    checkOutProg.OnWorkCompleted += new ProgressWithCancel.Completed((a, b) =>
                                     {
                                         msg = $"{CheckOutCount} of {m_SelectedFiles.Count} selected files have been checked out.";
                                         MessageBox.Show(msg, "Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                         //refresh explorer window
                                         Win32Helper.RefreshExplorerWindow();
                                     });
                                    checkOutProg.ShowDialog();
                                }
                                else if (firstListItem.File.IsCheckedIn())
                                {
                                    // Single file whose check-in went through (a refused one left
                                    // it checked out): checked out again straight away, without a
                                    // progress dialog.
                                    firstListItem.File.CheckOut();
                                    msg = firstListItem.File.Name + " is now checked in, but retaining check out.";
                                    m_ctx.ExecuteQuery();
                                    MessageBox.Show(msg, "Retain Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                // Refresh Explorer window
                                Win32Helper.RefreshExplorerWindow();
                            }

                            //refresh explorer window
                            Win32Helper.RefreshExplorerWindow();
                        }
                    }
                }
            }
            else
            {
                if (WasCancelClicked && WasCheckedOut)
                {
                    string msg;
                    int DiscardCount = 0;

                    // Answering No leaves every checkout in place and skips the Explorer refresh.
                    if (MessageBox.Show("Do you wish to discard the checked out file(s)?", "Discard Checkout", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        if (m_IsMultiSelected)
                        {
                            // The bulk discard proceeds only when CheckandWarnLotsofFilesSelected
                            // returns true; otherwise nothing is discarded and only the Explorer
                            // refresh below runs.
                            if (CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
                            {
                                DiscardCount = 0;
                                ProgressWithCancel checkInProg = new ProgressWithCancel("Discarding Checkout", selectedCount, new DoWorkEventHandler((sender1, e1) =>
                                {
                                    BackgroundWorker worker = sender1 as BackgroundWorker;

                                    foreach (string file in m_SelectedFiles)
                                    {
                                        if (worker != null)
                                        {
                                            if (worker.CancellationPending)
                                            {
                                                e1.Cancel = true;
                                                return;
                                            }
                                        }

                                        if (OnedriveHelper.TryGetSharePointURL(file, out Uri uri))
                                        {
                                            File f = m_ctx.GetListItemFromUrl(uri.AbsoluteUri).File;

                                            // Files that are not checked out are passed over
                                            // without counting.
                                            if (f.IsCheckedOut())
                                            {
                                                worker?.ReportProgress(DiscardCount, "Dicarding Checkout for " + f.Name);

                                                try
                                                {
                                                    f.UndoCheckOut();
                                                    m_ctx.ExecuteQuery();
                                                    worker?.ReportProgress(++DiscardCount, "Checkout for " + f.Name + " has been discarded");
                                                }
                                                catch (ServerException ex)
                                                when (ex.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                                                {
                                                    // Only this exact server message is handled; the
                                                    // failure is logged, reported and shown, is not
                                                    // counted, and the loop goes on to the next file.
                                                    msg = "You cannot discard the check out because there is no checked in version of " +
                                                        f.Name + ". Please delete " + f.Name + " instead.";

                                                    SharpShellHelper.Log(msg);
                                                    worker?.ReportProgress(DiscardCount, $"Discarding checkout for {f.Name} has failed.");
                                                    _ = MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                            }
                                        }
                                    }
                                }), O365Helper.IsSPorSPO());
                                // DiscardCount is reset before the worker starts and read here
                                // after it ends.
                                checkInProg.OnWorkCompleted += new ProgressWithCancel.Completed((a, b) =>
                                {
                                    msg = $"The check out for {DiscardCount} of {selectedCount} selected files have been discarded.";
                                    MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    //refresh explorer window
                                    Win32Helper.RefreshExplorerWindow();
                                });
                                checkInProg.ShowDialog();
                            }
                        }
                        else
                        {
                            // The single-file discard uses the item loaded in the constructor,
                            // without resolving the path again or testing its checkout state
                            // first.
                            File firstListItemFile = sp_SelectedFilesListItems.First().File;
                            try
                            {
                                firstListItemFile.UndoCheckOut();
                                m_ctx.ExecuteQuery();

                                msg = "The check out for " + firstListItemFile.Name + " has been discarded.";
                                _ = MessageBox.Show(msg, "Check out discarded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            catch (ServerException ex)
                           when (ex.Message == "You cannot discard check out because there is no checked in version of the document. Please delete this document instead.")
                            {
                                msg = "You cannot discard the check out because there is no checked in version of " +
                                    firstListItemFile.Name + ". Please delete " + firstListItemFile.Name + " instead.";

                                SharpShellHelper.Log(msg);
                                _ = MessageBox.Show(msg, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        //refresh explorer window
                        Win32Helper.RefreshExplorerWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an absolute URL with the GetListItemFromUrl_old extension, then in one
        /// ExecuteQuery loads the file or folder with its field values, the parent list's field
        /// definitions (used by UpdateSingleItem) and the default view URL (used by
        /// lbDocLib_Click). The calls on m_ctx in the closing workers go to a ClientContext
        /// extension of the same name, not to this method.
        /// </summary>
        public ListItem GetListItemFromUrl(ClientContext cc, string AbsoluteUrl)
        {
            Microsoft.SharePoint.Client.ListItem item = cc.GetListItemFromUrl_old(AbsoluteUrl);

            if (item.FileSystemObjectType == FileSystemObjectType.File)
            {
                cc.Load(item.File);
                cc.Load(item.File.ListItemAllFields);
            }
            else
            {
                cc.Load(item.Folder);
                cc.Load(item.Folder.ListItemAllFields);
            }
            cc.Load(item.ParentList.Fields);
            cc.Load(item.ParentList, l => l.DefaultViewUrl);

            cc.ExecuteQuery();

            return item;
        }

        /// <summary>
        /// A false Save keeps the dialog open with the edits still recorded; only a true one sets
        /// OK and closes. Save catches its own errors, so the catch here logs and rethrows anything
        /// raised outside it.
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
                SharpShellHelper.Error(ex.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Apply is disabled after a successful save and enabled again by the next field edit;
        /// after a failure it stays enabled for another try. DialogResult None keeps the dialog
        /// open either way.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                btnApply.Enabled = false;
            }
            DialogResult = DialogResult.None;
        }

        /// <summary>
        /// The form closes right after this flag is set, so FormClosing sees it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            WasCancelClicked = true;
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Loads the list and the site URL, then shows the first resolved item only; what the user
        /// edits there is later written to every selected item.
        /// </summary>
        public void LoadFirstItemInUI()
        {
            m_ctx.Load(m_List);
            m_ctx.Load(m_ctx.Site, x => x.Url);
            m_ctx.ExecuteQuery();

            lbDocLib.Text = m_List.Title;

            panel1.Controls.Clear();

            bool TryEditForm = true;

            Microsoft.SharePoint.Client.ListItem firstListItem = sp_SelectedFilesListItems.First();
            // When the user cannot edit the first item, or the list does not force checkout,
            // TryEditForm stays true and the control is enabled; UpdateSingleItem checks the edit
            // permission again per item before writing.
            bool UserHasEditPemrissionsOnFirstItem = firstListItem.DoesUserHavePermissions(PermissionKind.EditListItems);
            m_ctx.Load(firstListItem.FileSystemObjectType == FileSystemObjectType.File ? firstListItem.File.ListItemAllFields : firstListItem.Folder.ListItemAllFields);
            m_ctx.ExecuteQuery();

            if (UserHasEditPemrissionsOnFirstItem && m_List.ForceCheckout)
            {
                // Only informs; the checkout offer below does not run because the file is not
                // checked in, and the control ends up disabled.
                if (firstListItem.File.IsCheckedOutButNotByMe())
                {
                    MessageBox.Show(firstListItem.File.Name + " cannot be checked out as it is currently checked out by " + firstListItem.File.CheckedOutByUser.Title + ".", "Check Out", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                if (firstListItem.File.IsCheckedIn())
                {
                    // Setting WasCheckedOut after a checkout makes FormClosing offer check-in or
                    // discard later.
                    if (DialogResult.Yes == MessageBox.Show("This list requires items to be checked out in order to be edited. Do you wish to check this file out?", "Check Out Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        firstListItem.File.CheckOut();
                        m_ctx.Load(firstListItem.File);
                        m_ctx.Load(firstListItem.File.CheckedOutByUser);
                        m_ctx.ExecuteQuery();
                        WasCheckedOut = true;
                    }
                }
                // refresh list item Data

                firstListItem.File.ListItemAllFields.RefreshLoad();
                // Brings back the refreshed field values and checkout state before the control and
                // the checked-out-by-me test read them.
                m_ctx.ExecuteQuery();

                // Check if Checked out by me after attempting a checkout
                TryEditForm = firstListItem.File.IsCheckedOutbyMe();
            }
            m_SPListItemControl = new SPListItemControl(firstListItem)
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };

            m_SPListItemControl.OnFieldChanged += M_SPListItemControl_OnFieldChanged;

            // A disabled control still shows the values but takes no edits, so nothing reaches
            // m_fieldstoupdate.
            m_SPListItemControl.Enabled = TryEditForm;

            panel1.Controls.Add(m_SPListItemControl);
        }

        private void M_SPListItemControl_OnFieldChanged(object sender, ChangedEventArgs e)
        {
            // Keeps only the latest value per internal name: editing a field twice stores the
            // second value. Every change enables Apply and marks the dialog as changed.
            if (m_fieldstoupdate.Keys.Contains(e.FieldInternalName))
            {
                // Update field
                m_fieldstoupdate[e.FieldInternalName] = e.FieldValue;
            }
            else
            {
                // Add Field
                m_fieldstoupdate.Add(e.FieldInternalName, e.FieldValue);
            }
            HasChanged = true;
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Returns true when nothing was edited or after every recorded value was written; returns
        /// false when validation fails, CheckandWarnLotsofFilesSelected declines or an exception
        /// occurs, and in those cases the recorded edits and HasChanged are kept for another
        /// attempt.
        /// </summary>
        public bool Save()
        {
            bool ok = false;
            try
            {
                if (ValidateChildren())
                {
                    if (HasChanged)
                    {
                        if (CheckandWarnLotsofFilesSelected(m_IsMultiSelected, m_IsOverSize))
                        {
                            UpdateFiles();
                            ok = true;
                            HasChanged = false;
                        }

                        // Clear the change dictionary
                        if (ok)
                        {
                            m_fieldstoupdate?.Clear();
                        }
                    }
                    else
                    {
                        ok = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error from UpdateSingleItem arrives here after its own message box, so one
                // failure can show two messages.
                SharpShellHelper.Error(ResourceStrings.ERROR_OK_BUTTON_PUSHED, ex);
                _ = MessageBox.Show("There was an error while attemping to save", ResourceStrings.ERROR_TEXT, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ok;
        }

        /// <summary>
        /// Writes the recorded values to each resolved item in turn; with no recorded values it
        /// does nothing and makes no server call.
        /// </summary>
        public void UpdateFiles()
        {
            if (m_fieldstoupdate.Count > 0)
            {
                // A working copy, so removing handled entries never changes
                // sp_SelectedFilesListItems.
                List<Microsoft.SharePoint.Client.ListItem> totallistitems = sp_SelectedFilesListItems.ToList();
                bool YesToAll = false;
                bool NoToAll = false;

                // i-- and i++ cancel out, so i stays 0: each pass handles the head of the copy and
                // RemoveAt drops it, and the loop ends once the copy is empty. With three items,
                // the passes handle the original items 0, 1 and 2 in that order.
                for (int i = 0; i < totallistitems.Count; i--, i++)
                {
                    Microsoft.SharePoint.Client.ListItem tempListItem = totallistitems[i];
                    bool AllowUpdate = true;

                    // With forced checkout an item is written only if the current user holds its
                    // checkout after the optional checkout below; otherwise it is left unchanged.
                    if (m_List.ForceCheckout)
                    {
                        // The prompt is offered only for files with no checkout at all; a file
                        // already checked out by the user goes straight to the reload, and one
                        // held by another user fails the test after it.
                        if (tempListItem.File.CheckOutType == CheckOutType.None && !tempListItem.File.IsCheckedOutButNotByMe())
                        {
                            // Finds the local path by matching each stored URL's unescaped path
                            // with the file's server-relative URL, ignoring case; a key whose path
                            // is /sites/a/Shared%20Documents/x.docx compares as /sites/a/Shared
                            // Documents/x.docx. Without a match the server-relative URL is shown.
                            string localFile = urltofile.FirstOrDefault(kv => string.Equals(Uri.UnescapeDataString(new Uri(kv.Key).AbsolutePath), tempListItem.File.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)).Value
                                ?? tempListItem.File.ServerRelativeUrl;
                            using (FileCheckOutOptionsMetroForm fcooForm = new FileCheckOutOptionsMetroForm(localFile))
                            {
                                // Once Yes to All or No to All was chosen, no more prompts appear
                                // and result stays No, so the flags alone decide for the remaining
                                // files.
                                ButtonOptions result = ButtonOptions.No;
                                if (!(YesToAll || NoToAll))
                                {
                                    result = fcooForm.ShowDialog();
                                    YesToAll = result == ButtonOptions.YesAll;
                                    NoToAll = result == ButtonOptions.NOAll;
                                }

                                // Yes to All checks out every later file, No to All none; a plain
                                // No leaves this file unchanged.
                                if ((result == ButtonOptions.Yes || YesToAll) && !NoToAll)
                                {
                                    tempListItem.File.CheckOut();
                                    m_ctx.ExecuteQuery();
                                    WasCheckedOut = true;
                                }
                            }
                        }

                        // Reload the Checkout Stus - Updates the AllowUpdate
                        tempListItem.File.Context.Load(tempListItem.File, f => f.CheckOutType);
                        tempListItem.File.ListItemAllFields.RefreshLoad();
                        // Reloads CheckOutType and the field values so the checked-out-by-me test
                        // and the later write see the current server state.
                        m_ctx.ExecuteQuery();

                        AllowUpdate = tempListItem.File.IsCheckedOutbyMe();
                    }

                    if (AllowUpdate)
                    {
                        // If the fdorce checkout was true and checking out could be completed without stopping or the file has already been checked out then update item
                        UpdateSingleItem(tempListItem);

                        // Reloads the item after the write so its loaded values match the server.
                        tempListItem.RefreshLoad();
                        m_ctx.ExecuteQuery();
                    }
                    totallistitems.RemoveAt(i);
                }
                // The loop only ends with the copy empty, so the dictionary is cleared here; Save
                // clears it again after a normal return.
                if (totallistitems.Count == 0)
                {
                    // In case there were issues - Still clear dictionary
                    m_fieldstoupdate?.Clear();
                }
            }
        }

        /// <summary>
        /// Does nothing without edit permission on the item. Otherwise each recorded field the item
        /// has is set, and the item is updated in its own query even when no recorded field
        /// applied.
        /// </summary>
        private void UpdateSingleItem(Microsoft.SharePoint.Client.ListItem item)
        {
            if (item.DoesUserHavePermissions(PermissionKind.EditListItems))
            {
                if (m_fieldstoupdate != null && m_fieldstoupdate.Count > 0)
                {
                    foreach (KeyValuePair<string, object> kp in m_fieldstoupdate)
                    {
                        if (item.ContainsField(kp.Key))
                        {
                            // Field definitions come from m_List, loaded with the first item;
                            // First throws if that list has no field with this internal name.
                            Field field = m_List.Fields.First(f => f.InternalName == kp.Key);
                            // Managed-metadata fields take their value through the taxonomy API;
                            // the as casts turn a value of any other type into null.
                            if ((field.TypeAsString == "TaxonomyFieldType") || (field.TypeAsString == "TaxonomyFieldTypeMulti"))
                            {
                                TaxonomyField tf = m_ctx.CastTo<TaxonomyField>(field);
                                if (tf.AllowMultipleValues)
                                {
                                    TaxonomyFieldValueCollection col = kp.Value as TaxonomyFieldValueCollection;
                                    tf.SetFieldValueByValueCollection(item, col);
                                }
                                else
                                {
                                    TaxonomyFieldValue val = kp.Value as TaxonomyFieldValue;
                                    tf.SetFieldValueByValue(item, val);
                                }
                            }
                            else
                            {
                                // Other field types take the stored value as the edit control
                                // supplied it.
                                item[kp.Key] = kp.Value;
                            }
                        }
                    }
                }
                try
                {
                    item.Update();
                    m_ctx.ExecuteQuery();
                }
                catch (ServerException ex)
                {
                    // A server error is logged and shown, then rethrown so UpdateFiles stops and
                    // the remaining items are not written.
                    SharpShellHelper.Error(string.Format(ResourceStrings.ERROR_UPDATING_ITEM, item.File.Name), ex);
                    _ = MessageBox.Show("There was an unexpected error when trying to update " + item.File.Name + "- " + ex.Message, "Unexpected error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw;
                }
            }
        }

        /// <summary>
        /// Site.Url comes from LoadFirstItemInUI and DefaultViewUrl from GetListItemFromUrl, both
        /// loaded while the constructor ran.
        /// </summary>
        private void lbDocLib_Click(object sender, EventArgs e)
        {
            // Opens the library's default view by joining the host and the server-relative view URL.
            ControlHelper.LaunchURLProcess(HostUtils.GetSPHost(new Uri(m_ctx.Site.Url)) + m_List.DefaultViewUrl);
        }

        /// <summary>
        /// components stays null because InitializeComponent never assigns it; the null check
        /// covers that.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemMetadataMetroForm));
            this.lbDocLib = new MetroFramework.Controls.MetroLink();
            this.label2 = new MetroFramework.Controls.MetroLabel();
            this.btnOK = new MetroFramework.Controls.MetroButton();
            this.btnCancel = new MetroFramework.Controls.MetroButton();
            this.btnApply = new MetroFramework.Controls.MetroButton();
            this.panel1 = new MetroFramework.Controls.MetroPanel();
            this.SuspendLayout();
            //
            // lbDocLib
            //
            this.lbDocLib.AutoSize = true;
            this.lbDocLib.Location = new System.Drawing.Point(152, 60);
            this.lbDocLib.Name = "lbDocLib";
            this.lbDocLib.Size = new System.Drawing.Size(401, 23);
            this.lbDocLib.TabIndex = 28;
            this.lbDocLib.Text = "lbDocLib";
            this.lbDocLib.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbDocLib.UseSelectable = true;
            this.lbDocLib.Click += new System.EventHandler(this.lbDocLib_Click);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(114, 19);
            this.label2.TabIndex = 27;
            this.label2.Text = "Document Library";
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.CausesValidation = false;
            this.btnOK.Location = new System.Drawing.Point(478, 592);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 30;
            this.btnOK.Text = "OK";
            this.btnOK.UseSelectable = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.CausesValidation = false;
            this.btnCancel.Location = new System.Drawing.Point(316, 592);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 31;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseSelectable = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // btnApply
            //
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.CausesValidation = false;
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(397, 592);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 32;
            this.btnApply.Text = "Apply";
            this.btnApply.UseSelectable = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            //
            // panel1
            //
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.HorizontalScrollbarBarColor = true;
            this.panel1.HorizontalScrollbarHighlightOnWheel = false;
            this.panel1.HorizontalScrollbarSize = 10;
            this.panel1.Location = new System.Drawing.Point(0, 94);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(563, 490);
            this.panel1.TabIndex = 33;
            this.panel1.VerticalScrollbarBarColor = true;
            this.panel1.VerticalScrollbarHighlightOnWheel = false;
            this.panel1.VerticalScrollbarSize = 10;
            //
            // ItemMetadataForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = MetroFramework.Forms.MetroFormBorderStyle.FixedSingle;
            this.ClientSize = new System.Drawing.Size(565, 638);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lbDocLib);
            this.Controls.Add(this.label2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ItemMetadataForm";
            this.Text = "Item Metadata";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroLink lbDocLib;
        private MetroFramework.Controls.MetroLabel label2;
        private MetroFramework.Controls.MetroButton btnOK;
        private MetroFramework.Controls.MetroButton btnCancel;
        private MetroFramework.Controls.MetroButton btnApply;
        private System.ComponentModel.IContainer components;
        private MetroFramework.Controls.MetroPanel panel1;

        #endregion Windows Form Designer generated code
    }
}
