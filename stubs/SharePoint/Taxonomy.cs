// Stand-in for the CSOM managed metadata (taxonomy) objects, as far as a term picker and the managed
// metadata field need them; term stores live in the site store under each site's "termStores".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    /// <summary>
    /// Term stores are found by id, term sets by id within a store, and a set's terms are gathered
    /// from nested "terms" arrays at every depth, so a term's children come from its own "terms"
    /// array; an id that matches nothing throws ServerException.
    /// </summary>
    public class TaxonomyField : FieldLookup
    {
        public Guid SspId => Get<Guid>("sspId");
        public Guid TermSetId => Get<Guid>("termSetId");

        public void SetFieldValueByValue(ListItem item, TaxonomyFieldValue taxValue)
        {
            item[InternalName] = taxValue;
        }

        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection taxValueCollection)
        {
            item[InternalName] = taxValueCollection;
        }
    }

    public class TaxonomyFieldValue
    {
        public string Label { get; set; }

        /// <summary>The term's id as a string.</summary>
        public string TermGuid { get; set; }

        /// <summary>The term's id in the site's hidden taxonomy list; -1 for a term not used there yet.</summary>
        public int WssId { get; set; } = -1;
    }

    public class TaxonomyFieldValueCollection : IEnumerable<TaxonomyFieldValue>
    {
        private readonly List<TaxonomyFieldValue> m_Values = new List<TaxonomyFieldValue>();

        /// <summary>An empty collection: the project passes no field value text.</summary>
        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField)
        {
        }

        internal TaxonomyFieldValueCollection(ClientRuntimeContext context, IEnumerable<TaxonomyFieldValue> values)
        {
            m_Values.AddRange(values);
        }

        /// <summary>Replaces the values with "Label|TermGuid;Label|TermGuid".</summary>
        public void PopulateFromLabelGuidPairs(string text)
        {
            m_Values.Clear();
            m_Values.AddRange((text ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Parse));
        }

        public IEnumerator<TaxonomyFieldValue> GetEnumerator()
        {
            return m_Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static TaxonomyFieldValue Parse(string labelGuid)
        {
            var bar = labelGuid.LastIndexOf('|');
            return new TaxonomyFieldValue { Label = labelGuid.Substring(0, Math.Max(bar, 0)), TermGuid = labelGuid.Substring(bar + 1) };
        }
    }

    public class TaxonomySession : ClientObject
    {
        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context)
        {
            return Make<TaxonomySession>(context, s => s.Web);
        }

        public TermStoreCollection TermStores => Coll<TermStoreCollection>("TermStores", s => Srv.Arr(Resolve(s), "termStores"));
    }

    public class TermStoreCollection : ClientObjectCollection<TermStore>
    {
        public TermStore GetById(Guid id)
        {
            return Make<TermStore>(Context, s => Elements(s).FirstOrDefault(t => Guid.Parse((string)t["id"]) == id) ?? throw new ServerException("Specified argument was out of the range of valid values."));
        }
    }

    public class TermStore : ClientObject
    {
        public TermSet GetTermSet(Guid termSetId)
        {
            return Make<TermSet>(Context, s => Srv.Arr(Resolve(s), "termSets").FirstOrDefault(t => Guid.Parse((string)t["id"]) == termSetId) ??
                                               throw new ServerException("Specified argument was out of the range of valid values."));
        }
    }

    public class TermSet : ClientObject
    {
        /// <summary>Every term of the set, the children following their parent.</summary>
        public TermCollection GetAllTerms()
        {
            return MakeColl<TermCollection>(Context, s => All(Resolve(s)));
        }

        private static IEnumerable<JObject> All(JToken parent)
        {
            return Srv.Arr(parent, "terms").SelectMany(t => new[] { t }.Concat(All(t)));
        }
    }

    public class TermCollection : ClientObjectCollection<Term>
    {
    }

    public class Term : ClientObject
    {
        public Guid Id => Get<Guid>("id");
        public string Name => Get<string>("name");
    }
}
