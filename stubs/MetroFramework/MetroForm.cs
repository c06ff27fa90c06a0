// Stand-in for MetroFramework's MetroForm and its style enums: a plain WinForms Form that keeps the
// members the project sets, with only what its Metro forms use.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework
{
    public enum MetroColorStyle { Blue }

    public enum MetroThemeStyle { Light }
}

namespace MetroFramework.Forms
{
    public enum MetroFormBorderStyle { None, FixedSingle }

    public class MetroForm : Form
    {
        private MetroFormBorderStyle borderStyle = MetroFormBorderStyle.None;

        /// <summary>
        /// FixedSingle gives a fixed single-line WinForms border; None keeps the sizable default.
        /// </summary>
        public new MetroFormBorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                FormBorderStyle = value == MetroFormBorderStyle.FixedSingle ? FormBorderStyle.FixedSingle : FormBorderStyle.Sizable;
            }
        }

        /// <summary>
        /// Metro draws the title inside the client area, above the controls (which start near
        /// y=60); the caption is painted there too.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Font titleFont = new Font(Font.FontFamily, 18F))
            {
                TextRenderer.DrawText(e.Graphics, Text, titleFont, new Point(20, 18), ForeColor);
            }
        }
    }
}
