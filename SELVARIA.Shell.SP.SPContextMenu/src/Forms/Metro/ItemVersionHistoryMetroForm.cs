/*
 * Shows a document's version history as a details list, with the current version in bold and a
 * View link embedded in each row's last column. The constructor sorts and reverses the caller's
 * list, adds one row per version, and then attaches links by row index, so rows must exist before
 * links are added. Each version record is stored in its row's Tag. The selection handler reads it
 * back into SelectedItem, fills the detail labels and enables Revert only when reverting was
 * allowed at construction. The Revert handler then reads SelectedItem, asks for confirmation,
 * records the label and closes with Retry if validation passes.
 */
using LanmeRix.Common.Controls;
using LanmeRix.Common.Helpers;
using LanmeRix.Common.SharePoint.Client;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;
using MetroFramework.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
    /// <summary>
    /// Dialog listing a document's versions. A confirmed revert stores the chosen label in
    /// VersionLabelToRevertTo and closes with DialogResult.Retry. OK and Close return OK and
    /// Cancel.
    /// </summary>
    public class ItemVersionHistoryMetroForm : BaseMetroForm
    {
        /// <summary>
        /// Null until a revert is confirmed, because it is assigned only in the Revert handler.
        /// </summary>
        public string VersionLabelToRevertTo;
        /// <summary>
        /// Set by the selection handler from the row's Tag and read by the Revert handler. It is
        /// not cleared when the selection is removed, so it keeps the last row chosen.
        /// </summary>
        private ListItemVersionHistory SelectedItem;
        /// <summary>
        /// Throws ArgumentException for a null or empty filename or a null list. The caller's list
        /// is sorted and reversed in place.
        /// </summary>
        public ItemVersionHistoryMetroForm(string filename, bool CanRevert, List<ListItemVersionHistory> LIVHL)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("filename");
            }
            if (LIVHL == null)
            {
                throw new ArgumentException("LIVHL");
            }
            
            m_filename = filename;
            m_CanRevert = CanRevert;

            InitializeComponent();

            // Replaces the icon loaded from resources in InitializeComponent, so this must run
            // after that call.
            Icon = O365Helper.IsSPorSPO();
            // The designer sets LargeIcon. Details is needed to show the columns and the embedded
            // View links.
            listView1.View = View.Details;


            //Add Version History to ListViewBox
            LIVHL.Sort(new ListItemVersionHistoryComparer());
            // Reversing after the sort lists versions in the opposite of the comparer's order.
            LIVHL.Reverse();
            foreach (ListItemVersionHistory LIVH in LIVHL)
            {
                // Built from the current culture's short date and time patterns, e.g. "M/d/yyyy
                // h:mm tt".
                string format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " +
                                CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // The last, empty subitem reserves the Link column cell that the embedded
                // LinkLabel covers.
                var li = new ListViewItem(new[] { LIVH.VersionLabel, LIVH.Modified.ToString(format), LIVH.Modifiedby, LIVH.Comments, "" });
                if (LIVH.IsCurrentVersion)
                {
                    li.Font = new Font(li.Font, FontStyle.Bold);
                    // If more than one entry is marked current, the last one listed is kept.
                    m_CurrentVersion = LIVH;
                }
                // The selection handler and the link loop read the record back from Tag.
                li.Tag = LIVH;
                listView1.Items.Add(li);
            }
            //Now Add a link for the View link
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                var ListItemVH = listView1.Items[i].Tag as ListItemVersionHistory;
                if (ListItemVH != null)
                {
                    var viewLink = new LinkLabel { Text = ResourceStrings.VIEW_TEXT };
                    string uri = ListItemVH.Url.AbsoluteUri;
                    // The version's absolute URI is stored as the link data passed to the shared
                    // click handler.
                    viewLink.Links.Add(0, ListItemVH.Url.AbsoluteUri.Length, uri);
                    // Column 4 is the Link column. Row i matches because rows were added in list
                    // order.
                    listView1.AddEmbeddedControl(viewLink, 4, i);
                    viewLink.LinkClicked += ControlHelper.lbDocLib_LinkClicked;
                }
            }

            // Clear the Info Labels
            lbID.Text = "";
            lbmod.Text = "";
            lbmodby.Text = "";
            lbcomments.Text = "";
        }

        /// <summary>
        /// MultiSelect is off, so SelectedItems[0] is the only selection.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also fires when a selection is removed, with zero items selected, and that case
            // disables Revert.
            if (listView1.SelectedItems.Count > 0)
            {

                string format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " +
                                CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                //Bind Details
                SelectedItem = listView1.SelectedItems[0].Tag as ListItemVersionHistory;
                // A row whose Tag is not a version record leaves the labels and the Revert button
                // as they were. With m_CanRevert false, the button stays disabled whatever is
                // selected.
                if (SelectedItem != null)
                {
                    lbID.Text = SelectedItem.ID;
                    lbmod.Text = SelectedItem.Modified.ToString(format);
                    lbmodby.Text = SelectedItem.Modifiedby;
                    lbcomments.Text = SelectedItem.Comments;
                    //Enable Revert Button
                    btnRevert.Enabled = m_CanRevert;
                }
            }
            else
            {
                // The labels keep the last selection's details; only the button is reset.
                btnRevert.Enabled = false;
            }
        }

        private readonly string m_filename;
        /// <summary>
        /// Fixed at construction and decides whether a selection may enable Revert.
        /// </summary>
        private readonly bool m_CanRevert;
        /// <summary>
        /// Starts as the entry marked current and is replaced by the chosen version when a revert
        /// is confirmed.
        /// </summary>
        private ListItemVersionHistory m_CurrentVersion;

        

        

        private void btnRevert_Click(object sender, EventArgs e)
        {
            // With no row selected, this shows a notice and leaves the dialog open with its result
            // unchanged.
            if (listView1.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select a version to revert the file to.", ResourceStrings.STRING_VERSIONREVERT, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // SelectedItem was set by the selection handler when this row was chosen.
            if (MessageBox.Show("Are you sure you wish to revert " + m_filename + " to the selected version of "
                + SelectedItem.VersionLabel + "?", ResourceStrings.STRING_VERSIONREVERT, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Both fields are set before validation, so they keep the choice even when
                // validation fails and the dialog stays open.
                VersionLabelToRevertTo = SelectedItem.VersionLabel;
                m_CurrentVersion = SelectedItem;
                
                // Retry tells the caller to revert and closes the dialog. None keeps it open when
                // validation fails.
                DialogResult = Validate() ? DialogResult.Retry : DialogResult.None;
            }
        }

        /// <summary>
        /// Disposes the designer container, if one was created, before the base form's cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The list starts in LargeIcon view with MultiSelect off. OK and Close skip validation and
        /// close through their preset DialogResult. Revert has no preset result and starts
        /// disabled.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ItemVersionHistoryMetroForm));
            this.listView1 = new ListViewEx();
            this.chVersionLabel = new ColumnHeader();
            this.chModified = new ColumnHeader();
            this.chModifiedby = new ColumnHeader();
            this.chComments = new ColumnHeader();
            this.clLink = new ColumnHeader();
            this.btnRevert = new MetroButton();
            this.lbcomments = new MetroLabel();
            this.label5 = new MetroLabel();
            this.lbmod = new MetroLabel();
            this.label7 = new MetroLabel();
            this.lbmodby = new MetroLabel();
            this.label3 = new MetroLabel();
            this.lbID = new MetroLabel();
            this.label1 = new MetroLabel();
            this.btnCancel = new MetroButton();
            this.btnOK = new MetroButton();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.Columns.AddRange(new ColumnHeader[] { this.chVersionLabel, this.chModified, this.chModifiedby, this.chComments, this.clLink });
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new Point(13, 63);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(629, 401);
            this.listView1.TabIndex = 13;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.LargeIcon;
            this.listView1.SelectedIndexChanged += new EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // chVersionLabel
            // 
            this.chVersionLabel.Text = "Version";
            this.chVersionLabel.Width = 69;
            // 
            // chModified
            // 
            this.chModified.Text = "Modified";
            this.chModified.Width = 130;
            // 
            // chModifiedby
            // 
            this.chModifiedby.Text = "Modified By";
            this.chModifiedby.Width = 146;
            // 
            // chComments
            // 
            this.chComments.Text = "Comments";
            this.chComments.Width = 218;
            // 
            // clLink
            // 
            this.clLink.Text = "Link";
            // 
            // btnRevert
            // 
            this.btnRevert.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRevert.Enabled = false;
            this.btnRevert.Location = new Point(405, 535);
            this.btnRevert.Name = "btnRevert";
            this.btnRevert.Size = new Size(75, 23);
            this.btnRevert.TabIndex = 12;
            this.btnRevert.Text = "Revert";
            this.btnRevert.UseSelectable = true;
            this.btnRevert.Click += new EventHandler(this.btnRevert_Click);
            // 
            // lbcomments
            // 
            this.lbcomments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lbcomments.AutoSize = true;
            this.lbcomments.Location = new Point(102, 545);
            this.lbcomments.Name = "lbcomments";
            this.lbcomments.Size = new Size(44, 19);
            this.lbcomments.TabIndex = 11;
            this.lbcomments.Text = "label4";
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Location = new Point(26, 545);
            this.label5.Name = "label5";
            this.label5.Size = new Size(73, 19);
            this.label5.TabIndex = 10;
            this.label5.Text = "Comments";
            // 
            // lbmod
            // 
            this.lbmod.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lbmod.AutoSize = true;
            this.lbmod.Location = new Point(102, 521);
            this.lbmod.Name = "lbmod";
            this.lbmod.Size = new Size(44, 19);
            this.lbmod.TabIndex = 9;
            this.lbmod.Text = "label6";
            // 
            // label7
            // 
            this.label7.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label7.AutoSize = true;
            this.label7.Location = new Point(26, 521);
            this.label7.Name = "label7";
            this.label7.Size = new Size(59, 19);
            this.label7.TabIndex = 8;
            this.label7.Text = "Modifed";
            // 
            // lbmodby
            // 
            this.lbmodby.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lbmodby.AutoSize = true;
            this.lbmodby.Location = new Point(102, 501);
            this.lbmodby.Name = "lbmodby";
            this.lbmodby.Size = new Size(44, 19);
            this.lbmodby.TabIndex = 7;
            this.lbmodby.Text = "label2";
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(26, 501);
            this.label3.Name = "label3";
            this.label3.Size = new Size(80, 19);
            this.label3.TabIndex = 6;
            this.label3.Text = "Modified By";
            // 
            // lbID
            // 
            this.lbID.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lbID.AutoSize = true;
            this.lbID.Location = new Point(102, 477);
            this.lbID.Name = "lbID";
            this.lbID.Size = new Size(32, 19);
            this.lbID.TabIndex = 5;
            this.lbID.Text = "lbID";
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(26, 477);
            this.label1.Name = "label1";
            this.label1.Size = new Size(21, 19);
            this.label1.TabIndex = 4;
            this.label1.Text = "ID";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(486, 535);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseSelectable = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.CausesValidation = false;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(567, 535);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseSelectable = true;
            // 
            // ItemVersionHistoryMetroForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(654, 576);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnRevert);
            this.Controls.Add(this.lbcomments);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lbmod);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lbmodby);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lbID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ItemVersionHistoryMetroForm";
            this.Text = "Version History";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private IContainer components = null;
        private MetroButton btnOK;
        private MetroButton btnCancel;
        private MetroLabel label1;
        private MetroLabel lbID;
        private MetroLabel lbmodby;
        private MetroLabel label3;
        private MetroLabel lbcomments;
        private MetroLabel label5;
        private MetroLabel lbmod;
        private MetroLabel label7;
        private MetroButton btnRevert;
        /// <summary>
        /// ListViewEx provides AddEmbeddedControl, which the constructor uses to place the View
        /// links.
        /// </summary>
        private ListViewEx listView1;
        private ColumnHeader chVersionLabel;
        private ColumnHeader chModified;
        private ColumnHeader chModifiedby;
        private ColumnHeader chComments;
        /// <summary>
        /// No width is set, so this column keeps the ColumnHeader default.
        /// </summary>
        private ColumnHeader clLink;
    }
}
