using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace LanmeRix.Common.SharePoint.Client.Extentions
{
    /// <summary>
    /// Check-out state of a file, fetched from the server at each call.
    /// </summary>
    public static class FileExtensions
    {
        public static bool IsCheckedOut(this File file)
        {
            file.Context.Load(file, f => f.CheckOutType);
            file.Context.ExecuteQuery();
            return file.CheckOutType != CheckOutType.None;
        }

        public static bool IsCheckedIn(this File file)
        {
            return !file.IsCheckedOut();
        }

        public static bool IsCheckedOutbyMe(this File file)
        {
            return file.IsCheckedOut() && CheckedOutByCurrentUser(file);
        }

        public static bool IsCheckedOutButNotByMe(this File file)
        {
            return file.IsCheckedOut() && !CheckedOutByCurrentUser(file);
        }

        /// <summary>
        /// Compares the user holding the check-out with the signed-in user; both are loaded, so their
        /// properties (such as the holder's Title) can be read afterwards.
        /// </summary>
        private static bool CheckedOutByCurrentUser(File file)
        {
            User me = ((ClientContext)file.Context).Web.CurrentUser;
            file.Context.Load(file.CheckedOutByUser);
            file.Context.Load(me);
            file.Context.ExecuteQuery();
            return file.CheckedOutByUser.Id == me.Id;
        }
    }
}
