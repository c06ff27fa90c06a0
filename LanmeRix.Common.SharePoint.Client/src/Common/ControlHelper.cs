using System.Diagnostics;
using System.Windows.Forms;

namespace LanmeRix.Common.Helpers
{
    public static class ControlHelper
    {
        /// <summary>
        /// Opens the clicked link's LinkData (a URL) in the default browser; a link without one does nothing.
        /// </summary>
        public static void lbDocLib_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Link.LinkData is string url && url.Length > 0)
            {
                e.Link.Visited = true;
                LaunchURLProcess(url);
            }
        }

        public static void LaunchURLProcess(string url)
        {
            Process.Start(url);
        }
    }
}
