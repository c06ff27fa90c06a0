/*
 * Write is called with lookup URLs and timings and does nothing with them.
 */
namespace LanmeRix.Common.SharePoint.Client
{
    internal static class CustomLogger
    {
        public static void Write(string line)
        {

        }
    }
}
