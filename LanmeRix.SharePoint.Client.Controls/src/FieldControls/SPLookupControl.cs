/*
 * Builds the choices of a lookup field in the constructor, with one blocking query for every item
 * of the looked-up list in the site's root web. It then hosts one of two children. An
 * SPMultiLookupControl is fed id/text pairs when the field allows several values. Otherwise a
 * SPLookupControlBase drop-down holds the FieldLookupValue objects themselves. Each child's change
 * event is raised again as this control's OnChanged, and SelectedValue maps FieldLookupValue
 * objects to and from whichever child exists.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Editor for a lookup field: a drop-down for a single value, the multi-lookup lists when the
    /// field allows several. The choices are the items of the looked-up list, read once.
    /// </summary>
    public class SPLookupControl : Panel, IFieldControl
    {
        private readonly FieldLookup m_field;
        private readonly List<FieldLookupValue> m_choices;
        private readonly SPLookupControlBase cbLookup;
        private readonly SPMultiLookupControl multiLookup;

        public SPLookupControl(FieldLookup f, Site site)
        {
            m_field = f ?? throw new ArgumentNullException(nameof(f));
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // LookupList holds the list id as text; new Guid also accepts the braced form and
            // throws FormatException on text that is not a GUID.
            ListItemCollection items = site.RootWeb.Lists.GetById(new Guid(f.LookupList)).GetItems(CamlQuery.CreateAllItemsQuery());
            site.Context.Load(items);
            site.Context.ExecuteQuery();
            // The display text is the item's LookupField value; Convert.ToString turns a null
            // value into an empty string.
            m_choices = items.Select(i => new FieldLookupValue { LookupId = i.Id, LookupValue = Convert.ToString(i[f.LookupField]) }).ToList();

            Control c;
            if (f.AllowMultipleValues)
            {
                multiLookup = new SPMultiLookupControl(f, m_choices.Select(v => new KeyValuePair<int, string>(v.LookupId, v.LookupValue)).ToList());
                multiLookup.OnChanged += (s, e) => OnChanged?.Invoke(this, e);
                c = multiLookup;
            }
            else
            {
                cbLookup = new SPLookupControlBase(f) { DisplayMember = nameof(FieldLookupValue.LookupValue) };
                // The drop-down holds the very objects in m_choices, which is why the setter below
                // looks up and assigns one of them.
                cbLookup.Items.AddRange(m_choices.ToArray());
                cbLookup.SelectedValueChanged += (s, e) => OnChanged?.Invoke(this, e);
                cbLookup.Width = Width;
                c = cbLookup;
            }
            c.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(c);
        }

        public bool Required => m_field.Required;

        /// <summary>
        /// A FieldLookupValue, or a FieldLookupValue[] when the field allows several values.
        /// Values are matched to the choices by LookupId.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                if (multiLookup != null)
                    return multiLookup.SelectedChoices.Select(kv => m_choices.First(v => v.LookupId == kv.Key)).ToArray();
                return cbLookup.SelectedValue;
            }
            set
            {
                if (multiLookup != null)
                    multiLookup.SetSelectedChoices(((value as FieldLookupValue[]) ?? new FieldLookupValue[0]).Select(v => v.LookupId).ToList());
                else
                    cbLookup.SelectedValue = m_choices.FirstOrDefault(v => v.LookupId == (value as FieldLookupValue)?.LookupId);
            }
        }

        public event EventHandler<EventArgs> OnChanged;
    }
}
