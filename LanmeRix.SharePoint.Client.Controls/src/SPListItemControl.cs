/*
 * A panel that builds one SPFieldControl for each editable field of a list item and passes their
 * change events on to its own subscribers. Enabled is shadowed so that it switches the child
 * editors while the panel itself stays enabled.
 */
using System;
using System.Windows.Forms;

using Microsoft.SharePoint.Client;

namespace LanmeRix.SharePoint.Client.Controls
{
    public class SPListItemControl : FlowLayoutPanel
    {
        public event EventHandler<ChangedEventArgs> OnFieldChanged;
        private bool m_Enable = true;

        public SPListItemControl(ListItem li)
        {
            if (li == null)
                throw new ArgumentNullException("li");

            this.CausesValidation = true;

            // This is a blocking server round trip, because the field collection must be loaded
            // before its properties can be filtered.
            li.Context.Load(li.ParentList.Fields);
            li.Context.ExecuteQuery();

            foreach (Field field in li.ParentList.Fields)
            {
                // Hidden fields, read-only fields and fields in the "_Hidden" group are skipped.
                if (!field.Hidden && !field.ReadOnlyField && field.Group.Equals("_Hidden") == false)
                {
                    // Change events are suppressed while the stored value is loaded, so filling
                    // the control does not report a change.
                    var control =
                            new SPFieldControl(li, field)
                            {
                                SuppressOnChangeEvent = true
                            };

                    control.SetField(li[field.InternalName]);
                    control.SuppressOnChangeEvent = false;
                    control.OnChanged += FieldControlHasChanged;

                    Controls.Add(control);
                }
            }
        }

        void FieldControlHasChanged(object sender, ChangedEventArgs e)
        {
            if (OnFieldChanged != null)
            {
                // The sender is replaced with this panel, and the child's event data is passed on
                // unchanged.
                OnFieldChanged(this, e);
            }
        }

        public new Boolean Enabled
        {
            get
            {
                return m_Enable;
            }

            set
            {
                m_Enable = value;

                // Each child is cast to SPFieldControl, which holds as long as only the
                // constructor adds controls.
                foreach (SPFieldControl sp in this.Controls)
                {
                    sp.Enabled = value;
                }

                base.Enabled = true;
            }
        }
    }
}
