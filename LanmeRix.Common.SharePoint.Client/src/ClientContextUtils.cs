using System;
using System.Globalization;
using System.Net;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using File = Microsoft.SharePoint.Client.File;
using TimeZone = Microsoft.SharePoint.Client.TimeZone;
using Utility = Microsoft.SharePoint.Client.Utilities.Utility;

namespace LanmeRix.Common.SharePoint.Client
{
    /// <summary>
    /// Utility Class for creating or providing Automatic Contexts
    /// </summary>
    public static partial class ClientContextUtils
    {
        /// <summary>
        /// Tries to Get the Client context from the Full Http Path
        /// dependant on application credentials
        /// </summary>
        /// <param name="httppath"></param>
        /// <returns></returns>
        [System.Obsolete("In Progress - Development / Testing")]
        public static ClientContext GetClientContextFromUrl(Uri httppath)
        {
            return GetClientContextFromUrl(httppath.AbsoluteUri);
        }

        /// <summary>
        /// Gets the Client context from Url.
        /// </summary>
        /// <param name="creds">The creds.</param>
        /// <param name="httppath">The httppath.</param>
        /// <returns></returns>
        [System.Obsolete("In Progress - Development / Testing")]
        public static ClientContext GetClientContextFromUrl(ICredentials creds, string httppath)
        {
            ClientContext cx = null;
            if (!string.IsNullOrEmpty(httppath))
            {
                var split = httppath.Split('/');
                var url = httppath;
                if (url.Length > 1)
                {
                    // The whole address is tried first, then the path segments are walked from the
                    // last one back, trimming one segment per pass so each attempt targets a
                    // shorter address, ending at the bare host; trimming that reaches the bare
                    // scheme ends the search.
                    for (int i = split.Length; i != -1; i--)
                    {
                        if (i < split.Length)
                            url = url.Remove(url.LastIndexOf(split[i], StringComparison.Ordinal), split[i].Length);
                        if (url.ToLower().Equals("http://") || url.ToLower().Equals("https://"))
                        {
                            break;
                        }
                        if (url.EndsWith("/"))
                        {
                            url = url.Substring(0, url.Length - 1);

                        }
                        try
                        {
                            cx = new ClientContext(url)
                            {
                                Credentials = creds
                            };
                            // An empty query is used as a probe: it throws when the address is not
                            // a site, and the catch moves on to the next shorter address.
                            cx.ExecuteQuery();
                        }
                        catch
                        {
                            // Every exception is swallowed here, so bad credentials look the same
                            // as a wrong address and the loop keeps trimming. The failed context is
                            // disposed and not kept.
                            cx?.Dispose();
                            cx = null;
                            continue;
                        }
                        if (cx != null)
                        {
                            // Site and Web are loaded before returning, so callers can read their
                            // properties without another round trip.
                            cx.Load(cx.Site);
                            cx.Load(cx.Web);
                            cx.ExecuteQuery();
                            break;
                        }
                    }
                }

            }
            // Null when the path is empty or no candidate address answered a query.
            return cx;
        }

        /// <summary>
        /// Gets the Client Context from Url.
        /// </summary>
        /// <param name="fbacreds">The FBA credentials.</param>
        /// <param name="httppath">The HTTP Path.</param>
        /// <returns></returns>
        public static ClientContext GetClientContextFromUrl(FormsAuthenticationLoginInfo fbacreds, string httppath)
        {
            ClientContext cx = null;
            if (!string.IsNullOrEmpty(httppath))
            {
                var split = httppath.Split('/');
                var url = httppath;
                if (url.Length > 1)
                {
                    // Same shortening search as the credential overload, but every attempt signs
                    // in with forms authentication.
                    for (int i = split.Length; i != -1; i--)
                    {
                        if (i < split.Length)
                            url = url.Remove(url.LastIndexOf(split[i], StringComparison.Ordinal), split[i].Length);
                        if (url.ToLower().Equals("http://") || url.ToLower().Equals("https://"))
                        {
                            break;
                        }
                        if (url.EndsWith("/"))
                        {
                            url = url.Substring(0, url.Length - 1);

                        }
                        try
                        {
                            cx = new ClientContext(url)
                            {
                                FormsAuthenticationLoginInfo = fbacreds,
                                AuthenticationMode = ClientAuthenticationMode.FormsAuthentication
                            };
                            cx.ExecuteQuery();
                        }
                        catch
                        {
                            cx?.Dispose();
                            cx = null;
                            continue;
                        }
                        if (cx != null)
                        {
                            cx.Load(cx.Site);
                            cx.Load(cx.Web);
                            cx.ExecuteQuery();
                            break;
                        }
                    }
                }

            }
            return cx;
        }


