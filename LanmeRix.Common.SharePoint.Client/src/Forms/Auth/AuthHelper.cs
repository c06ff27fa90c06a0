/*
 * Holds one public static read-only string field, set to "ISFBA".
 */
using System.Collections.Concurrent;
using System.Security;
using LanmeRix.Common.SharePoint.Client.Forms;

namespace LanmeRix.Common.SharePoint.Client.Forms.Auth {
    public static class AuthHelper {
        public static readonly string Reg_IsFBAKeyName = "ISFBA";
    }
}
