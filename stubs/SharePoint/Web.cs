// Stand-in for the CSOM site and web objects, regional settings and the date formatting utility, read from
// the site store (one store site is a site collection with its root web).
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// CSOM's TimeZone exposes Id, Description and Information, but this stub's TimeZone has no
    /// members, so code here can read nothing from it.
    /// </summary>
    public class Site : ClientObject
    {
        public string Url => Get<string>("url");
        public Web RootWeb => ((ClientContext)Context).Web;
    }

    public class Web : SecurableObject
    {
        public string Url => Get<string>("url");

        public ListCollection Lists => Coll<ListCollection>("Lists", s => Srv.Arr(Resolve(s), "lists"));
        public UserCollection SiteUsers => Coll<UserCollection>("SiteUsers", s => { Resolve(s); return s.SiteUsers; });
        public GroupCollection SiteGroups => Coll<GroupCollection>("SiteGroups", s => Srv.Arr(Resolve(s), "groups"));
        public RoleDefinitionCollection RoleDefinitions => Coll<RoleDefinitionCollection>("RoleDefinitions", s => Srv.Arr(Resolve(s), "roleDefinitions"));
        public User CurrentUser => Child<User>("CurrentUser", s => s.User);
        public RegionalSettings RegionalSettings => Child<RegionalSettings>("RegionalSettings", s => Resolve(s)["regionalSettings"]);

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return Make<File>(Context, s =>
            {
                var item = s.ItemByUrl(serverRelativeUrl);
                Srv.FileOf(item);
                return item;
            });
        }

        public ClientResult<bool> DoesUserHavePermissions(BasePermissions permissionMask)
        {
            var result = new ClientResult<bool>();
            Queue(s => result.Value = permissionMask.Kinds.All(s.Permissions(Resolve(s)).Has));
            return result;
        }
    }

    public class RegionalSettings : ClientObject
    {
        public uint LocaleId => Get<uint>("localeId", 1033);
        public TimeZone TimeZone => Child<TimeZone>("TimeZone", s => Resolve(s)["timeZone"]);
    }

    public class TimeZone : ClientObject
    {
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum DateTimeFormat
    {
        DateTime,
        DateOnly,
        TimeOnly,
        ISO8601,
        MonthDayOnly,
        MonthYearOnly,
        LongDate,
        UnknownFormat
    }

    [Flags]
    public enum PrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15
    }

    public static class Utility
    {
        /// <summary>Formats a UTC time in the web's time zone, with the web's locale.</summary>
        public static ClientResult<string> FormatDateTime(ClientRuntimeContext context, Web web, DateTime datetime, DateTimeFormat format)
        {
            var result = new ClientResult<string>();
            context.Queue(s =>
            {
                var rs = web.Resolve(s)["regionalSettings"];
                var utc = datetime.Kind == DateTimeKind.Local ? datetime.ToUniversalTime() : datetime;
                // The store gives one fixed offset in minutes, so no daylight-saving shift ever
                // applies here, while CSOM formats with the web's full time zone rules.
                var local = utc.AddMinutes((int?)rs?["timeZone"]?["utcOffsetMinutes"] ?? 0);
                var pattern = new[] { "g", "d", "t", "s", "M", "Y", "D", "G" }[(int)format];
                result.Value = local.ToString(pattern, new CultureInfo((int?)rs?["localeId"] ?? 1033));
            });
            return result;
        }
    }
}
