/*
 * Multi-line rich text editor for a SharePoint multi-line text field. It forwards TextChanged as
 * OnChanged and presizes its lines from the field. On validation it keeps focus in the box while a
 * required field is empty. The value is read and written as a plain string through Text.
 */
using LanmeRix.Common.Extentions;
using Microsoft.SharePoint.Client;
using LanmeRix.SharePoint.Client.Controls.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPRichTextControl : RichTextBox, IFieldControl
    {
        public event EventHandler<EventArgs> OnChanged;
        public bool Required
        {
            get
            {
                return SPField.Required;
            }
        }

        /// <summary>
        /// Called by the public constructor through ": this()", so the change forwarding is
        /// attached exactly once.
        /// </summary>
        private SPRichTextControl()
        {
            TextChanged += SPRichTextControl_TextChanged;
        }

        private void SPRichTextControl_TextChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Supplies the required flag, the initial line count and the title used in the error
        /// message.
        /// </summary>
        private readonly FieldMultiLineText SPField;
        public SPRichTextControl(FieldMultiLineText f) : this()
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }

            SPField = f;
            if (SPField != null)
            {
                // Sizes the initial Lines array to the field's NumberOfLines, with empty lines
                // (Mono's Lines setter throws on null ones).
                Lines = Enumerable.Repeat(string.Empty, SPField.NumberOfLines).ToArray();
            }
            // Validation must stay on for OnValidating to run when focus leaves the box.
            CausesValidation = true;
            Multiline = true;
        }
        /// <summary>
        /// Sealing it means the constructor's assignment always reaches RichTextBox's own setter.
        /// </summary>
        public sealed override bool Multiline
        {
            get
            {
                return base.Multiline;
            }
            set
            {
                base.Multiline = value;
            }
        }
        /// <summary>
        /// Only presence is checked. An empty required field shows the message naming the field's
        /// title and cancels the focus change; any other state clears an earlier tooltip.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if ((Required == true) && (TextLength == 0))
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, SPField.Title));
                Focus();
                e.Cancel = true;
            }
            else
            {
                this.ClearToolTip();
            }
        }
        #region IFieldControl

        /// <summary>
        /// The setter casts the value to string, so any non-string object throws.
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
