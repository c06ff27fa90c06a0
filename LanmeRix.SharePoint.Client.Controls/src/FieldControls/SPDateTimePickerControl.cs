/*
 * Edits a SharePoint date/time field with a DateTimePicker whose display depends on the field's
 * DisplayFormat. Values written through SelectedValue are converted to DateTime and passed through
 * the ApplyRegionalSettings extension on the field's ClientContext before being shown, while reads
 * return the picker's Value as it stands. ValueChanged is re-raised as OnChanged, and validation
 * refuses to leave a required field whose text is empty.
 */
using LanmeRix.Common.Extentions;
using LanmeRix.Common.SharePoint.Client;
using LanmeRix.Common.SharePoint.Client.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPDateTimePickerControl : DateTimePicker, IFieldControl
    {
        private readonly FieldDateTime SPField;

        public bool Required => SPField.Required;


        private SPDateTimePickerControl()
        {
        }


        public SPDateTimePickerControl(FieldDateTime f) : this()
        {
            if (f == null)
                throw new ArgumentNullException(nameof(f));

            SPField = f;

            // A DateOnly field shows the short date; any other display format also shows the time.
            if (SPField.DisplayFormat == DateTimeFieldFormatType.DateOnly)
            {
                Format = DateTimePickerFormat.Short;
            }
            else
            {
                Format = DateTimePickerFormat.Custom;
                // Example: under en-US this joins "M/d/yyyy" and "h:mm tt" into "M/d/yyyy h:mm
                // tt".
                CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            }
            this.ValueChanged += SPDateTimePickerControl_ValueChanged;
        }

        private void SPDateTimePickerControl_ValueChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (Required && Text.Length == 0)
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, SPField.Title));
                this.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }

        public event EventHandler<EventArgs> OnChanged;

        public object SelectedValue
        {
            get { return Value; }
            set
            {
                if (value != null)
                {
                    // The field's Context must be a ClientContext, or this cast throws
                    // InvalidCastException.
                    ClientContext context = (ClientContext)SPField.Context;
                    // Convert.ToDateTime accepts a DateTime or a parseable string and throws
                    // FormatException or InvalidCastException otherwise; null is screened out
                    // above, so it never turns into DateTime.MinValue here.
                    DateTime dateToApply = Convert.ToDateTime(value);

                    Value = context.ApplyRegionalSettings(dateToApply);
                }
            }
        }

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
