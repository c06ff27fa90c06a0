// Stand-in for MetroFramework's controls: each derives from its WinForms twin and adds only the Metro
// members the project sets.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        public bool UseSelectable { get { return GetStyle(ControlStyles.Selectable); } set { SetStyle(ControlStyles.Selectable, value); } }

        public MetroColorStyle Style { get; set; }

        public MetroThemeStyle Theme { get; set; }
    }

    /// <summary>
    /// A flat button that looks like a hyperlink.
    /// </summary>
    public class MetroLink : Button
    {
        public MetroLink()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            ForeColor = SystemColors.HotTrack;
            Cursor = Cursors.Hand;
        }

        public bool UseSelectable { get { return GetStyle(ControlStyles.Selectable); } set { SetStyle(ControlStyles.Selectable, value); } }
    }

    public class MetroLabel : Label
    {
        /// <summary>
        /// Kept for the designer; a Label that is not AutoSize already wraps its text.
        /// </summary>
        public bool WrapToLine { get; set; }
    }

    public class MetroRadioButton : RadioButton
    {
        public bool UseSelectable { get { return GetStyle(ControlStyles.Selectable); } set { SetStyle(ControlStyles.Selectable, value); } }
    }

    /// <summary>
    /// The scroll bar settings are kept only: the panel uses the WinForms scroll bars.
    /// </summary>
    public class MetroPanel : Panel
    {
        public bool HorizontalScrollbarBarColor { get; set; }
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; }
        public bool VerticalScrollbarBarColor { get; set; }
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; }
    }

    public class MetroTextBox : TextBox
    {
        /// <summary>
        /// The button Metro can show inside the box; the designer configures it and hides it, so it
        /// is never added to the box.
        /// </summary>
        public MetroButton CustomButton { get; } = new MetroButton();

        public bool UseSelectable { get { return GetStyle(ControlStyles.Selectable); } set { SetStyle(ControlStyles.Selectable, value); } }

        /// <summary>
        /// Kept only: no watermark text is ever set.
        /// </summary>
        public Color WaterMarkColor { get; set; }

        public Font WaterMarkFont { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CustomButton.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
