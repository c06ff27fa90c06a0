using System;
using System.Security.Cryptography;
using System.Text;
using LanmeRix.Common.Helpers;
using Microsoft.Win32;

namespace LanmeRix.Common
{
    /// <summary>
    /// Keeps one user name and password per target (e.g. "https://host:443") for the current user, in the
    /// registry, with the password encrypted for that user by ProtectedData.
    /// </summary>
    public static class CredentialUtil
    {
        private const string CredentialsKey = @"Software\LanmeRix\Credentials";

        /// <summary>
        /// The stored credential of the target, or null when none is stored.
        /// </summary>
        public static UserPass GetCredential(string target)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(CredentialsKey))
            {
                if (key?.GetValue(target) is string[] entry && entry.Length == 2)
                {
                    byte[] secret = ProtectedData.Unprotect(Convert.FromBase64String(entry[1]), null, DataProtectionScope.CurrentUser);
                    return new UserPass(entry[0], null, Encoding.UTF8.GetString(secret));
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the credential of the target, replacing the one stored before.
        /// </summary>
        public static void SetCredentials(string target, string username, string password)
        {
            byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? string.Empty), null, DataProtectionScope.CurrentUser);
            RegHelper.WriteRegistry_CurrentUser(CredentialsKey, target, new[] { username, Convert.ToBase64String(secret) }, RegistryValueKind.MultiString);
        }
    }
}
