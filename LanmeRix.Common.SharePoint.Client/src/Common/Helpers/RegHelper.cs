using Microsoft.Win32;

namespace LanmeRix.Common.Helpers
{
    /// <summary>
    /// Reads and writes single values under a subkey of the current user's or the local machine's
    /// hive.
    /// </summary>
    public static class RegHelper
    {
        /// <summary>
        /// The value as text; a missing key or value reads as string.Empty, never null.
        /// </summary>
        public static string ReadRegistry_CurrentUser(string key, string name)
        {
            return ReadRegistry(Registry.CurrentUser, key, name);
        }

        /// <summary>
        /// The value as text; a missing key or value reads as string.Empty, never null.
        /// </summary>
        public static string ReadRegistry_LocalMachine(string key, string name)
        {
            return ReadRegistry(Registry.LocalMachine, key, name);
        }

        /// <summary>
        /// Creates the key when it is missing. A value written as a String is stored as its
        /// ToString() text, so a Guid can be passed as it is.
        /// </summary>
        public static void WriteRegistry_CurrentUser(string key, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(name, kind == RegistryValueKind.String ? value.ToString() : value, kind);
            }
        }

        private static string ReadRegistry(RegistryKey hive, string key, string name)
        {
            using (RegistryKey rk = hive.OpenSubKey(key))
            {
                return rk?.GetValue(name)?.ToString() ?? string.Empty;
            }
        }
    }
}
