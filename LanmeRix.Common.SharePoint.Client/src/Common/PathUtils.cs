using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LanmeRix.Common
{
    public static class PathUtils
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// True when the path starts with a drive letter, as in "X:" or "X:\folder".
        /// </summary>
        public static bool IsDriveLetter(string path)
        {
            return path != null && path.Length >= 2 && char.IsLetter(path[0]) && path[1] == ':';
        }

        /// <summary>
        /// Turns a path on a mapped network drive into its UNC path; any other path comes back unchanged.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            if (IsDriveLetter(path))
            {
                var remote = new StringBuilder(1024);
                int length = remote.Capacity;
                try
                {
                    if (WNetGetConnection(path.Substring(0, 2), remote, ref length) == 0)
                    {
                        return remote.ToString().TrimEnd('\\') + path.Substring(2);
                    }
                }
                catch (DllNotFoundException)
                {
                    // No Windows networking here, so no drive is mapped.
                }
                catch (EntryPointNotFoundException)
                {
                }
            }
            return path;
        }
    }
}
