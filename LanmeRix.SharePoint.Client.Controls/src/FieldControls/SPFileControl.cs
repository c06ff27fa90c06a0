/*
 * A text box that edits a field value as plain text. SelectedValue reads and writes Text, and
 * every text change is raised again as OnChanged. On validation, a required field left empty shows
 * a tooltip error, keeps the focus and cancels the validation; otherwise any earlier tooltip is
 * cleared.
 */
using LanmeRix.Common.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Editor for the file's name (FileLeafRef); a new name renames the file when saved.
    /// </summary>
    public class SPFileControl : TextBox, IFieldControl
    {
        private readonly Field m_field;

        public SPFileControl(Field f)
        {
            m_field = f ?? throw new ArgumentNullException(nameof(f));
            CausesValidation = true;
            TextChanged += (s, e) => OnChanged?.Invoke(this, e);
        }

        public bool Required => m_field.Required;

        public object SelectedValue
        {
            get { return Text; }
            // A value that is not a string sets Text to null, which WinForms turns into an empty
            // box.
            set { Text = value as string; }
        }

        public event EventHandler<EventArgs> OnChanged;

        protected override void OnValidating(CancelEventArgs e)
        {
            if (Required && TextLength == 0)
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, m_field.Title));
                Focus();
                // Cancelling stops the focus from leaving, so the user cannot move on until a name
                // is typed.
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
