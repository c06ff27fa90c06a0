/*
 * Shows an item's workflow history as a details list with one row per history entry. OK and Close
 * end the dialog through their preset DialogResult values of OK and Cancel. The constructor adds
 * rows in the order the caller's list gives, with no sorting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanmeRix.Common.SharePoint.Client;
using MetroFramework.Controls;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.Metro
{
	/// <summary>
	/// Lists an item's workflow events, one row each.
	/// </summary>
	public class ItemWorkflowHistoryMetroForm : BaseMetroForm
	{

		private IContainer components = null;

		private MetroButton btnOK;

		private MetroButton btnCancel;

		private ListView lvlView;

		private ColumnHeader chDate;

		private ColumnHeader cbUser;

		private ColumnHeader cbEvent;

		private ColumnHeader cbDesc;

		private ColumnHeader cbWFName;

		private ColumnHeader cbOutcome;

		public ItemWorkflowHistoryMetroForm(List<WFHistoryItem> history)
		{
			InitializeComponent();
			// Replaces the resource icon set in InitializeComponent, so it must follow that call.
			Icon = O365Helper.IsSPorSPO();
			// An empty list leaves the view with headers only.
			foreach (WFHistoryItem h in history)
			{
				lvlView.Items.Add(new ListViewItem(new[] { h.Occured, h.UserID, h.WFName, h.EventType, h.Outcome, h.Description }));
			}
		}

	    protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		

	    /// <summary>
	    /// The DisplayIndex values show Workflow before User. Subitems must still follow index
	    /// order: Date, User, Workflow, Event, Outcome, Description.
	    /// </summary>
	    private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ItemWorkflowHistoryMetroForm));
			this.lvlView = new ListView();
			this.chDate = new ColumnHeader();
			this.cbUser = new ColumnHeader();
			this.cbWFName = new ColumnHeader();
			this.cbEvent = new ColumnHeader();
			this.cbOutcome = new ColumnHeader();
			this.cbDesc = new ColumnHeader();
			this.btnCancel = new MetroButton();
			this.btnOK = new MetroButton();
			base.SuspendLayout();
			this.lvlView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvlView.Columns.AddRange(new ColumnHeader[] { this.chDate, this.cbUser, this.cbWFName, this.cbEvent, this.cbOutcome, this.cbDesc });
			this.lvlView.Location = new Point(12, 63);
			this.lvlView.Name = "lvlView";
			this.lvlView.Size = new Size(922, 314);
			this.lvlView.TabIndex = 3;
			this.lvlView.UseCompatibleStateImageBehavior = false;
			this.lvlView.View = View.Details;
			this.chDate.Text = "Date";
			this.chDate.Width = 80;
			this.cbUser.DisplayIndex = 2;
			this.cbUser.Text = "User";
			this.cbUser.Width = 106;
			this.cbWFName.DisplayIndex = 1;
			this.cbWFName.Text = "Workflow";
			this.cbWFName.Width = 108;
			this.cbEvent.Text = "Event";
			this.cbEvent.Width = 89;
			this.cbOutcome.Text = "Outcome";
			this.cbOutcome.Width = 86;
			this.cbDesc.Text = "Description";
			this.cbDesc.Width = 447;
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(773, 391);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Close";
			this.btnCancel.UseSelectable = true;
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(854, 391);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.UseSelectable = true;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(943, 426);
			base.Controls.Add(this.lvlView);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "ItemWorkflowHistoryMetroForm";
			this.Text = "Workflow History";
			base.ResumeLayout(false);
		}
	}
}
