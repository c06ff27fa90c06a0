namespace SELVARIA.Shell.SP.SPContextMenu.Helpers
{
    /// <summary>
    /// Description of PermissionSet.
    /// </summary>
    public class PermissionSet
    {
        
        /// <summary>
        /// The fields are read-only, so an entry cannot change after it is built.
        /// </summary>
        public readonly int PrincipalID;
        public readonly int RoleID;
        public readonly string RoleName;
        public readonly string PrincipalName;


        /// <summary>
        /// The arguments come in the order principal ID, principal name, role ID, role name, which
        /// differs from the order of the fields.
        /// </summary>
        public PermissionSet(int pid, string pname, int rid, string rname)
		{
			PrincipalID = pid;
			RoleID = rid;
			RoleName = rname;
			PrincipalName = pname;
		}

        /// <summary>
        /// Two entries are equal when they grant the same role to the same principal, whatever
        /// the names.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PermissionSet ps && ps.PrincipalID == PrincipalID && ps.RoleID == RoleID;
        }

        public override int GetHashCode()
        {
            return PrincipalID * 31 + RoleID;
        }
    }
}
