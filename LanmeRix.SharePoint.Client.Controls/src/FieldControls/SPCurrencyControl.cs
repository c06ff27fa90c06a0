/*
 * Edits a SharePoint currency field in a NumericTextBox that takes a decimal separator but no
 * spaces or digit grouping. The field's MinimumValue and MaximumValue become Min and Max, and Text
 * here is the box's numeric value, compared against them on validation. Validation checks
 * emptiness on a required field first and range second, cancelling on the first failure; text
 * edits are re-raised as OnChanged.
 */
using LanmeRix.Common.Controls;
using LanmeRix.Common.SharePoint.Client.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LanmeRix.Common.Extentions;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPCurrencyControl : NumericTextBox, IFieldControl
    {
        private readonly FieldCurrency SPField;

        public bool Required => SPField.Required;


        private SPCurrencyControl()
        {
            this.AllowSpace = false;
            this.AllowDecimalGrouping = false;
            this.AllowDecimalSeperator = true;
            this.TextChanged += SPCurrencyControl_TextChanged;
        }

        private void SPCurrencyControl_TextChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        public SPCurrencyControl(FieldCurrency field) : this()
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));

            SPField = field;
            this.CausesValidation = true;

            // Copied once here, so later changes to the field's limits do not reach the control.
            Min = SPField.MinimumValue;
            Max = SPField.MaximumValue;
        }
        protected override void OnValidating(CancelEventArgs e)
        {
            if (Required && TextLength == 0)
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, SPField.Title));
                this.Focus();
                e.Cancel = true;
                return;
            }

            // Example: with Min 0 and Max 100, a value of 150 shows the must-be-between tooltip
            // with 0 and 100 and keeps focus here.
            if (Text < Min || Text > Max)
            {
                this.ShowToolTipError(Resources.MSG_OUT_OF_RANGE_HEADER, string.Format(Resources.MSG_MUSTBEBETWEEN, Min, Max));
                this.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }

        public object SelectedValue
        {
            get { return Text; }
            set
            {
                if (value != null)
                {
                    Text = ObjectSafeConvert.ToDouble(value, 0d);
                }
            }
        }

        public event EventHandler<EventArgs> OnChanged;

        bool IFieldControl.CausesValidation
        {
            get { return CausesValidation; }
            set { CausesValidation = value; }
        }

        string IFieldControl.Name
        {
            get { return Name; }
            set { Name = value; }
        }
    }
}
