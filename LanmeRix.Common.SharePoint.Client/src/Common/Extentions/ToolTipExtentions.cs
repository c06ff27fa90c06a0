using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace LanmeRix.Common.Extentions
{
    /// <summary>
    /// Hover tips and error balloons on controls. Each control keeps one ToolTip, made on first use.
    /// </summary>
    public static class ToolTipExtentions
    {
        private static readonly ConditionalWeakTable<Control, ToolTip> ToolTips = new ConditionalWeakTable<Control, ToolTip>();

        /// <summary>
        /// Shows text, with a title and an icon, while the mouse rests on the control.
        /// </summary>
        public static void ShowToolTip(this Control control, string title, string text, ToolTipIcon icon)
        {
            ToolTip tt = GetToolTip(control);
            tt.ToolTipTitle = title;
            tt.ToolTipIcon = icon;
            tt.SetToolTip(control, text);
        }

        /// <summary>
        /// Shows an error balloon under the control at once. It stays until ClearToolTip is called
        /// or the control passes validation.
        /// </summary>
        public static void ShowToolTipError(this Control control, string title, string text)
        {
            ToolTip tt = GetToolTip(control);
            tt.IsBalloon = true;
            tt.ToolTipTitle = title;
            tt.ToolTipIcon = ToolTipIcon.Error;
            tt.Show(text, control, 0, control.Height);
        }

        /// <summary>
        /// Hides the error balloon of the control, if it has one.
        /// </summary>
        public static void ClearToolTip(this Control control)
        {
            ToolTip tt;
            if (ToolTips.TryGetValue(control, out tt))
            {
                tt.Hide(control);
            }
        }

        private static ToolTip GetToolTip(Control control)
        {
            return ToolTips.GetValue(control, c =>
            {
                var tt = new ToolTip();
                c.Validated += (s, e) => tt.Hide(c);
                c.Disposed += (s, e) => tt.Dispose();
                return tt;
            });
        }
    }
}
