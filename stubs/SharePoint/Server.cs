// Stand-in for a SharePoint server: the site store is one JSON file named by the environment variable
// SPSTUB_STORE, read at each ExecuteQuery and written back when a queued change altered it. This class holds
// the server's rules the clients rely on: sign-in, addresses, check-out and versions, permissions and the
// conversion of field values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    internal sealed class Srv
    {
        private static readonly object Gate = new object();
        private readonly ClientRuntimeContext m_Ctx;
        internal readonly JObject Root;
        internal JObject Web;
        internal JObject User;
        internal bool Changed;

        private Srv(JObject root, ClientRuntimeContext ctx)
        {
            Root = root;
            m_Ctx = ctx;
        }

        internal static Srv Run(ClientRuntimeContext ctx, List<Action<Srv>> queue)
        {
            var path = Environment.GetEnvironmentVariable("SPSTUB_STORE");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("The environment variable SPSTUB_STORE names no site store.");
            lock (Gate)
            {
                JObject root;
                using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                    root = JObject.Load(reader);
                var s = new Srv(root, ctx);
                s.Connect();
                foreach (var action in queue)
                    action(s);
                if (s.Changed)
                    System.IO.File.WriteAllText(path, root.ToString());
                return s;
            }
        }

        /// <summary>Finds the host, signs in, then finds the web the context's address names.</summary>
        private void Connect()
        {
            var uri = new Uri(m_Ctx.Url);
            var sites = Arr(Root, "sites").ToList();
            if (!sites.Any(x => Authority((string)x["url"]) == Authority(m_Ctx.Url)))
                throw new WebException($"The remote name could not be resolved: '{uri.Host}'", WebExceptionStatus.NameResolutionFailure);
            User = SignIn(uri);
            Web = sites.FirstOrDefault(x => Norm((string)x["url"]) == Norm(m_Ctx.Url)) ??
                  throw new WebException("The remote server returned an error: (404) Not Found.", WebExceptionStatus.ProtocolError);
            if (!Web["userIds"].Values<int>().Contains(UserId))
                throw new WebException("The remote server returned an error: (403) Forbidden.", WebExceptionStatus.ProtocolError);
        }

        /// <summary>
        /// SharePoint Online takes only SharePointOnlineCredentials; other hosts take forms logins,
        /// Windows credentials, or none, which signs in the store's windowsUser.
        /// </summary>
        private JObject SignIn(Uri uri)
        {
            var online = uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase);
            string account, password = null, kind = online ? null : "i:0#.w|";
            var credentials = m_Ctx.Credentials;
            if (m_Ctx.AuthenticationMode == ClientAuthenticationMode.FormsAuthentication)
            {
                account = m_Ctx.FormsAuthenticationLoginInfo?.LoginName;
                password = m_Ctx.FormsAuthenticationLoginInfo?.Password ?? string.Empty;
                kind = online ? null : "i:0#.f|";
            }
            else if (credentials is SharePointOnlineCredentials spo)
            {
                var n = spo.GetCredential(uri, null);
                account = n.UserName;
                password = n.Password;
                kind = online ? "i:0#.f|membership|" : null;
            }
            else if (credentials != null)
            {
                var n = credentials.GetCredential(uri, "NTLM");
                account = string.IsNullOrEmpty(n?.Domain) ? n?.UserName : n.Domain + "\\" + n.UserName;
                password = n?.Password ?? string.Empty;
            }
            else
            {
                account = (string)Root["windowsUser"];
            }
            var user = kind == null ? null : Arr(Root, "users").FirstOrDefault(u =>
                ((string)u["loginName"]).StartsWith(kind, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)u["account"], account, StringComparison.OrdinalIgnoreCase) &&
                (password == null || (string)u["password"] == password));
            if (user == null && online)
                throw new IdcrlException("The sign-in name or password does not match one in the Microsoft account system.");
            return user ?? throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }

        private static string Authority(string url)
        {
            var u = new Uri(url);
            return (u.Scheme + "://" + u.Authority).ToLowerInvariant();
        }

        private static string Norm(string url)
        {
            var u = new Uri(url);
            return (u.Scheme + "://" + u.Authority + Uri.UnescapeDataString(u.AbsolutePath)).TrimEnd('/').ToLowerInvariant();
        }

        // ---- look-ups ----

        internal int UserId => (int)User["id"];
        internal IEnumerable<JObject> Lists => Arr(Web, "lists");
        internal IEnumerable<JObject> Users => Arr(Root, "users");
        internal IEnumerable<JObject> SiteUsers => Users.Where(u => Web["userIds"].Values<int>().Contains((int)u["id"]));
        internal IEnumerable<JObject> Groups => Arr(Web, "groups");
        internal IEnumerable<JObject> RoleDefs => Arr(Web, "roleDefinitions");

        internal static IEnumerable<JObject> Arr(JToken o, string name)
        {
            return (o?[name] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>();
        }

        internal static bool Flag(JToken o, string name)
        {
            return (bool?)o?[name] ?? false;
        }

        /// <summary>The securable object above: an item's list, a list's web; null for the web.</summary>
        internal static JObject Owner(JToken o)
        {
            return o?["lists"] != null ? null : o?.Parent?.Parent?.Parent as JObject;
        }

        internal JObject Principal(int? id)
        {
            return Users.Concat(Groups).FirstOrDefault(p => (int)p["id"] == id);
        }

        /// <summary>A user by login, account or e-mail, or a group by name.</summary>
        internal JObject FindPrincipal(string name)
        {
            return Users.Concat(Groups).FirstOrDefault(p => new[] { "loginName", "account", "email", "title" }
                .Any(k => string.Equals((string)p[k], name, StringComparison.OrdinalIgnoreCase)));
        }

        internal JObject ItemByUrl(string serverRelativeUrl)
        {
            var url = Uri.UnescapeDataString(serverRelativeUrl ?? string.Empty).TrimEnd('/');
            return Lists.SelectMany(l => Arr(l, "items")).FirstOrDefault(i => string.Equals((string)i["url"], url, StringComparison.OrdinalIgnoreCase));
        }

        internal JObject ListById(Guid id)
        {
            return Lists.FirstOrDefault(l => Guid.Parse((string)l["id"]) == id);
        }

        internal static JObject FileOf(JObject item)
        {
            return item?["file"] as JObject ?? throw new ServerException("File Not Found.");
        }

        internal static IEnumerable<JObject> Fields(JObject list)
        {
            return Arr(list, "fields");
        }

        internal static JObject Field(JObject list, string name)
        {
            return Fields(list).FirstOrDefault(f => (string)f["name"] == name);
        }

        internal static bool Visible(JObject field)
        {
            return !Flag(field, "hidden") && !Flag(field, "readOnly") && (string)field["group"] != "_Hidden";
        }

        /// <summary>Simple CAML: every Eq of the Where must hold; RowLimit is honoured.</summary>
        internal IEnumerable<JObject> Query(JObject list, string viewXml)
        {
            // No read here checks permissions, so every item of the list is returned, unlike
            // SharePoint, which leaves out items the user may not view.
            var items = Arr(list, "items").ToList();
            if (string.IsNullOrEmpty(viewXml))
                return items;
            var view = XElement.Parse(viewXml);
            // Eq elements are taken from anywhere in the view, even under an Or. Other operators
            // such as Neq, Lt or Contains, and OrderBy, are ignored, unlike CAML on SharePoint.
            foreach (var eq in view.Descendants("Eq"))
            {
                var name = (string)eq.Element("FieldRef")?.Attribute("Name");
                var value = (string)eq.Element("Value");
                items = items.Where(i => string.Equals(RawText(i, name), value, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            var limit = (int?)view.Element("RowLimit");
            return limit == null ? items : items.Take(limit.Value).ToList();
        }

        // ---- permissions ----

        internal static bool Unique(JObject o)
        {
            // A web always counts as unique, so a subweb never inherits role assignments from its
            // parent here, unlike SharePoint. This also ends the upward walk in Scope, since Owner
            // gives null for a web.
            return o["lists"] != null || Flag(o, "hasUniqueRoleAssignments");
        }

        /// <summary>The object whose role assignments apply: the nearest one with unique ones.</summary>
        internal static JObject Scope(JObject o)
        {
            while (!Unique(o))
                o = Owner(o);
            return o;
        }

        internal IEnumerable<JObject> Assignments(JObject o)
        {
            return Arr(Scope(o), "roleAssignments");
        }

        internal BasePermissions Permissions(JObject o)
        {
            var ids = new HashSet<int>(Groups.Where(g => g["userIds"].Values<int>().Contains(UserId)).Select(g => (int)g["id"])) { UserId };
            var bp = new BasePermissions();
            foreach (var ra in Assignments(o).Where(a => ids.Contains((int)a["principalId"])))
                foreach (var rd in RoleDefs.Where(d => ra["roleIds"].Values<int>().Contains((int)d["id"])))
                    foreach (var kind in rd["permissions"].Values<string>())
                        bp.Set((PermissionKind)Enum.Parse(typeof(PermissionKind), kind));
            return bp;
        }

        internal void Need(JObject o, PermissionKind kind)
        {
            if (!Permissions(o).Has(kind))
                throw new ServerException("Access denied. You do not have permission to perform this action or access this resource.");
        }

        internal void BreakInheritance(JObject o, bool copyRoleAssignments)
        {
            Need(o, PermissionKind.ManagePermissions);
            if (Unique(o))
                return;
            o["roleAssignments"] = new JArray(copyRoleAssignments ? Assignments(o).Select(a => a.DeepClone()) : new JToken[0]);
            o["hasUniqueRoleAssignments"] = true;
            Changed = true;
        }

        internal void ResetInheritance(JObject o)
        {
            Need(o, PermissionKind.ManagePermissions);
            if (o["lists"] != null)
                return;
            o["hasUniqueRoleAssignments"] = false;
            o.Remove("roleAssignments");
            Changed = true;
        }

        /// <summary>The object's own assignment of a principal, made when create is set.</summary>
        internal JObject OwnAssignment(JObject o, int principalId, bool create)
        {
            Need(o, PermissionKind.ManagePermissions);
            if (!Unique(o))
                throw new ServerException("This operation is not allowed on an object that inherits permissions.");
            if (Principal(principalId) == null)
                throw new ServerException("User cannot be found.");
            var list = o["roleAssignments"] as JArray ?? (JArray)(o["roleAssignments"] = new JArray());
            var ra = list.Children<JObject>().FirstOrDefault(a => (int)a["principalId"] == principalId);
            if (ra == null && create)
                list.Add(ra = new JObject { ["principalId"] = principalId, ["roleIds"] = new JArray() });
            Changed = true;
            return ra ?? throw new ServerException("Can not find the principal with id: " + principalId + ".");
        }

        internal void Bind(JObject o, int principalId, IEnumerable<int> add, IEnumerable<int> remove)
        {
            var ids = (JArray)OwnAssignment(o, principalId, true)["roleIds"];
            foreach (var id in add.Where(id => !ids.Values<int>().Contains(id)))
                ids.Add(id);
            foreach (var id in remove)
                ids.Where(t => (int)t == id).ToList().ForEach(t => t.Remove());
        }

        // ---- files: check-out, check-in, versions ----

        internal static int? CheckedOutBy(JObject item)
        {
            return (int?)FileOf(item)["checkedOutById"];
        }

        private void NotByOther(JObject item)
        {
            var by = CheckedOutBy(item);
            if (by != null && by != UserId)
                throw new ServerException($"The file \"{item["url"]}\" is checked out for editing by {Principal(by)?["title"]}.");
        }

        private static void NeedCheckedOut(JObject item)
        {
            if (CheckedOutBy(item) == null)
                throw new ServerException($"The file \"{item["url"]}\" is not checked out.");
        }

        internal static (int Major, int Minor) Numbers(string label)
        {
            if (label == null)
                return (0, 0);
            var p = label.Split('.');
            return (int.Parse(p[0]), int.Parse(p[1]));
        }

        internal static JArray Versions(JObject item)
        {
            var file = FileOf(item);
            return file["versions"] as JArray ?? (JArray)(file["versions"] = new JArray());
        }

        /// <summary>The version a reader sees: a check-out in a library with minor versions works on the next minor one.</summary>
        internal static string Label(JObject item)
        {
            var last = (string)Versions(item).LastOrDefault()?["label"];
            var (major, minor) = Numbers(last);
            return CheckedOutBy(item) != null && (last == null || Flag(Owner(item), "enableMinorVersions")) ? $"{major}.{minor + 1}" : last;
        }

        private void AddVersion(JObject item, bool major, string comment, bool overwrite = false)
        {
            var list = Owner(item);
            var versions = Versions(item);
            var last = versions.LastOrDefault();
            var (M, m) = Numbers((string)last?["label"]);
            var label = !Flag(list, "enableVersioning") || (overwrite && last != null) ? (string)last?["label"] ?? "1.0"
                : major || !Flag(list, "enableMinorVersions") ? $"{M + 1}.0" : $"{M}.{m + 1}";
            if (last != null && (string)last["label"] == label)
                last.Remove();
            versions.Add(new JObject
            {
                ["label"] = label, ["created"] = DateTime.UtcNow.ToString("o"), ["by"] = UserId,
                ["comment"] = comment ?? string.Empty, ["values"] = item["values"]?.DeepClone() ?? new JObject()
            });
            Changed = true;
        }

        internal void CheckOut(JObject item)
        {
            Need(item, PermissionKind.EditListItems);
            NotByOther(item);
            if (CheckedOutBy(item) == null)
                FileOf(item)["checkedInValues"] = item["values"]?.DeepClone();
            FileOf(item)["checkedOutById"] = UserId;
            Changed = true;
        }

        internal void CheckIn(JObject item, string comment, CheckinType type)
        {
            NeedCheckedOut(item);
            NotByOther(item);
            if (Fields(Owner(item)).Any(f => Visible(f) && Flag(f, "required") && Empty(Raw(item, (string)f["name"]))))
                throw new ServerException("You must fill out all required properties before checking in this document.");
            AddVersion(item, type != CheckinType.MinorCheckIn, comment, type == CheckinType.OverwriteCheckIn);
            FileOf(item)["checkedOutById"] = null;
            FileOf(item).Remove("checkedInValues");
        }

        internal void UndoCheckOut(JObject item)
        {
            NeedCheckedOut(item);
            if (CheckedOutBy(item) != UserId)
                Need(item, PermissionKind.CancelCheckout);
            var last = Versions(item).LastOrDefault();
            if (last == null)
                throw new ServerException("You cannot discard check out because there is no checked in version of the document. Please delete this document instead.");
            item["values"] = (FileOf(item)["checkedInValues"] ?? last["values"])?.DeepClone() ?? new JObject();
            FileOf(item)["checkedOutById"] = null;
            FileOf(item).Remove("checkedInValues");
            Changed = true;
        }

        /// <summary>Saves values. A file must be checked out by me where the library forces it; a save outside a check-out makes a new version.</summary>
        internal void Update(JObject item, Dictionary<string, object> values)
        {
            Need(item, PermissionKind.EditListItems);
            var list = Owner(item);
            var isFile = item["file"] != null;
            if (isFile)
            {
                NotByOther(item);
                if (CheckedOutBy(item) == null && Flag(list, "forceCheckout"))
                    throw new ServerException($"The file \"{item["url"]}\" is not checked out. You must first check out this document before making changes.");
            }
            var stored = item["values"] as JObject ?? (JObject)(item["values"] = new JObject());
            foreach (var kv in values)
            {
                if (kv.Key == "FileLeafRef")
                    item["url"] = Dir((string)item["url"]) + "/" + kv.Value;
                else
                    stored[kv.Key] = ToStore(Field(list, kv.Key), kv.Value);
            }
            if (isFile && CheckedOutBy(item) == null)
                AddVersion(item, false, string.Empty);
            Changed = true;
        }

        internal void RestoreByLabel(JObject item, string label)
        {
            Need(item, PermissionKind.EditListItems);
            NotByOther(item);
            var version = Versions(item).FirstOrDefault(v => (string)v["label"] == label) ??
                          throw new ServerException($"Version {label} of \"{item["url"]}\" does not exist.");
            item["values"] = version["values"]?.DeepClone() ?? new JObject();
            if (CheckedOutBy(item) == null)
                AddVersion(item, false, string.Empty);
            Changed = true;
        }

        /// <summary>Turns the current major version back into the next minor version of the one before.</summary>
        internal void UnPublish(JObject item, string comment)
        {
            Need(item, PermissionKind.EditListItems);
            if (CheckedOutBy(item) != null)
                throw new ServerException($"The file \"{item["url"]}\" is checked out for editing by {Principal(CheckedOutBy(item))?["title"]}.");
            var versions = Versions(item);
            var last = versions.LastOrDefault();
            var (major, minor) = Numbers((string)last?["label"]);
            if (last == null || minor != 0 || !Flag(Owner(item), "enableMinorVersions"))
                throw new ServerException($"The file \"{item["url"]}\" has no published major version to unpublish.");
            var next = versions.Select(v => Numbers((string)v["label"])).Where(n => n.Major == major - 1).Select(n => n.Minor).DefaultIfEmpty(0).Max() + 1;
            last["label"] = $"{major - 1}.{next}";
            last["comment"] = comment ?? string.Empty;
            Changed = true;
        }

        // ---- field values ----

        internal static string Dir(string url)
        {
            return url?.Substring(0, url.LastIndexOf('/'));
        }

        /// <summary>A stored value, with the values SharePoint computes from the item itself.</summary>
        internal static JToken Raw(JObject item, string name)
        {
            var url = (string)item["url"];
            switch (name)
            {
                case "ID": return item["id"];
                case "FileRef": return url;
                case "FileLeafRef": return url?.Substring(url.LastIndexOf('/') + 1);
                case "FileDirRef": return Dir(url);
                case "FSObjType": return Flag(item, "folder") ? 1 : 0;
                default: return item["values"]?[name];
            }
        }

        internal static DateTime Date(JToken t)
        {
            return t == null || t.Type == JTokenType.Null ? DateTime.MinValue
                : DateTime.Parse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        internal static string RawText(JObject item, string name)
        {
            var t = Raw(item, name);
            return t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : t?.ToString();
        }

        private static bool Empty(JToken t)
        {
            return t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.String && (string)t == string.Empty) || (t is JArray a && a.Count == 0);
        }

        internal object Value(JObject item, string name)
        {
            return ToClient(Field(Owner(item), name), Raw(item, name));
        }

        internal Dictionary<string, object> Values(JObject item)
        {
            var names = Fields(Owner(item)).Select(f => (string)f["name"])
                .Concat(new[] { "ID", "FileRef", "FileLeafRef", "FileDirRef", "FSObjType" })
                .Concat(((item["values"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()).Select(p => p.Name));
            var d = new Dictionary<string, object>();
            foreach (var name in names.Distinct())
                d[name] = Value(item, name);
            return d;
        }

        private object ToClient(JObject field, JToken v)
        {
            if (v == null || v.Type == JTokenType.Null)
                return null;
            var type = (string)field?["type"] ?? string.Empty;
            var many = v as JArray ?? new JArray(v);
            switch (type)
            {
                case "Number":
                case "Currency":
                    return (double)v;
                case "Boolean":
                    return (bool)v;
                case "DateTime":
                    return Date(v);
                case "MultiChoice":
                    return many.Values<string>().ToArray();
                case "URL":
                    return new FieldUrlValue { Url = (string)v["url"], Description = (string)v["description"] };
                case "User":
                case "UserMulti":
                    var users = many.Select(id => Principal((int)id)).Where(p => p != null)
                        .Select(p => new FieldUserValue { LookupId = (int)p["id"], LookupValue = (string)p["title"] }).ToArray();
                    return type == "User" ? (object)users.FirstOrDefault() : users;
                case "Lookup":
                case "LookupMulti":
                    var target = ListById(Guid.Parse((string)field["lookupList"]));
                    var lookups = many.Select(id => new FieldLookupValue
                    {
                        LookupId = (int)id,
                        LookupValue = RawText(Arr(target, "items").FirstOrDefault(i => (int)i["id"] == (int)id) ?? new JObject(), (string)field["lookupField"] ?? "Title")
                    }).ToArray();
                    return type == "Lookup" ? (object)lookups.FirstOrDefault() : lookups;
                case "TaxonomyFieldType":
                case "TaxonomyFieldTypeMulti":
                    var terms = many.Select(t => new TaxonomyFieldValue { Label = (string)t["label"], TermGuid = (string)t["termGuid"], WssId = (int?)t["wssId"] ?? -1 }).ToList();
                    return type == "TaxonomyFieldType" ? (object)terms.FirstOrDefault() : new TaxonomyFieldValueCollection(m_Ctx, terms);
                default:
                    return v.Type == JTokenType.Integer ? (int)v : v is JValue jv ? jv.Value : v.ToString();
            }
        }

        private JToken ToStore(JObject field, object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case FieldUserValue u:
                    return u.LookupId > 0 ? u.LookupId : (int)(FindPrincipal(u.LookupValue) ?? throw new ServerException("The user does not exist or is not unique."))["id"];
                case FieldLookupValue l:
                    return l.LookupId;
                case FieldLookupValue[] many:
                    return new JArray(many.Select(x => ToStore(field, x)));
                case FieldUrlValue url:
                    return new JObject { ["url"] = url.Url, ["description"] = url.Description };
                case TaxonomyFieldValue t:
                    return new JObject { ["label"] = t.Label, ["termGuid"] = t.TermGuid, ["wssId"] = t.WssId };
                case TaxonomyFieldValueCollection terms:
                    return new JArray(terms.Select(x => ToStore(field, x)));
                case DateTime d:
                    return (d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d).ToString("yyyy-MM-ddTHH:mm:ssZ");
                default:
                    return JToken.FromObject(value);
            }
        }
    }
}
