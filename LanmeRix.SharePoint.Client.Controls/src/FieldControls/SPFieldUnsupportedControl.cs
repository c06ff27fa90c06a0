/*
 * Stands in for fields with no dedicated editor: a label that always shows and returns the
 * FIELDTYPE_UNSUPPORTED resource whatever is assigned to Text or SelectedValue, while Required
 * still reads the wrapped field.
 */
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPFieldUnsupportedControl : Label, IFieldControl
    {
        private readonly Field SPField;


        private SPFieldUnsupportedControl()
        {
        }

        public SPFieldUnsupportedControl(Field f) : this()
        {
            if (f == null)
                throw new ArgumentNullException(nameof(f));

            Text = Resources.FIELDTYPE_UNSUPPORTED;
            // Both assignments run before SPField is set, and neither touches it.
            SelectedValue = Resources.FIELDTYPE_UNSUPPORTED;
            SPField = f;
        }

        /// <summary>
        /// Hides Label.Text; the setter ignores value and writes the resource to the base label
        /// instead.
        /// </summary>
        public new string Text
        {
            get { return Resources.FIELDTYPE_UNSUPPORTED; }
            set { base.Text = Resources.FIELDTYPE_UNSUPPORTED; }
        }
        public object SelectedValue
        {
            get { return Text; }
            set { Text = Resources.FIELDTYPE_UNSUPPORTED; }
        }

        public bool Required => SPField.Required;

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
