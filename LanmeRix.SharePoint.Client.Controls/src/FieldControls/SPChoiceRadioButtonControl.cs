/*
 * Renders the strings in Choices as a left-to-right row of radio buttons: adding a string creates
 * a button unless one with that text exists, and removing one deletes the first button with that
 * text. Because the buttons share this panel, checking one unchecks the others, and each
 * CheckedChanged is re-raised as OnChange. Validation cancels focus loss when the field is
 * required and no button is checked.
 */
using LanmeRix.Common.Collections;
using LanmeRix.Common.Extentions;
using LanmeRix.SharePoint.Client.Controls.Properties;
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public class SPChoiceRadioButtonControl : FlowLayoutPanel
    {
        private readonly Field m_field;

        private SPChoiceRadioButtonControl()
        {
            this.FlowDirection = FlowDirection.LeftToRight;
            // Choices is a field initializer, which runs before this body, so it is already
            // non-null here.
            this.Choices.OnItemAdded += Choices_OnItemAdded;
            this.Choices.OnItemRemoved += Choices_OnItemRemoved;
        }

        private void Choices_OnItemRemoved(object sender, string e)
        {
            // First throws InvalidOperationException when no button carries the removed text.
            var item =  this.Controls.OfType<RadioButton>().First(x => x.Text == e);
            this.Controls.Remove(item);
        }

        private void Choices_OnItemAdded(object sender, string e)
        {
            RadioButton b = new RadioButton { AutoSize = true, Text = e };
            b.CheckedChanged += Rb_CheckedChanged;
            // Adds the button only when no existing one has the same text, so each text appears
            // once.
            if ( this.Controls.OfType<RadioButton>().Where(x => x.Text == e).ToList().Count == 0)
            {
                this.Controls.Add(b);
            }

        }

        public bool Required => m_field.Required;

        public string SelectedItem
        {
            // Null when no button is checked.
            get { return this.Controls.OfType<RadioButton>().FirstOrDefault(x => x.Checked)?.Text; }
            set
            {
                var item = this.Controls.OfType<RadioButton>().Where(x => x.Text == value).ToList();

                // Zero or several matches leave the selection unchanged; one match is checked and
                // the panel unchecks the rest.
                if (item.Count == 1)
                {
                    item[0].Checked = true;
                }
            }
        }

        public string Text => this.Controls.OfType<RadioButton>().FirstOrDefault(x=>x.Checked)?.Text;

        public event EventHandler<EventArgs> OnChange;

        public NotifyCollection<string> Choices = new NotifyCollection<string>();

        /// <summary>
        /// Fires for the button losing its check as well as the one gaining it, so one switch
        /// raises OnChange twice.
        /// </summary>
        private void Rb_CheckedChanged(object sender, EventArgs e)
        {
            OnChange?.Invoke(this, e);
        }

        public SPChoiceRadioButtonControl(Field f) : this()
        {
            if (f == null)
                throw new ArgumentNullException(nameof(f));
            m_field = f;
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // noneChecked is true while no button is checked; it is cleared as soon as a checked
            // one turns up.
            bool noneChecked = true;
            foreach (var control in this.Controls)
            {
                if (((RadioButton)control).Checked)
                {
                    noneChecked = false;
                    break;
                }
            }
            // Example: Required true with all buttons unchecked shows the required tooltip naming
            // m_field.Title, refocuses and cancels; any checked button skips to clearing the
            // tooltip.
            if (Required & noneChecked)
            {
                this.ShowToolTipError(Resources.MSG_REQUIRED_TITLE, string.Format(Resources.MSG_REQUIRED_TO_HAVE_VALUE, m_field.Title));
                this.Focus();
                e.Cancel = true;
                return;
            }
            this.ClearToolTip();
        }
    }
}
