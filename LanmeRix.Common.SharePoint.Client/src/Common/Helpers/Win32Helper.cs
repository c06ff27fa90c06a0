using System;
using System.Runtime.InteropServices;

namespace LanmeRix.Common.Helpers
{
    public static class Win32Helper
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Tells the shell that items changed, so open Explorer windows redraw their files with
        /// fresh icons and overlays (e.g. the check-out arrow). Without a Windows shell (Mono on
        /// Linux) it does nothing.
        /// </summary>
        public static void RefreshExplorerWindow()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
