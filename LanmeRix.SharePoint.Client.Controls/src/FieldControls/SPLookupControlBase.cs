using LanmeRix.Common.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Drop-down list of the values a field may take. The items are the values themselves, and
    /// SelectedValue is the chosen item.
    /// </summary>
    public class SPLookupControlBase : ComboBox
    {
        private readonly Field m_field;

        public SPLookupControlBase(Field f)
        {
            m_field = f ?? throw new ArgumentNullException(nameof(f));
            DropDownStyle = ComboBoxStyle.DropDownList;
            CausesValidation = true;
        }

        public bool Required => m_field.Required;

        /// <summary>
        /// Hides ComboBox.SelectedValue, which stays null without a data source. Setting a value
        /// that is not among the items clears the selection.
        /// </summary>
        public new object SelectedValue
        {
            get { return SelectedItem; }
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value); }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (Required && SelectedIndex < 0)
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, m_field.Title));
                Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
