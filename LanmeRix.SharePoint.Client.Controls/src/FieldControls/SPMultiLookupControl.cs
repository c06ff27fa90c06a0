/*
 * Lets a user move lookup choices between an available list and a selected list, and reports the
 * selected id/text pairs. The constructor fills the available list from the given choices and
 * stores each pair in its item's Tag. The buttons move items between the lists and raise
 * OnChanged, SelectedChoices reads the pairs back from the Tags, and SetSelectedChoices rebuilds
 * both lists from the original choices. Validation blocks leaving the control while a required
 * field has nothing selected.
 */
using LanmeRix.Common.Extentions;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    public partial class SPMultiLookupControl : UserControl, ILocalize
    {
        private readonly FieldLookup m_field;
        /// <summary>
        /// Master list of choices, kept so SetSelectedChoices can rebuild both lists from it.
        /// </summary>
        private readonly List<KeyValuePair<int, string>> m_choicelist;

        public SPMultiLookupControl(FieldLookup f, List<KeyValuePair<int, string>> ChoiceList)
        {
            this.InitializeComponent();

            this.m_field = f;
            this.m_choicelist = ChoiceList;

            foreach (var item in this.m_choicelist)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Text = item.Value;
                // The whole pair goes in Tag so GetSelectedChoices can recover the id, not just
                // the text.
                lvi.Tag = item;
                this.lvChoices.Items.Add(lvi);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (this.lvChoices.SelectedItems.Count > 0)
            {
                // Walks backwards because removing an item also drops it from SelectedItems; with
                // 3 selected, i=3 takes index 2, then i=2 takes index 1, and each index stays
                // valid.
                for (int i = this.lvChoices.SelectedItems.Count; i > 0; i--)
                {

                    ListViewItem item = this.lvChoices.SelectedItems[i - 1];
                    this.lvChoices.Items.Remove(item);
                    this.lvSelectedChoices.Items.Add(item);
                    // Fires once per moved item, so moving 3 items raises 3 events.
                    this.OnChanged?.Invoke(this, e);
                }
            }
        }

        public event EventHandler<EventArgs> OnChanged;

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (this.lvSelectedChoices.SelectedItems.Count > 0)
            {
                for (int i = this.lvSelectedChoices.SelectedItems.Count; i > 0; i--)
                {
                    ListViewItem item = this.lvSelectedChoices.SelectedItems[i - 1];
                    this.lvSelectedChoices.Items.Remove(item);
                    this.lvChoices.Items.Add(item);
                    this.OnChanged?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// Order follows the selected list's items, which is the order they were added.
        /// </summary>
        private List<KeyValuePair<int, string>> GetSelectedChoices()
        {
            List<KeyValuePair<int, string>> selitems = new List<KeyValuePair<int, string>>();

            foreach (ListViewItem item in this.lvSelectedChoices.Items)
            {
                KeyValuePair<int, string> choice = (KeyValuePair<int, string>)item.Tag;
                selitems.Add(choice);
            }

            return selitems;
        }

        public List<KeyValuePair<int, string>> SelectedChoices
        {
            get
            {
                return this.GetSelectedChoices();
            }
        }

        /// <summary>
        /// Ids not found in the choice list are ignored, and duplicate ids select a choice only
        /// once; no OnChanged is raised here.
        /// </summary>
        public void SetSelectedChoices(List<int> selitems)
        {
            this.lvChoices.Items.Clear();
            this.lvSelectedChoices.Clear();

            foreach (var choice in this.m_choicelist)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Text = choice.Value;
                lvi.Tag = choice;

                if (selitems.Any(x => x == choice.Key))
                {
                    this.lvSelectedChoices.Items.Add(lvi);
                }
                else
                {
                    this.lvChoices.Items.Add(lvi);
                }
            }
        }

        /// <summary>
        /// Taken from the lookup field, so it stays fixed for this control.
        /// </summary>
        public bool Required => this.m_field.Required;

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);

            // Cancelling keeps focus here until at least one choice is selected.
            if (this.Required && this.GetSelectedChoices().Count == 0)
            {
                this.ShowToolTipError(Properties.Resources.MSG_REQUIRED_TITLE,
                            string.Format(Properties.Resources.MSG_MUSTHAVEONEVALUE, this.m_field.Title));
                this.Focus();
                e.Cancel = true;
            }
            else
            {
                this.ClearToolTip();
            }
        }

        /// <summary>
        /// Replaces the designer's button texts with resource strings.
        /// </summary>
        public void LocalizeControl()
        {
            this.btnAdd.Text = Properties.Resources.BUTTON_ADD_TYPE1;
            this.btnRemove.Text = Properties.Resources.BUTTON_REMOVE_TYPE1;
        }

    }
}
