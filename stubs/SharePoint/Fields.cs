// Stand-in for the CSOM fields (one class per field kind, as the store's field type names it) and the field
// value objects.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// This enum stops at WorkflowEventType, while CSOM's FieldType also names later kinds such as
    /// Geolocation. Fields of those types therefore give Invalid from FieldTypeKind in this stub.
    /// </summary>
    public enum FieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Threading = 13,
        Guid = 14,
        MultiChoice = 15,
        GridChoice = 16,
        Calculated = 17,
        File = 18,
        Attachments = 19,
        User = 20,
        Recurrence = 21,
        CrossProjectLink = 22,
        ModStat = 23,
        Error = 24,
        ContentTypeId = 25,
        PageSeparator = 26,
        ThreadIndex = 27,
        WorkflowStatus = 28,
        AllDayEvent = 29,
        WorkflowEventType = 30
    }

    public enum ChoiceFormatType
    {
        Dropdown,
        RadioButtons
    }

    public enum DateTimeFieldFormatType
    {
        DateOnly,
        DateTime
    }

    public enum FieldUserSelectionMode
    {
        PeopleOnly,
        PeopleAndGroups
    }

    /// <summary>The fields of a list; ClientRuntimeContext.CastTo gives the class of a field's kind (FieldText, FieldChoice, TaxonomyField...).</summary>
    public class FieldCollection : ClientObjectCollection<Field>
    {
    }

    public class Field : ClientObject
    {
        /// <summary>The stored id, or one made from the internal name.</summary>
        public Guid Id => Get<Guid?>("id") ?? new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(InternalName ?? string.Empty)));
        public string InternalName => Get<string>("name");
        public string Title => Get<string>("title");
        public string Description => Get<string>("description");
        public string Group => Get("group", "Custom Columns");
        public bool Required => Get<bool>("required");
        public bool Hidden => Get<bool>("hidden");
        public bool ReadOnlyField => Get<bool>("readOnly");
        public string TypeAsString => Get<string>("type");

        public FieldType FieldTypeKind
        {
            get
            {
                var type = (TypeAsString ?? string.Empty).Replace("UserMulti", "User").Replace("LookupMulti", "Lookup");
                if (type.StartsWith("Taxonomy"))
                    return FieldType.Invalid;
                return Enum.TryParse(type, out FieldType kind) ? kind : FieldType.Invalid;
            }
        }
    }

    public class FieldText : Field
    {
        public int MaxLength => Get("maxLength", 255);
    }

    public class FieldMultiLineText : Field
    {
        public int NumberOfLines => Get("lines", 6);
        public bool RichText => Get<bool>("richText");
    }

    public class FieldNumber : Field
    {
        public double MinimumValue => Get("min", double.MinValue);
        public double MaximumValue => Get("max", double.MaxValue);
    }

    public class FieldCurrency : FieldNumber
    {
    }

    public class FieldDateTime : Field
    {
        public DateTimeFieldFormatType DisplayFormat => (DateTimeFieldFormatType)Enum.Parse(typeof(DateTimeFieldFormatType), Get("format", "DateTime"));
    }

    public class FieldMultiChoice : Field
    {
        public string[] Choices => Node?["choices"]?.Values<string>().ToArray() ?? new string[0];
    }

    public class FieldChoice : FieldMultiChoice
    {
        public ChoiceFormatType EditFormat => (ChoiceFormatType)Enum.Parse(typeof(ChoiceFormatType), Get("editFormat", "Dropdown"));
    }

    public class FieldLookup : Field
    {
        public bool AllowMultipleValues => TypeAsString?.EndsWith("Multi") ?? false;

        /// <summary>The id of the list the values come from, as "{guid}".</summary>
        public string LookupList => Get<string>("lookupList");
        public string LookupField => Get("lookupField", "Title");
    }

    public class FieldUser : FieldLookup
    {
        public FieldUserSelectionMode SelectionMode => (FieldUserSelectionMode)Enum.Parse(typeof(FieldUserSelectionMode), Get("selectionMode", "PeopleOnly"));

        /// <summary>The group whose members may be chosen; 0 for everybody.</summary>
        public int SelectionGroup => Get<int>("selectionGroup");
    }

    /// <summary>
    /// FieldUrl has no members in this stub; the CSOM class also has a DisplayFormat property.
    /// </summary>
    public class FieldUrl : Field
    {
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
        /// <summary>A value naming a user by login name or e-mail; the server resolves it on save.</summary>
        public static FieldUserValue FromUser(string userName)
        {
            return new FieldUserValue { LookupId = -1, LookupValue = userName };
        }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}
