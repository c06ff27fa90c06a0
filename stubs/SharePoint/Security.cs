// Stand-in for the CSOM security objects: principals, role definitions, role assignments with inheritance,
// and permission masks, kept in the site store.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class SecurableObject : ClientObject
    {
        public bool HasUniqueRoleAssignments => Node != null && Srv.Unique(Node);

        public RoleAssignmentCollection RoleAssignments
        {
            get
            {
                var c = Coll<RoleAssignmentCollection>("RoleAssignments", s => s.Assignments(Resolve(s)), "principalId");
                c.Owner = this;
                return c;
            }
        }

        public BasePermissions EffectiveBasePermissions => Node == null ? new BasePermissions() : Context.Current.Permissions(Node);

        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // clearSubscopes is ignored in this stub; in CSOM, true also resets unique permissions
            // on the objects below.
            Queue(s => s.BreakInheritance(Resolve(s), copyRoleAssignments));
        }

        public virtual void ResetRoleInheritance()
        {
            Queue(s => s.ResetInheritance(Resolve(s)));
        }
    }

    public class Principal : ClientObject
    {
        public int Id => Get<int>("id");
        public string Title => Get<string>("title");
        public string LoginName => Get<string>("loginName") ?? Title;

        public PrincipalType PrincipalType => Node == null ? PrincipalType.None
            : Node["userIds"] != null ? PrincipalType.SharePointGroup
            : (PrincipalType)Enum.Parse(typeof(PrincipalType), Get("principalType", "User"));
    }

    public class User : Principal
    {
        public string Email => Get<string>("email");
    }

    public class Group : Principal
    {
        public UserCollection Users => Coll<UserCollection>("Users", s =>
        {
            var ids = Resolve(s)["userIds"].Values<int>().ToList();
            return s.Users.Where(u => ids.Contains((int)u["id"]));
        });
    }

    public class UserCollection : ClientObjectCollection<User>
    {
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        public Group GetById(int id)
        {
            return Make<Group>(Context, s => Elements(s).FirstOrDefault(g => (int)g["id"] == id) ?? throw new ServerException("Group cannot be found."));
        }
    }

    public class RoleDefinition : ClientObject
    {
        public int Id => Get<int>("id");
        public string Name => Get<string>("name");
        public bool Hidden => Get<bool>("hidden");
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinition GetById(int id) => Find(d => (int)d["id"] == id, "id " + id);
        public RoleDefinition GetByName(string name) => Find(d => (string)d["name"] == name, name);

        private RoleDefinition Find(Func<JToken, bool> match, string what)
        {
            return Make<RoleDefinition>(Context, s => Elements(s).FirstOrDefault(match) ?? throw new ServerException("Cannot find the role definition " + what + "."));
        }
    }

    /// <summary>
    /// Either a client-side list (made with a context, handed to RoleAssignments.Add) or the bindings of
    /// an assignment, whose Remove is sent by RoleAssignment.Update.
    /// </summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly bool m_ClientSide;
        internal readonly List<RoleDefinition> Local = new List<RoleDefinition>();
        internal readonly List<RoleDefinition> Removed = new List<RoleDefinition>();

        internal RoleDefinitionBindingCollection()
        {
        }

        public RoleDefinitionBindingCollection(ClientRuntimeContext context)
        {
            Context = context;
            Path = s => new JObject();
            m_ClientSide = true;
        }

        public void Add(RoleDefinition roleDefinition)
        {
            Local.Add(roleDefinition);
        }

        public void Remove(RoleDefinition roleDefinition)
        {
            Removed.Add(roleDefinition);
        }

        internal override IEnumerable<RoleDefinition> All()
        {
            return m_ClientSide ? Local.ToList() : base.All();
        }
    }

    public class RoleAssignment : ClientObject
    {
        internal SecurableObject Owner;

        public int PrincipalId => Get<int>("principalId");
        public Principal Member => Child<Principal>("Member", s => s.Principal((int)Resolve(s)["principalId"]));

        public RoleDefinitionBindingCollection RoleDefinitionBindings => Coll<RoleDefinitionBindingCollection>("RoleDefinitionBindings", s =>
        {
            var ids = Resolve(s)["roleIds"].Values<int>().ToList();
            return s.RoleDefs.Where(d => ids.Contains((int)d["id"]));
        });

        public void DeleteObject()
        {
            Queue(s => s.OwnAssignment(Owner.Resolve(s), (int)Resolve(s)["principalId"], false).Remove());
        }

        /// <summary>Sends the bindings removed from RoleDefinitionBindings.</summary>
        public void Update()
        {
            var bindings = RoleDefinitionBindings;
            var remove = bindings.Removed.ToList();
            bindings.Removed.Clear();
            // Only removals are sent. Roles added to RoleDefinitionBindings with Add stay in Local
            // and never reach the store, unlike CSOM, where Update sends them too.
            Queue(s => s.Bind(Owner.Resolve(s), (int)Resolve(s)["principalId"],
                new int[0], remove.Select(r => (int)r.Resolve(s)["id"])));
        }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        internal SecurableObject Owner;

        /// <summary>Gives the principal the roles, joining them to an assignment it already has.</summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            var roles = roleBindings.Local.ToList();
            Queue(s => s.Bind(Owner.Resolve(s), (int)principal.Resolve(s)["id"], roles.Select(r => (int)r.Resolve(s)["id"]), new int[0]));
            return Assignment(s => Elements(s).FirstOrDefault(a => (int)a["principalId"] == (int)principal.Resolve(s)["id"]));
        }

        internal override RoleAssignment Create(string key)
        {
            var ra = base.Create(key);
            ra.Owner = Owner;
            return ra;
        }

        private RoleAssignment Assignment(Func<Srv, JToken> path)
        {
            var ra = Make<RoleAssignment>(Context, path);
            ra.Owner = Owner;
            return ra;
        }
    }

    public class BasePermissions
    {
        private ulong m_Mask;

        public void Set(PermissionKind perm)
        {
            // Setting EmptyMask leaves the mask as it is here, whereas CSOM's Set clears it.
            m_Mask = perm == PermissionKind.FullMask ? ulong.MaxValue : perm == PermissionKind.EmptyMask ? m_Mask : m_Mask | Bit(perm);
        }

        public bool Has(PermissionKind perm)
        {
            return perm == PermissionKind.EmptyMask || (perm == PermissionKind.FullMask ? m_Mask == ulong.MaxValue : (m_Mask & Bit(perm)) != 0);
        }

        /// <summary>The single permissions set in this mask.</summary>
        internal IEnumerable<PermissionKind> Kinds => Enum.GetValues(typeof(PermissionKind)).Cast<PermissionKind>()
            .Where(k => k != PermissionKind.EmptyMask && k != PermissionKind.FullMask && Has(k));

        private static ulong Bit(PermissionKind perm)
        {
            return 1UL << ((int)perm - 1);
        }
    }

    public enum PermissionKind
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 3,
        DeleteListItems = 4,
        ApproveItems = 5,
        OpenItems = 6,
        ViewVersions = 7,
        DeleteVersions = 8,
        CancelCheckout = 9,
        ManagePersonalViews = 10,
        ManageLists = 12,
        ViewFormPages = 13,
        AnonymousSearchAccessList = 14,
        Open = 17,
        ViewPages = 18,
        AddAndCustomizePages = 19,
        ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21,
        ViewUsageData = 22,
        CreateSSCSite = 23,
        ManageSubwebs = 24,
        CreateGroups = 25,
        ManagePermissions = 26,
        BrowseDirectories = 27,
        BrowseUserInfo = 28,
        AddDelPrivateWebParts = 29,
        UpdatePersonalWebParts = 30,
        ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32,
        UseClientIntegration = 37,
        UseRemoteAPIs = 38,
        ManageAlerts = 39,
        CreateAlerts = 40,
        EditMyUserInfo = 41,
        EnumeratePermissions = 63,
        FullMask = 65
    }
}
