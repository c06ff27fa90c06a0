/*
 * Presents a SharePoint Field as a check box behind the IFieldControl contract: the public
 * constructor stores the field, Required reads from it, SelectedValue maps to Checked, and every
 * CheckedChanged is re-raised as OnChanged with this control as sender.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Windows.Forms;
using LanmeRix.Common.SharePoint.Client.Extentions;
namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPBooleanControl : CheckBox, IFieldControl
    {
        private readonly Field SPField;

        /// <summary>
        /// Private so each instance is built through the field constructor, which chains here first
        /// to hook CheckedChanged.
        /// </summary>
        private SPBooleanControl()
        {
            CheckedChanged += SPBooleanControl_CheckedChanged;
        }

        private void SPBooleanControl_CheckedChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, e);
        }

        public SPBooleanControl(Field f) : this()
        {
            if (f == null)
                throw new ArgumentNullException(nameof(f));

            SPField = f;

            CausesValidation = true;
        }

        public bool Required => SPField.Required;

        public object SelectedValue
        {
            get { return Checked; }
            // Null gives unchecked; anything else goes through ObjectSafeConvert.ToBoolean with
            // false as its fallback argument.
            set { Checked = (value != null && ObjectSafeConvert.ToBoolean(value, false)); }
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
