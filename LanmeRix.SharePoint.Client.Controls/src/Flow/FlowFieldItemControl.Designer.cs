using System.Drawing;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.Flow
{
    partial class FlowFieldItemControl
    {
        private TableLayoutPanel tlpLayout;

        private void InitializeComponent()
        {
            tlpLayout = new TableLayoutPanel();
            SuspendLayout();
            // 
            // tlpLayout
            // 
            tlpLayout.AutoSize = true;
            tlpLayout.ColumnCount = 2;
            tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65F));
            tlpLayout.Location = new Point(0, 0);
            tlpLayout.Name = "tlpLayout";
            tlpLayout.RowCount = 1;
            tlpLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpLayout.Size = new Size(500, 30);
            tlpLayout.TabIndex = 1;
            // 
            // FlowFieldItemControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            Controls.Add(tlpLayout);
            Name = "FlowFieldItemControl";
            Size = new Size(503, 33);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
