namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    partial class SPMultiLookupControl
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
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.lvChoices = new System.Windows.Forms.ListView();
            this.lvSelectedChoices = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(127, 0);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add >";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(127, 44);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = "< Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // lvChoices
            // 
            this.lvChoices.Location = new System.Drawing.Point(0, 0);
            this.lvChoices.Name = "lvChoices";
            this.lvChoices.Size = new System.Drawing.Size(121, 97);
            this.lvChoices.TabIndex = 4;
            this.lvChoices.UseCompatibleStateImageBehavior = false;
            this.lvChoices.View = System.Windows.Forms.View.List;
            // 
            // lvSelectedChoices
            // 
            this.lvSelectedChoices.Location = new System.Drawing.Point(208, 0);
            this.lvSelectedChoices.Name = "lvSelectedChoices";
            this.lvSelectedChoices.Size = new System.Drawing.Size(121, 97);
            this.lvSelectedChoices.TabIndex = 5;
            this.lvSelectedChoices.UseCompatibleStateImageBehavior = false;
            this.lvSelectedChoices.View = System.Windows.Forms.View.List;
            // 
            // SPMultiLookupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvSelectedChoices);
            this.Controls.Add(this.lvChoices);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Name = "SPMultiLookupControl";
            this.Size = new System.Drawing.Size(332, 100);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.ListView lvChoices;
        private System.Windows.Forms.ListView lvSelectedChoices;
    }
}
