// Stand-in for the SharePoint client object model (CSOM) runtime: contexts, client objects, collections,
// results and exceptions. ExecuteQuery runs the queued loads and changes against the site store (Server.cs);
// reads show the store as it was after the context's last ExecuteQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default,
        FormsAuthentication,
        Anonymous
    }

    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action<Srv>> m_Queue = new List<Action<Srv>>();

        /// <summary>The server state as of the last successful ExecuteQuery; null before it.</summary>
        internal Srv Current;

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; }
        public ICredentials Credentials { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public FormsAuthenticationLoginInfo FormsAuthenticationLoginInfo { get; set; }
        /// <summary>
        /// Handlers get a new executor on every ExecuteQuery, but nothing here reads its
        /// RequestHeaders afterwards. Headers a handler adds therefore change nothing, unlike CSOM,
        /// which sends them with the request.
        /// </summary>
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>
        /// Queues a load. Without retrievals every scalar property becomes available, otherwise only
        /// the named ones.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            // A retrieval whose body is not a plain member access, such as one using Include,
            // yields a null name. Loaded treats a null name as a load of every scalar property,
            // not of what the expression asks for as in CSOM.
            var names = retrievals.Select(MemberName).ToList();
            Queue(s => clientObject.Loaded(s, names));
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            return obj as T ?? (T)ClientObject.Make(typeof(T), obj.Context, obj.Path);
        }

        /// <summary>
        /// Sends the queued requests: the site store is read, the address and the credentials are
        /// checked, then the queue runs in order. Any failure empties the queue and leaves the store
        /// and this context's view as they were.
        /// </summary>
        public virtual void ExecuteQuery()
        {
            var queue = m_Queue.ToList();
            m_Queue.Clear();
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor()));
            // Changes reach the store only when the whole queue succeeds. SharePoint keeps the
            // changes made by actions that ran before the failing one.
            Current = Srv.Run(this, queue);
        }

        public void Dispose()
        {
        }

        internal void Queue(Action<Srv> action)
        {
            m_Queue.Add(action);
        }

        private static string MemberName(LambdaExpression e)
        {
            var body = e.Body is UnaryExpression u ? u.Operand : e.Body;
            return (body as MemberExpression)?.Member.Name;
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Site m_Site;
        private Web m_Web;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        /// <summary>
        /// Site reads the same store record as Web, so it shares the web's values and role
        /// assignments.
        /// </summary>
        public Site Site => m_Site ?? (m_Site = ClientObject.Make<Site>(this, s => s.Web));
        public Web Web => m_Web ?? (m_Web = ClientObject.Make<Web>(this, s => s.Web));
    }

    public class ClientObject
    {
        private readonly Dictionary<string, ClientObject> m_Children = new Dictionary<string, ClientObject>();
        private readonly HashSet<string> m_Loaded = new HashSet<string>();
        private bool m_LoadedAll;

        /// <summary>Finds this object's record in a server state; returns null for a null object.</summary>
        internal Func<Srv, JToken> Path;

        internal ClientObject()
        {
        }

        public ClientRuntimeContext Context { get; internal set; }

        public bool IsPropertyAvailable(string propertyName)
        {
            var type = GetType().GetProperty(propertyName)?.PropertyType;
            return m_Loaded.Contains(propertyName) ||
                   (m_LoadedAll && type != null && !typeof(ClientObject).IsAssignableFrom(type));
        }

        public void RefreshLoad()
        {
            Context.Load(this);
        }

        /// <summary>This object's record in the state of the last ExecuteQuery, or null.</summary>
        internal JObject Node
        {
            get
            {
                try
                {
                    return Context.Current == null ? null : Path(Context.Current) as JObject;
                }
                catch (ServerException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Properties are read whether or not they were loaded. An unloaded property returns the
        /// stored value, or the fallback for a missing or deleted object, where CSOM throws
        /// PropertyOrFieldNotInitializedException.
        /// </summary>
        internal T Get<T>(string name, T fallback = default(T))
        {
            var t = Node?[name];
            return t == null || t.Type == JTokenType.Null ? fallback : t.ToObject<T>();
        }

        /// <summary>The record during a query; throws when the object does not exist.</summary>
        internal JObject Resolve(Srv s)
        {
            return Path(s) as JObject ?? throw new ServerException("The object does not exist. It may have been deleted by another user.");
        }

        internal void Loaded(Srv s, List<string> names)
        {
            Path(s);
            if (names.Count == 0 || names.Contains(null))
                m_LoadedAll = true;
            m_Loaded.UnionWith(names.Where(n => n != null));
        }

        internal void Queue(Action<Srv> action)
        {
            Context.Queue(action);
        }

        /// <summary>The same child object on every access.</summary>
        internal T Child<T>(string name, Func<Srv, JToken> path) where T : ClientObject
        {
            if (!m_Children.TryGetValue(name, out var child))
                m_Children[name] = child = Make(typeof(T), Context, path);
            return (T)child;
        }

        internal T Coll<T>(string name, Func<Srv, IEnumerable<JToken>> elements, string key = "id") where T : ClientObjectCollection
        {
            if (!m_Children.TryGetValue(name, out var c))
                m_Children[name] = c = MakeColl<T>(Context, elements, key);
            return (T)c;
        }

        internal static T Make<T>(ClientRuntimeContext ctx, Func<Srv, JToken> path) where T : ClientObject
        {
            return (T)Make(typeof(T), ctx, path);
        }

        internal static ClientObject Make(Type type, ClientRuntimeContext ctx, Func<Srv, JToken> path)
        {
            var o = (ClientObject)Activator.CreateInstance(type, true);
            o.Context = ctx;
            o.Path = path;
            return o;
        }

        internal static T MakeColl<T>(ClientRuntimeContext ctx, Func<Srv, IEnumerable<JToken>> elements, string key = "id") where T : ClientObjectCollection
        {
            var c = Make<T>(ctx, s => { elements(s).Count(); return new JObject(); });
            c.Elements = elements;
            c.KeyName = key;
            return c;
        }
    }

    public class ClientObjectCollection : ClientObject
    {
        internal Func<Srv, IEnumerable<JToken>> Elements;
        internal string KeyName = "id";

        internal ClientObjectCollection()
        {
        }

        internal IEnumerable<JToken> Snapshot
        {
            get
            {
                try
                {
                    return Context.Current == null ? new JToken[0] : Elements(Context.Current).ToList();
                }
                catch (ServerException)
                {
                    return new JToken[0];
                }
            }
        }

        internal string Key(JToken e)
        {
            return (string)e[KeyName];
        }
    }

    public class ClientObjectCollection<T> : ClientObjectCollection, IEnumerable<T> where T : ClientObject
    {
        private readonly Dictionary<string, T> m_Items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal ClientObjectCollection()
        {
        }

        public int Count => All().Count();

        public T this[int index] => All().ElementAt(index);

        public IEnumerator<T> GetEnumerator()
        {
            return All().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerating a collection that was never loaded gives its elements as of the last
        /// ExecuteQuery, where CSOM throws CollectionNotInitializedException.
        /// </summary>
        internal virtual IEnumerable<T> All()
        {
            return Snapshot.Select(e => Element(Key(e))).ToList();
        }

        /// <summary>The element with the given key, the same object on every access.</summary>
        internal T Element(string key)
        {
            if (!m_Items.TryGetValue(key, out var item))
                m_Items[key] = item = Create(key);
            return item;
        }

        internal virtual T Create(string key)
        {
            return Make<T>(Context, ElementPath(key));
        }

        private Func<Srv, JToken> ElementPath(string key)
        {
            return s => Elements(s).FirstOrDefault(x => string.Equals(Key(x), key, StringComparison.OrdinalIgnoreCase)) ??
                        throw new ServerException("Item does not exist. It may have been deleted by another user.");
        }
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class ServerException : Exception
    {
        internal ServerException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown when SharePoint Online refuses the sign-in name or password.</summary>
    public class IdcrlException : Exception
    {
        internal IdcrlException(string message) : base(message)
        {
        }
    }

    public class FormsAuthenticationLoginInfo
    {
        public FormsAuthenticationLoginInfo(string loginName, string password)
        {
            LoginName = loginName;
            Password = password;
        }

        public string LoginName { get; set; }
        public string Password { get; set; }
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly SecureString m_Password;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            UserName = username;
            m_Password = password;
        }

        public string UserName { get; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(UserName, m_Password);
        }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor webRequestExecutor)
        {
            WebRequestExecutor = webRequestExecutor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        internal WebRequestExecutor()
        {
        }

        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();
    }
}
