using System;
using System.Net.Mail;

namespace LanmeRix.Common
{
    public static class MailUtil
    {
        /// <summary>
        /// True for a plain address such as "jane@example.com". A display name form such as
        /// "Jane &lt;jane@example.com&gt;" is refused. An empty address passes: whether one is needed
        /// is the caller's required check.
        /// </summary>
        public static bool IsValidEmailAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return true;
            }

            try
            {
                return new MailAddress(address).Address == address;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
