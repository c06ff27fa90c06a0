using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LanmeRix.SharePoint.Client.Controls.FieldControls
{
    /// <summary>
    /// Editor for a managed metadata field: the terms of the field's term set, in a drop-down for a
    /// single value or in the multi-lookup lists when the field allows several.
    /// </summary>
    public class SPManagedMetadataControl : Panel, IFieldControl
    {
        private readonly TaxonomyField m_field;
        private readonly List<TaxonomyFieldValue> m_terms;
        private readonly SPLookupControlBase cbTerms;
        private readonly SPMultiLookupControl multiTerms;

        public SPManagedMetadataControl(TaxonomyField f)
        {
            m_field = f ?? throw new ArgumentNullException(nameof(f));
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TermCollection terms = TaxonomySession.GetTaxonomySession(f.Context).TermStores.GetById(f.SspId).GetTermSet(f.TermSetId).GetAllTerms();
            f.Context.Load(terms);
            f.Context.ExecuteQuery();
            m_terms = terms.Select(t => new TaxonomyFieldValue { Label = t.Name, TermGuid = t.Id.ToString() }).ToList();

            Control c;
            if (f.AllowMultipleValues)
            {
                // The multi-lookup lists key their entries by an int: here the term's index.
                multiTerms = new SPMultiLookupControl(f, m_terms.Select((t, i) => new KeyValuePair<int, string>(i, t.Label)).ToList());
                multiTerms.OnChanged += (s, e) => OnChanged?.Invoke(this, e);
                c = multiTerms;
            }
            else
            {
                cbTerms = new SPLookupControlBase(f) { DisplayMember = nameof(TaxonomyFieldValue.Label) };
                cbTerms.Items.AddRange(m_terms.ToArray());
                cbTerms.SelectedValueChanged += (s, e) => OnChanged?.Invoke(this, e);
                cbTerms.Width = Width;
                c = cbTerms;
            }
            c.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(c);
        }

        public bool Required => m_field.Required;

        /// <summary>
        /// A TaxonomyFieldValue, or a TaxonomyFieldValueCollection when the field allows several
        /// values. Values are matched to the terms by TermGuid.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                if (multiTerms == null)
                    return cbTerms.SelectedValue;
                var values = new TaxonomyFieldValueCollection(m_field.Context, null, m_field);
                values.PopulateFromLabelGuidPairs(string.Join(";", multiTerms.SelectedChoices.Select(kv => m_terms[kv.Key].Label + "|" + m_terms[kv.Key].TermGuid)));
                return values;
            }
            set
            {
                var guids = (value as IEnumerable<TaxonomyFieldValue> ?? new[] { value as TaxonomyFieldValue }).Where(v => v != null).Select(v => new Guid(v.TermGuid)).ToList();
                var chosen = m_terms.Where(t => guids.Contains(new Guid(t.TermGuid))).ToList();
                if (multiTerms != null)
                    multiTerms.SetSelectedChoices(chosen.Select(t => m_terms.IndexOf(t)).ToList());
                else
                    cbTerms.SelectedValue = chosen.FirstOrDefault();
            }
        }

        public event EventHandler<EventArgs> OnChanged;
    }
}
