/*
 * Shows a dialog for granting SharePoint permission levels. Construction loads the site's users
 * and groups and its non-hidden role definitions through the given client context, listing the
 * users and groups in a list box and the roles as check boxes. On OK the selection is checked,
 * then each selected principal is paired with each checked role in PermissionsToAdd, which the
 * caller reads once the form closes. Cancel empties the lists and closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SELVARIA.Shell.SP.SPContextMenu.Helpers;

using LanmeRix.Common.SharePoint.Client;
using Microsoft.SharePoint.Client;

namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    public partial class AddPeopleForm : BaseForm
    {
        /// <summary>
        /// Disposed together with the form, so the caller must not dispose the context it passed
        /// in.
        /// </summary>
        private ClientContext m_ctx;
        /// <summary>
        /// The list box gets its own array copy of these principals, so clearing this list later
        /// leaves the shown items in place.
        /// </summary>
        private IList<Principal> PrincipalList;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Starts empty and is only appended to. Each entry holds the principal's Id and Title with
        /// the role's Id and Name.
        /// </summary>
        public IList<PermissionSet> PermissionsToAdd = new List<PermissionSet>();

        /// <summary>
        /// Private so the form can only be built with a client context; the public constructor
        /// chains here to run the base setup first.
        /// </summary>
        private AddPeopleForm() // prevent default constructor
            : base()
        {

        }
        public AddPeopleForm(ClientContext ctx) : this()
        {

            InitializeComponent();
            // Runs after InitializeComponent, so this icon replaces the one the designer sets.
            this.Icon = O365Helper.IsSPorSPO();
            AddPeopleForm_Init(ctx);


            SELVARIA.Shell.SP.SPContextMenu.Helpers.SharpShellHelper.Debug("AppPeopleForm loaded");
        }

        /// <summary>
        /// Lists the site's users and groups, and one check box per role definition that is not
        /// hidden, holding the definition in its Tag. The context stays the caller's, so it is not
        /// kept in m_ctx.
        /// </summary>
        private void AddPeopleForm_Init(ClientContext ctx)
        {
            PrincipalList = ClientContextUtils.GetAllPrincipals(ctx);
            // nameof yields "Title", so each principal is shown by its Title rather than by
            // ToString.
            lbUsersandGroups.DisplayMember = nameof(Principal.Title);
            lbUsersandGroups.Items.AddRange(PrincipalList.ToArray());
            // The client object model defers loading, so Hidden and Name are only readable after
            // ExecuteQuery sends this request.
            ctx.Load(ctx.Web.RoleDefinitions);
            ctx.ExecuteQuery();
            foreach (RoleDefinition rd in ctx.Web.RoleDefinitions.Where(r => !r.Hidden))
            {
                // CausesValidation is false so that moving focus from OK onto a check box does not
                // raise OK's Validating checks.
                flpRoles.Controls.Add(new CheckBox { Text = rd.Name, Tag = rd, AutoSize = true, CausesValidation = false });
            }
        }

        /// <summary>
        /// Grants every checked role to every selected user or group, then closes with OK. The
        /// checks of btnOK_Validating run first, as leaving OK is not what closes the form.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Cancel starts false and is set to true only when a check fails.
            CancelEventArgs check = new CancelEventArgs();
            btnOK_Validating(btnOK, check);
            if (check.Cancel)
                return;
            // Every selected principal is paired with every checked role. For example, 2
            // principals and 3 checked roles add 6 entries.
            foreach (Principal p in lbUsersandGroups.SelectedItems)
            {
                foreach (CheckBox cb in flpRoles.Controls.OfType<CheckBox>().Where(c => c.Checked))
                {
                    RoleDefinition rd = (RoleDefinition)cb.Tag;
                    PermissionsToAdd.Add(new PermissionSet(p.Id, p.Title, rd.Id, rd.Name));
                }
            }
            // A DialogResult other than None closes a modally shown form with that result.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs when focus leaves OK; cancelling keeps focus on the button and stops the dialog
        /// from closing.
        /// </summary>
        private void btnOK_Validating(object sender, CancelEventArgs e)
        {
            // If a check throws, the exception goes to ExceptionHelper and Cancel stays unset, so
            // OK goes on to add permissions.
            try
            {
                // The principal check comes first, so only one message is shown even when both
                // lists are empty.
                if (lbUsersandGroups.SelectedItems.Count == 0)
                {
                    MessageBox.Show(ResourceStrings.MUSTHAVE_ONE_PRINCIPAL, ResourceStrings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // The count is zero when no role check box is ticked.
                    if (flpRoles.Controls.OfType<CheckBox>().Where(cb => cb.Checked).ToList().Count == 0)
                    {
                        MessageBox.Show(ResourceStrings.MUSTHAVE_ONE_ROLE, ResourceStrings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Clears both lists so a caller reading them after the dialog closes sees nothing to
        /// grant.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            PermissionsToAdd.Clear();
            PrincipalList.Clear();
            // btnCancel's designer DialogResult is Cancel, so a modal caller sees Cancel here.
            this.Close(); // just cancel
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The context is disposed only on an explicit dispose, never from a finalizer.
            if (disposing && (m_ctx != null))
            {
                m_ctx.Dispose();
            }
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddPeopleForm));
            lbUsersandGroups = new ListBox();
            btnCancel = new Button();
            btnOK = new Button();
            lbPrincipalText = new Label();
            pictureBox1 = new PictureBox();
            lbheader = new Label();
            flpRoles = new FlowLayoutPanel();
            panel1 = new Panel();
            lbRoleDesc = new Label();
            lbRoleTitle = new Label();
            lbPrincipalDesc = new Label();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // lbUsersandGroups
            // 
            lbUsersandGroups.CausesValidation = false;
            lbUsersandGroups.FormattingEnabled = true;
            lbUsersandGroups.Location = new System.Drawing.Point(30, 97);
            lbUsersandGroups.Name = "lbUsersandGroups";
            lbUsersandGroups.SelectionMode = SelectionMode.MultiSimple;
            lbUsersandGroups.Size = new System.Drawing.Size(690, 147);
            lbUsersandGroups.TabIndex = 1;
            // 
            // btnCancel
            // 
            btnCancel.CausesValidation = false;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(609, 526);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Close";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(690, 526);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 3;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            btnOK.Validating += btnOK_Validating;
            // 
            // lbPrincipalText
            // 
            lbPrincipalText.BackColor = System.Drawing.SystemColors.ControlLight;
            lbPrincipalText.CausesValidation = false;
            lbPrincipalText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbPrincipalText.ForeColor = System.Drawing.SystemColors.GrayText;
            lbPrincipalText.Location = new System.Drawing.Point(15, 50);
            lbPrincipalText.Name = "lbPrincipalText";
            lbPrincipalText.Size = new System.Drawing.Size(720, 17);
            lbPrincipalText.TabIndex = 0;
            lbPrincipalText.Text = "Choose users or groups to add";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.AddIcon;
            pictureBox1.Location = new System.Drawing.Point(30, 20);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(32, 32);
            pictureBox1.TabIndex = 6;
            pictureBox1.TabStop = false;
            // 
            // lbheader
            // 
            lbheader.AutoSize = true;
            lbheader.BackColor = System.Drawing.Color.White;
            lbheader.CausesValidation = false;
            lbheader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbheader.Location = new System.Drawing.Point(70, 27);
            lbheader.Name = "lbheader";
            lbheader.Size = new System.Drawing.Size(215, 18);
            lbheader.TabIndex = 0;
            lbheader.Text = "Choose users or groups to add";
            // 
            // flpRoles
            // 
            flpRoles.AutoScroll = true;
            flpRoles.BorderStyle = BorderStyle.FixedSingle;
            flpRoles.CausesValidation = false;
            flpRoles.FlowDirection = FlowDirection.TopDown;
            flpRoles.Location = new System.Drawing.Point(30, 313);
            flpRoles.Name = "flpRoles";
            flpRoles.Size = new System.Drawing.Size(690, 180);
            flpRoles.TabIndex = 2;
            flpRoles.TabStop = true;
            flpRoles.WrapContents = false;
            // 
            // panel1
            // 
            panel1.AutoScroll = true;
            panel1.AutoSize = true;
            panel1.BackColor = System.Drawing.Color.White;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.CausesValidation = false;
            panel1.Controls.Add(lbPrincipalText);
            panel1.Controls.Add(lbRoleDesc);
            panel1.Controls.Add(lbRoleTitle);
            panel1.Controls.Add(lbPrincipalDesc);
            panel1.Controls.Add(flpRoles);
            panel1.Controls.Add(lbUsersandGroups);
            panel1.Location = new System.Drawing.Point(15, 10);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(750, 510);
            panel1.TabIndex = 9;
            // 
            // lbRoleDesc
            // 
            lbRoleDesc.CausesValidation = false;
            lbRoleDesc.Location = new System.Drawing.Point(30, 283);
            lbRoleDesc.Name = "lbRoleDesc";
            lbRoleDesc.Size = new System.Drawing.Size(650, 30);
            lbRoleDesc.TabIndex = 0;
            lbRoleDesc.Text = "Choose the permissions you want these users or groups to have. You can add users or groups individually and grant them a specific permission level.";
            // 
            // lbRoleTitle
            // 
            lbRoleTitle.BackColor = System.Drawing.SystemColors.ControlLight;
            lbRoleTitle.CausesValidation = false;
            lbRoleTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lbRoleTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            lbRoleTitle.Location = new System.Drawing.Point(15, 260);
            lbRoleTitle.Name = "lbRoleTitle";
            lbRoleTitle.Size = new System.Drawing.Size(720, 17);
            lbRoleTitle.TabIndex = 0;
            lbRoleTitle.Text = "Give user or group permission directly";
            // 
            // lbPrincipalDesc
            // 
            lbPrincipalDesc.AutoSize = true;
            lbPrincipalDesc.CausesValidation = false;
            lbPrincipalDesc.Location = new System.Drawing.Point(30, 70);
            lbPrincipalDesc.Name = "lbPrincipalDesc";
            lbPrincipalDesc.Size = new System.Drawing.Size(153, 13);
            lbPrincipalDesc.TabIndex = 0;
            lbPrincipalDesc.Text = "You can select users or groups";
            // 
            // AddPeopleForm
            // 
            AcceptButton = btnOK;
            AccessibleDescription = "Allows manipulation of SharePoint permissions for a file";
            AccessibleName = "SharePoint Permissions for a file";
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            CausesValidation = false;
            ClientSize = new System.Drawing.Size(784, 561);
            Controls.Add(lbheader);
            Controls.Add(pictureBox1);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "AddPeopleForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Add Permissions";
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        /// <summary>
        /// MultiSimple selection lets each click toggle one principal, so several can be picked
        /// without modifier keys.
        /// </summary>
        private ListBox lbUsersandGroups;
        private Button btnCancel;
        private Button btnOK;
        private Label lbPrincipalText;
        private PictureBox pictureBox1;
        private Label lbheader;
        /// <summary>
        /// Filled at run time. TopDown flow without wrapping stacks the role boxes in one scrolling
        /// column.
        /// </summary>
        private FlowLayoutPanel flpRoles;
        private Panel panel1;
        private Label lbRoleDesc;
        private Label lbRoleTitle;
        private Label lbPrincipalDesc;
    }
}
