// Stand-in for the CSOM lists, list items, files, folders, file versions and the Power Automate flow calls
// of a list, backed by the site store.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1,
        Web = 2
    }

    public enum CheckOutType
    {
        Online = 0,
        Offline = 1,
        None = 2
    }

    public enum CheckinType
    {
        MinorCheckIn = 0,
        MajorCheckIn = 1,
        OverwriteCheckIn = 2
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        public List GetById(Guid id)
        {
            return Make<List>(Context, s => Elements(s).FirstOrDefault(l => Guid.Parse((string)l["id"]) == id) ??
                                            throw new ServerException("List does not exist. It may have been deleted by another user."));
        }

        public List GetByTitle(string title)
        {
            return Make<List>(Context, s => Elements(s).FirstOrDefault(l => string.Equals((string)l["title"], title, StringComparison.OrdinalIgnoreCase)) ??
                                            throw new ServerException($"List '{title}' does not exist at site with URL '{s.Web["url"]}'."));
        }
    }

    public class List : SecurableObject
    {
        public Guid Id => Get<Guid>("id");
        public string Title => Get<string>("title");
        public string EntityTypeName => Get<string>("entityTypeName");
        public string DefaultViewUrl => Get<string>("defaultViewUrl");
        public bool EnableMinorVersions => Get<bool>("enableMinorVersions");
        public bool ForceCheckout => Get<bool>("forceCheckout");

        public FieldCollection Fields => Coll<FieldCollection>("Fields", s => Srv.Fields(Resolve(s)), "name");

        public ListItemCollection GetItems(CamlQuery query)
        {
            var viewXml = query?.ViewXml;
            return MakeColl<ListItemCollection>(Context, s => s.Query(Resolve(s), viewXml));
        }

        public ListItem GetItemById(int id)
        {
            return Make<ListItem>(Context, s => Srv.Arr(Resolve(s), "items").FirstOrDefault(i => (int)i["id"] == id) ??
                                                throw new ServerException("Item does not exist. It may have been deleted by another user."));
        }

        /// <summary>The flow with its trigger schema, as {"properties":{"displayName","triggerSchema"}}.</summary>
        public FlowSynchronizationResult SyncFlowInstance(Guid flowID)
        {
            return Flow(s => new JObject { ["properties"] = new JObject { ["displayName"] = Flow(s, flowID)["name"], ["triggerSchema"] = Flow(s, flowID)["triggerSchema"] } });
        }

        /// <summary>The flow's callback URL, as {"response":{"value"}}; environment variables in the stored URL are expanded.</summary>
        public FlowSynchronizationResult SyncFlowCallbackUrl(string flowId)
        {
            return Flow(s => new JObject { ["response"] = new JObject { ["value"] = Environment.ExpandEnvironmentVariables((string)Flow(s, Guid.Parse(flowId))["callbackUrl"]) } });
        }

        public FlowSynchronizationResult SyncFlowInstances(bool retrieveGroupFlows)
        {
            return Flow(s => new JObject
            {
                ["value"] = new JArray(Srv.Arr(Resolve(s), "flows").Select(f => new JObject { ["name"] = f["id"], ["properties"] = new JObject { ["displayName"] = f["name"] } }))
            });
        }

        private JObject Flow(Srv s, Guid id)
        {
            return Srv.Arr(Resolve(s), "flows").FirstOrDefault(f => Guid.Parse((string)f["id"]) == id) ?? throw new ServerException($"Flow {id} was not found.");
        }

        private FlowSynchronizationResult Flow(Func<Srv, JObject> data)
        {
            var result = Make<FlowSynchronizationResult>(Context, s => new JObject());
            Queue(s => result.SynchronizationData = data(s).ToString());
            return result;
        }
    }

    public class FlowSynchronizationResult : ClientObject
    {
        public string SynchronizationData { get; internal set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\">\r\n    <Query>\r\n    </Query>\r\n</View>" };
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
    }

    public class ListItem : SecurableObject
    {
        private readonly Dictionary<string, object> m_Pending = new Dictionary<string, object>();

        public int Id => Get<int>("id");
        public FileSystemObjectType FileSystemObjectType => Node == null ? FileSystemObjectType.Invalid : Get<bool>("folder") ? FileSystemObjectType.Folder : FileSystemObjectType.File;

        /// <summary>A field value by internal name; values set here are saved by Update.</summary>
        public object this[string fieldName]
        {
            get => m_Pending.TryGetValue(fieldName, out var v) ? v : Node == null ? null : Context.Current.Value(Node, fieldName);
            set => m_Pending[fieldName] = value;
        }

        public Dictionary<string, object> FieldValues
        {
            get
            {
                var values = Node == null ? new Dictionary<string, object>() : Context.Current.Values(Node);
                foreach (var kv in m_Pending)
                    values[kv.Key] = kv.Value;
                return values;
            }
        }

        public List ParentList => Child<List>("ParentList", s => Srv.Owner(Resolve(s)));
        public File File => Child<File>("File", s => Resolve(s)["file"] == null ? null : Resolve(s));
        public Folder Folder => Child<Folder>("Folder", s => Srv.Flag(Resolve(s), "folder") ? Resolve(s) : null);

        public void Update()
        {
            var values = new Dictionary<string, object>(m_Pending);
            Queue(s =>
            {
                s.Update(Resolve(s), values);
                foreach (var kv in values.Where(kv => m_Pending.TryGetValue(kv.Key, out var v) && v == kv.Value))
                    m_Pending.Remove(kv.Key);
            });
        }
    }

    public class File : ClientObject
    {
        private JObject FileNode => Node?["file"] as JObject;

        public string Name => Srv.RawText(Node ?? new JObject(), "FileLeafRef");
        public string ServerRelativeUrl => Get<string>("url");
        public Guid UniqueId => Get<Guid>("uniqueId");
        public long Length => (long?)FileNode?["size"] ?? 0;
        /// <summary>
        /// This stub reports only None or Online and never Offline, which CSOM's CheckOutType can
        /// also report.
        /// </summary>
        public CheckOutType CheckOutType => FileNode == null || FileNode["checkedOutById"]?.Type != JTokenType.Integer ? CheckOutType.None : CheckOutType.Online;
        public User CheckedOutByUser => Child<User>("CheckedOutByUser", s => s.Principal(Srv.CheckedOutBy(Resolve(s))));
        public string UIVersionLabel => Node == null ? null : Srv.Label(Node);
        public int MajorVersion => Srv.Numbers(UIVersionLabel).Major;
        public int MinorVersion => Srv.Numbers(UIVersionLabel).Minor;
        public string CheckInComment => (string)Current?["comment"];
        public DateTime TimeLastModified => Srv.Date(Current?["created"]);
        public User ModifiedBy => Child<User>("ModifiedBy", s => s.Principal((int?)Srv.Versions(Resolve(s)).LastOrDefault()?["by"]));
        public ListItem ListItemAllFields => Child<ListItem>("ListItemAllFields", s => Resolve(s));

        public FileVersionCollection Versions
        {
            get
            {
                var c = Coll<FileVersionCollection>("Versions", s =>
                {
                    var item = Resolve(s);
                    var versions = Srv.Versions(item).Children<JObject>().ToList();
                    return Srv.CheckedOutBy(item) == null ? versions.Take(versions.Count - 1) : versions;
                }, "label");
                c.File = this;
                return c;
            }
        }

        private JObject Current => FileNode?["versions"]?.LastOrDefault() as JObject;

        public void CheckOut()
        {
            Queue(s => s.CheckOut(Resolve(s)));
        }

        public void CheckIn(string comment, CheckinType checkInType)
        {
            Queue(s => s.CheckIn(Resolve(s), comment, checkInType));
        }

        public void UndoCheckOut()
        {
            Queue(s => s.UndoCheckOut(Resolve(s)));
        }

        public void UnPublish(string comment)
        {
            Queue(s => s.UnPublish(Resolve(s), comment));
        }
    }

    public class Folder : ClientObject
    {
        public ListItem ListItemAllFields => Child<ListItem>("ListItemAllFields", s => Resolve(s));
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        internal File File;

        /// <summary>Makes the values of the given version current again, as a new version unless the file is checked out.</summary>
        public void RestoreByLabel(string versionlabel)
        {
            Queue(s => s.RestoreByLabel(File.Resolve(s), versionlabel));
        }
    }

    public class FileVersion : ClientObject
    {
        private JObject FileNode => Node?.Parent?.Parent?.Parent as JObject;
        private JObject Item => FileNode?.Parent?.Parent as JObject;

        public string VersionLabel => Get<string>("label");
        public int ID => Srv.Numbers(VersionLabel).Major * 512 + Srv.Numbers(VersionLabel).Minor;
        public DateTime Created => Srv.Date(Node?["created"]);
        public User CreatedBy => Child<User>("CreatedBy", s => s.Principal((int?)Resolve(s)["by"]));
        public string CheckInComment => Get<string>("comment");
        public int Size => (int?)FileNode?["size"] ?? 0;
        public bool IsCurrentVersion => false;

        /// <summary>The address of the version relative to the web: _vti_history/ID/path of the file in the web.</summary>
        public string Url
        {
            get
            {
                var web = Srv.Owner(Srv.Owner(Item));
                var webPath = web == null ? string.Empty : new Uri((string)web["url"]).AbsolutePath.TrimEnd('/');
                return Item == null ? null : $"_vti_history/{ID}{((string)Item["url"]).Substring(webPath.Length)}";
            }
        }
    }
}
