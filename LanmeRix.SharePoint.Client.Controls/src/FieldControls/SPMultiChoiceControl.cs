/*
 * Shows a multi-choice field as one check box per choice, in the order of the field's Choices.
 * Toggling any box raises OnChanged. SelectedValue reads the texts of the checked boxes and sets
 * the boxes from a string array. Validation of a required field cancels, with a tooltip, while no
 * box is checked.
 */
using LanmeRix.Common.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Editor for a multi-choice field: one check box per choice. SelectedValue is the checked
    /// choices as a string[].
    /// </summary>
    public class SPMultiChoiceControl : FlowLayoutPanel, IFieldControl
    {
        private readonly FieldMultiChoice m_field;

        public SPMultiChoiceControl(FieldMultiChoice f)
        {
            m_field = f ?? throw new ArgumentNullException(nameof(f));
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CausesValidation = true;
            // Selectable, so that a form's ValidateChildren checks it.
            SetStyle(ControlStyles.Selectable, true);
            foreach (string choice in f.Choices)
            {
                var cb = new CheckBox { AutoSize = true, Text = choice };
                cb.CheckedChanged += (s, e) => OnChanged?.Invoke(this, e);
                Controls.Add(cb);
            }
        }

        public bool Required => m_field.Required;

        public object SelectedValue
        {
            // Example: with choices A, B and C and with B and C checked, this gives { "B", "C" }
            // in display order.
            get { return Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text).ToArray(); }
            set
            {
                // A null value or one that is not an array unchecks every box. Texts are matched
                // exactly and case-sensitively, so two choices with the same text are checked
                // together.
                var values = (value as string[]) ?? new string[0];
                foreach (var cb in Controls.OfType<CheckBox>())
                    cb.Checked = values.Contains(cb.Text);
            }
        }

        public event EventHandler<EventArgs> OnChanged;

        protected override void OnValidating(CancelEventArgs e)
        {
            if (Required && !Controls.OfType<CheckBox>().Any(c => c.Checked))
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_MUSTHAVEONEVALUE, m_field.Title));
                Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