        /// <summary>
        /// Gets the Client Context from the Http Path
        /// </summary>
        /// <param name="httppath">The httppath.</param>
        /// <returns></returns>
        public static ClientContext GetClientContextFromUrl(string httppath)
        {
            ClientContext cx = null;
            if (!string.IsNullOrEmpty(httppath))
            {
                var split = httppath.Split('/');
                var url = httppath;
                if (url.Length > 1)
                {
                    // Same shortening search, using the context's default credentials.
                    for (int i = split.Length; i != -1; i--)
                    {
                        if (i < split.Length)
                            url = url.Remove(url.LastIndexOf(split[i], StringComparison.Ordinal), split[i].Length);
                        if (url.ToLower().Equals("http://") || url.ToLower().Equals("https://"))
                        {
                            break;
                        }
                        if (url.EndsWith("/"))
                        {
                            url = url.Substring(0, url.Length - 1);

                        }
                        try
                        {
                            // No credentials are set, so the context uses its own default.
                            cx = new ClientContext(url);
                            cx.ExecuteQuery();

                        }
                        catch
                        {
                            cx?.Dispose();
                            cx = null;
                            continue;
                        }
                        if (cx != null)
                        {
                            cx.Load(cx.Site);
                            cx.Load(cx.Web);
                            cx.ExecuteQuery();
                            //we found it so we're done
                            break;
                        }
                    }
                }

            }

            return cx;
        }

        /// <summary>
        /// Applies the regional settings.
        /// </summary>
        /// <param name="cc">The context.</param>
        /// <param name="orginaldatetime">The orginaldatetime.</param>
        /// <returns></returns>
        public static DateTime ApplyRegionalSettings(this ClientContext cc, DateTime orginaldatetime)
        {
            DateTime rsdt = orginaldatetime;
            if (cc != null)
            {
                var w = cc.Web;
                // Web, RegionalSettings and TimeZone are queued together so one ExecuteQuery
                // fetches them, and the locale is available below.
                cc.Load(w);
                var rs = w.RegionalSettings;
                cc.Load(rs);
                if(rs != null)
                {
                    var rsd = rs.TimeZone;
                    cc.Load(rsd);
                }
                cc.ExecuteQuery();
                // FormatDateTime only queues the request. The result Value is empty until the
                // second ExecuteQuery runs.
                var result = Utility.FormatDateTime(cc, cc.Web, rsdt, DateTimeFormat.DateTime);
                if (result != null)
                {
                    cc.ExecuteQuery();
                    // The text is parsed with the web's locale, so a date formatted for the site's
                    // region is read back correctly rather than with the local machine's culture.
                    rsdt = Convert.ToDateTime(result.Value, new CultureInfo(Convert.ToInt32(cc.Web.RegionalSettings.LocaleId)));
                }
            }
            return rsdt;
        }


        /// <summary>
        /// Gets the List  Full Http Path
        /// uses the current Application's context
        /// </summary>
        /// <param name="httppath">The httppath.</param>
        /// <returns></returns>
        public static List GetListFromUrl(string httppath)
        {
            return GetListFromUrl(GetClientContextFromUrl(httppath), httppath);
        }

