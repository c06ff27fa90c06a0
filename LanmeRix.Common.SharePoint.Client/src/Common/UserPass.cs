using System.Net;
using System.Security;

namespace LanmeRix.Common
{
    /// <summary>
    /// A user name with its password. A "DOMAIN\user" name is split into Domain and Username; any other
    /// name (e.g. user@example.com) is the Username with an empty Domain.
    /// </summary>
    public class UserPass
    {
        public UserPass(string fullUsername, SecureString securePassword, string password)
        {
            FullUsername = fullUsername ?? string.Empty;
            int slash = FullUsername.IndexOf('\\');
            Domain = slash < 0 ? string.Empty : FullUsername.Substring(0, slash);
            Username = FullUsername.Substring(slash + 1);
            Password = password ?? (securePassword == null ? string.Empty : new NetworkCredential(string.Empty, securePassword).Password);
            SecurePassword = securePassword ?? new NetworkCredential(string.Empty, Password).SecurePassword;
        }

        public string FullUsername { get; }
        public string Username { get; }
        public string Domain { get; }
        public string Password { get; }
        public SecureString SecurePassword { get; }
    }
}
