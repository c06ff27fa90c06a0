namespace SELVARIA.Shell.SP.SPContextMenu.Forms.WinForms
{
    partial class ItemPermissionsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemPermissionsForm));
            this.btnAdd = new System.Windows.Forms.Button();
            this.lbPermissions = new System.Windows.Forms.ListView();
            this.PrincipalName = new System.Windows.Forms.ColumnHeader();
            this.RoleName = new System.Windows.Forms.ColumnHeader();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.lbDocLib = new System.Windows.Forms.LinkLabel();
            this.lDocLib = new System.Windows.Forms.Label();
            this.lbUnqPerms = new System.Windows.Forms.Label();
            this.cbInheritPerms = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.CausesValidation = false;
            this.btnAdd.Location = new System.Drawing.Point(12, 408);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(110, 23);
            this.btnAdd.TabIndex = 45;
            this.btnAdd.Text = "Add Permissions";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lbPermissions
            // 
            this.lbPermissions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.PrincipalName,
            this.RoleName});
            this.lbPermissions.Location = new System.Drawing.Point(12, 52);
            this.lbPermissions.Name = "lbPermissions";
            this.lbPermissions.Size = new System.Drawing.Size(353, 340);
            this.lbPermissions.SmallImageList = this.imageList2;
            this.lbPermissions.TabIndex = 43;
            this.lbPermissions.UseCompatibleStateImageBehavior = false;
            this.lbPermissions.View = System.Windows.Forms.View.Details;
            this.lbPermissions.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lbPermissions_ColumnClick);
            this.lbPermissions.DoubleClick += new System.EventHandler(this.lbPermissions_DoubleClick);
            this.lbPermissions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lbPermissions_KeyDown);
            // 
            // PrincipalName
            // 
            this.PrincipalName.Text = "Username";
            this.PrincipalName.Width = 130;
            // 
            // RoleName
            // 
            this.RoleName.Text = "Permisson Level";
            this.RoleName.Width = 219;
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.White;
            this.imageList2.Images.SetKeyName(0, "Users.bmp");
            this.imageList2.Images.SetKeyName(1, "User.bmp");
            // 
            // lbDocLib
            // 
            this.lbDocLib.AutoSize = true;
            this.lbDocLib.Location = new System.Drawing.Point(118, 12);
            this.lbDocLib.Name = "lbDocLib";
            this.lbDocLib.Size = new System.Drawing.Size(49, 13);
            this.lbDocLib.TabIndex = 42;
            this.lbDocLib.TabStop = true;
            this.lbDocLib.Text = "lbDocLib";
            // 
            // lDocLib
            // 
            this.lDocLib.AutoSize = true;
            this.lDocLib.Location = new System.Drawing.Point(12, 12);
            this.lDocLib.Name = "lDocLib";
            this.lDocLib.Size = new System.Drawing.Size(90, 13);
            this.lDocLib.TabIndex = 41;
            this.lDocLib.Text = "Document Library";
            // 
            // lbUnqPerms
            // 
            this.lbUnqPerms.AutoSize = true;
            this.lbUnqPerms.Location = new System.Drawing.Point(12, 32);
            this.lbUnqPerms.Name = "lbUnqPerms";
            this.lbUnqPerms.Size = new System.Drawing.Size(96, 13);
            this.lbUnqPerms.TabIndex = 46;
            this.lbUnqPerms.Text = "Unqiue permissons";
            // 
            // cbInheritPerms
            // 
            this.cbInheritPerms.AutoCheck = false;
            this.cbInheritPerms.AutoSize = true;
            this.cbInheritPerms.Location = new System.Drawing.Point(118, 32);
            this.cbInheritPerms.Name = "cbInheritPerms";
            this.cbInheritPerms.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbInheritPerms.Size = new System.Drawing.Size(15, 14);
            this.cbInheritPerms.TabIndex = 44;
            this.cbInheritPerms.UseVisualStyleBackColor = true;
            this.cbInheritPerms.CheckedChanged += new System.EventHandler(this.cbInheritPerms_CheckedChanged);
            this.cbInheritPerms.Click += new System.EventHandler(this.cbInheritPerms_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(290, 408);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 47;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.Location = new System.Drawing.Point(128, 408);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 48;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(209, 408);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 49;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // ItemPermissionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 444);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lbPermissions);
            this.Controls.Add(this.lbDocLib);
            this.Controls.Add(this.lDocLib);
            this.Controls.Add(this.lbUnqPerms);
            this.Controls.Add(this.cbInheritPerms);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ItemPermissionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Item Permissions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ListView lbPermissions;
        private System.Windows.Forms.ColumnHeader PrincipalName;
        private System.Windows.Forms.ColumnHeader RoleName;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.LinkLabel lbDocLib;
        private System.Windows.Forms.Label lDocLib;
        private System.Windows.Forms.Label lbUnqPerms;
        private System.Windows.Forms.CheckBox cbInheritPerms;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
    }
}