        /// <summary>
        /// Gets the List from the specified Client Context and Full Http Path
        /// </summary>
        /// <param name="cx">The Client Context - Generate using the GetClientContextFromUrl</param>
        /// <param name="httppath">The Full Http Path</param>
        /// <returns></returns>
        public static List GetListFromUrl(ClientContext cx, string httppath)
        {
            List l = null;
            if (cx != null && !string.IsNullOrEmpty(httppath))
            {
                // Url is fetched only when missing, so a context from GetClientContextFromUrl
                // needs no extra round trip.
                if (!cx.Web.IsPropertyAvailable("Url"))
                {
                    cx.Load(cx.Web, x => x.Url);
                    cx.ExecuteQuery();
                }

                var split = httppath.Replace(cx.Web.Url, "").Split('/');
                if (split.Length > 1)
                {
                    if (!cx.Web.IsPropertyAvailable("Lists"))
                    {
                        cx.Load(cx.Web.Lists);
                        cx.ExecuteQuery();
                    }

                    bool found = false;
                    // Searches from the deepest segment back. It stops before index 0, which is
                    // the empty text in front of the leading slash.
                    for (int i = split.Length - 1; i != 0; i--)
                    {

                        // Only encoded spaces are decoded, so titles with other escaped characters
                        // will not match.
                        var s = split[i].Replace("%20", " ");

                        foreach (List t in cx.Web.Lists)
                        {
                            if (t.Title == s)
                            {
                                l = t;
                                found = true;
                                break;
                            }
                            else if (t.EntityTypeName == s.Replace(" ", "_x0020_") || t.EntityTypeName == s)
                            {
                                found = true;
                                l = t;
                                break;
                            }
                        } if (found)
                        {
                            //we found it so we're done
                            break;
                        }
                    }
                }

            }
            return l;
        }

        /// <summary>
        /// Gets the List Item from a full http path
        /// uses the current application's generated context
        /// </summary>
        /// <param name="httppath">The full http path.</param>
        /// <returns></returns>
        public static ListItem GetListItemFromUrl(string httppath)
        {
            return GetListItemFromUrl(GetClientContextFromUrl(httppath), httppath);
        }

        /// <summary>
        /// Gets the ListItem from URL.
        /// </summary>
        /// <param name="httppath">The httppath.</param>
        /// <returns></returns>
        public static ListItem GetListItemFromUrl_old(string httppath)
        {

            return GetListItemFromUrl_old(GetClientContextFromUrl(httppath), httppath);

        }

        /// <summary>
        /// Gets the List Item from the specified client context and the full URL
        /// </summary>
        /// <param name="cx">The Client context.</param>
        /// <param name="httppath">The full url path.</param>
        /// <returns></returns>
        public static ListItem GetListItemFromUrl(this ClientContext cx, string httppath)
        {
            ListItem li = null;
            if (cx != null && !string.IsNullOrEmpty(httppath))
            {

                // Throws UriFormatException when the path is not an absolute address.
                var httpPathAsUri = new Uri(httppath); 
                // Use relative URL (path) instead of absolute URL
                // Using just the path should improve from matching issues if the source was https. and our client context was http. 
                // and media services states the port number explicitly
                var serverRelativeUrl = httpPathAsUri.LocalPath.Replace("%20", "");  
                
                var remoteFile = cx.Web.GetFileByServerRelativeUrl(serverRelativeUrl);
 
                cx.Load(remoteFile);
                // Throws when no file exists at the path, because ServerException is not caught.
                cx.ExecuteQuery();
                // ListItemAllFields becomes usable only after the file is loaded, which is why the
                // two ExecuteQuery calls are kept apart.
                li = remoteFile.ListItemAllFields;

                cx.Load(li);
                // ParentList and File are loaded with the item, so callers can use them without
                // another query.
                cx.Load(li.ParentList);
                cx.Load(li.File);
                cx.ExecuteQuery();


            }
            return li;
        }
        /// <summary>
        /// Does the user have given permission to do task.
        /// </summary>
        /// <param name="cc">The context.</param>
        /// <param name="permtocheck">The perm to check.</param>
        /// <returns></returns>
        public static bool DoesUserHavePermission(ClientContext cc, PermissionKind permtocheck)
        {
            bool response = false;
            if (cc != null)
            {
                // Only the one requested permission is set, so the check covers that permission
                // alone on the current web.
                var bp = new BasePermissions();

                bp.Set(permtocheck);
                var result = cc.Web.DoesUserHavePermissions(bp);
                cc.ExecuteQuery();
                // Value is readable only after ExecuteQuery. Reading it earlier would give the
                // default false.
                response = result.Value;
            }
            return response;
        }

        /// <summary>
        /// Test if the URL is an Office 365 targetted URL
        /// (i.e. have .sharepoint.com in the url)
        /// </summary>
        /// <param name="Url">The URL.</param>
        /// <returns></returns>
        public static bool IsOffice365(string Url)
        {
            bool r = false;
            // Null or empty input gives false. Any address containing the text matches, wherever
            // it appears and whatever its case.
            if (!string.IsNullOrEmpty(Url))
            {
                r = Url.ToLower().Contains(".sharepoint.com");
            }
            return r;
        }
    }
}
