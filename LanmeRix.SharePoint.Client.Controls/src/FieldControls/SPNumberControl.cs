/*
 * Numeric editor for a SharePoint number field. The private constructor sets up input rules and
 * forwards TextChanged to OnChanged. The public constructor copies the field's bounds and required
 * flag. OnValidating then keeps focus in the box until the value is present when required and lies
 * within those bounds.
 */
using LanmeRix.Common;
using LanmeRix.Common.Controls;
using LanmeRix.Common.Extentions;
using Microsoft.SharePoint.Client;
using LanmeRix.SharePoint.Client.Controls.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LanmeRix.Common.SharePoint.Client.Extentions;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Builds on NumericTextBox, whose numeric Text, Min, Max and Required members carry the value
    /// and the rules checked here.
    /// </summary>
    public class SPNumberControl : NumericTextBox, IFieldControl
    {
        public event EventHandler<EventArgs> OnChanged;

        public object SelectedValue
        {
            get
            {
                return Text;
            }

            set
            {
                if (value != null)
                {
                    Text = value.ToDouble(0);
                }
            }
        }

        /// <summary>
        /// Surfaces the base class's Required flag, filled from the field in the public
        /// constructor, through the interface.
        /// </summary>
        public bool Required => base.Required;

        /// <summary>
        /// Every public instance runs this first through ": this()". It hooks the change forwarding
        /// once and allows a decimal separator but no spaces or digit grouping.
        /// </summary>
        private SPNumberControl()
        {
            AllowSpace = false;
            AllowDecimalGrouping = false;
            AllowDecimalSeperator = true;
            CausesValidation = true;
            TextChanged += SPNumberControl_TextChanged;
        }

        private void SPNumberControl_TextChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Kept only so the validation message can quote the field's title.
        /// </summary>
        FieldNumber m_field;
        public SPNumberControl(FieldNumber f) : this()
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }

            // The field's limits become the range that OnValidating enforces.
            Min = f.MinimumValue;
            Max = f.MaximumValue;
            m_field = f;
            base.Required = f.Required;
        }
        /// <summary>
        /// The required check runs first, so an empty required box reports the missing value rather
        /// than a range error. Example: with Min 1 and Max 10, a value of 12 shows the range
        /// message quoting 1 and 10, and the focus stays in the box.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if ((Required == true) && (TextLength == 0))
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, m_field.Title));
                Focus();
                e.Cancel = true;
            }
            else if ((Text < Min) || (Text > Max))
            {
                this.ShowToolTipError(Resources.MSG_OUT_OF_RANGE_HEADER, string.Format(Resources.MSG_MUSTBEBETWEEN, Min, Max));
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
        /// Explicit interface members that pass straight through to the base Control properties.
        /// </summary>
        bool IFieldControl.CausesValidation
        {
            get
            {
                return base.CausesValidation;
            }
            set
            {
                base.CausesValidation = value;
            }
        }

        string IFieldControl.Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }
        #endregion		
    }
}
