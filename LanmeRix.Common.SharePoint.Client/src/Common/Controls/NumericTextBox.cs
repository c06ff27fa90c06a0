using System.Globalization;
using System.Windows.Forms;

namespace LanmeRix.Common.Controls
{
    /// <summary>
    /// A text box that takes only digits and a minus sign, plus, as the flags allow, the current
    /// culture's decimal separator, its group separator and spaces. Text is the number typed.
    /// Min, Max and Required are kept for the derived editors, which do their own checks.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        public bool AllowSpace { get; set; }
        public bool AllowDecimalGrouping { get; set; }
        public bool AllowDecimalSeperator { get; set; }
        public double Min { get; set; } = double.MinValue;
        public double Max { get; set; } = double.MaxValue;
        public bool Required { get; set; }

        /// <summary>
        /// The number in the box, read with the current culture. An empty box, or text that is
        /// not a number, reads as 0.
        /// </summary>
        public new double Text
        {
            get
            {
                double value;
                return double.TryParse(base.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value) ? value : 0;
            }
            set
            {
                base.Text = value.ToString(CultureInfo.CurrentCulture);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
            string key = e.KeyChar.ToString();
            bool allowed = char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar) || key == nfi.NegativeSign
                || (AllowDecimalSeperator && key == nfi.NumberDecimalSeparator)
                || (AllowDecimalGrouping && key == nfi.NumberGroupSeparator)
                || (AllowSpace && e.KeyChar == ' ');
            e.Handled = !allowed;
            base.OnKeyPress(e);
        }
    }
}
