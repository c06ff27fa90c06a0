/*
 * Single-line editor for a SharePoint text field. It accepts only fields whose kind is Text and
 * shows an error label for any other kind. Validation enforces the required flag and the field's
 * maximum length. Text assigned through this class is normalised, so null, empty or the "Not
 * Supported" marker all become an empty string.
 */
using LanmeRix.Common.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SP = Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPTextBoxControl : TextBox, IFieldControl
    {
        public event EventHandler<EventArgs> OnChanged;

        /// <summary>
        /// Stays null when the constructor rejects the field kind; OnValidating tests for that.
        /// </summary>
        private readonly SP.FieldText SPField;

        public bool Required
        {
            get
            {
                return SPField.Required;
            }
        }

        /// <summary>
        /// This hides the TextBox property of the same name and returns the field's limit. The
        /// box's own input limit is left unchanged, so overlong text is caught only during
        /// validation.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return SPField.MaxLength;
            }
        }

        /// <summary>
        /// Runs first for every public instance, attaching the change forwarding once.
        /// </summary>
        private SPTextBoxControl()
        {
            TextChanged += SPTextBoxControl_TextChanged;
        }

        private void SPTextBoxControl_TextChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        public SPTextBoxControl(SP.FieldText f) : this()
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }

            // Only a plain Text field is kept. Any other kind leaves SPField null, skips the
            // validation setting and adds the error label inside the box.
            if (f.FieldTypeKind == SP.FieldType.Text)
            {
                SPField = f;
                CausesValidation = true;
            }
            else
            {
                Controls.Add(new Label() { Text = Resources.ERROR_UNSUPPORTED_FIELDTYPEKIND });
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // A control built for another field kind holds only its error label: nothing to check.
            if (SPField == null)
            {
                return;
            }
            // Missing text is checked before length. Example: with MaxLength 10 and 12 characters
            // typed, the length message quoting 10 appears and focus stays in the box.
            if ((Required == true) && (TextLength == 0))
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, SPField.Title));
                Focus();
                e.Cancel = true;
            }
            else if (Text.Length > MaxLength)
            {
                this.ShowToolTipError(Resources.MSG_TEXTLEN_HEADER, string.Format(Resources.MSG_TEXT_MUST_BE_SHORTER, MaxLength));
                Focus();
                e.Cancel = true;
            }
            else
            {
                this.ClearToolTip();
            }
        }

        /// <summary>
        /// This hides TextBox.Text, so the normalising setter applies only when the control is used
        /// through this type, as SelectedValue does. A base-class reference writes the raw value.
        /// </summary>
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    base.Text = String.Empty;
                }
                else
                {
                    // Both sides are lower-cased, so "NOT SUPPORTED" and "not supported" are also
                    // stored as an empty string.
                    base.Text = value.ToLower().Equals("Not Supported".ToLower()) ? String.Empty : value;
                }
            }
        }

        #region IFieldControl

        /// <summary>
        /// The setter casts to string, so any non-string object throws, and it then goes through
        /// the normalising Text setter.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                return Text;
            }
            set
            {
                Text = (string)value;
            }
        }

        bool IFieldControl.CausesValidation
        {
            get
            {
                return this.CausesValidation;
            }
            set
            {
                this.CausesValidation = value;
            }
        }

        string IFieldControl.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }
        #endregion
    }
}
