/*
 * Opens an authenticated SharePoint ClientContext for a path, in three variants: SharePoint Online
 * credentials, forms sign-in, and Windows network credentials. Each public login method reads a
 * saved credential keyed by scheme, host and port, or shows a CredentialDialog when none is saved
 * or on a retry. It then builds the context from a site URL cached under the path. Without a
 * cached URL, it tries path prefixes from longest to shortest until one answers, and caches that
 * URL. Any exception clears the cache entry and calls the same method again with isretry set, so
 * prompting repeats until a login succeeds or the user cancels, which returns false.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using LanmeRix.Common.SharePoint.Client.Forms;
using Microsoft.SharePoint.Client;

namespace LanmeRix.Common.SharePoint.Client
{
    public static class ClientContextUtilsTest
    {
        // Additional method to probe for site root urls
        private static ClientContext GetClientContextFromUrlOptimized(string inurlstr, ICredentials credentials = null)
        {
            Uri inurl = new Uri(inurlstr);

            ClientContext ctx = null;
            string tmpRootUrl = inurl.GetLeftPart(UriPartial.Authority);

            for (int i=inurl.Segments.Length; i>=0;i--)
            {

                string pathPrefix = string.Join(string.Empty, inurl.Segments.Take(i));
                string url = tmpRootUrl + pathPrefix;
                try
                {
                    // A fresh context per attempt keeps a failed attempt's queued loads and
                    // settings out of the next one.
                    ctx = new ClientContext(url);
                    // Loading Site and Web gives ExecuteQuery something to fetch, so the round
                    // trip really reaches the server for this URL.
                    ctx.Load(ctx.Site);
                    ctx.Load(ctx.Web);

                    // Credentials must be set before ExecuteQuery, because that call sends the
                    // request.
                    if (credentials!=null)  ctx.Credentials = credentials;

                    ctx.ExecuteQuery();
                    // This line is reached only when ExecuteQuery did not throw, so the loop stops
                    // at the longest prefix that answered; failures fall into the empty catch, and
                    // the next, shorter prefix is tried.
                    if (ctx!=null) break;
                }
                catch 
                {
                }

            }

            // ctx is never null here because the loop runs at least once; if every prefix threw,
            // it is the context built for the bare host URL.
            return ctx;
        }

        /// <summary>
        /// Builds a context for an already known site URL without probing; an exception from
        /// ExecuteQuery goes straight to the caller.
        /// </summary>
        private static ClientContext GetClientContextFromUrlAbsolute(string ClientContentAbsoluteUrl, ICredentials credentials = null)
        {
            ClientContext ctx = new ClientContext(ClientContentAbsoluteUrl);
            ctx.Load(ctx.Site);
            ctx.Load(ctx.Web);
            if (credentials != null) ctx.Credentials = credentials;

            ctx.ExecuteQuery();
            return ctx;
        }

        /// <summary>
        /// SharePoint Online variant. It returns true with out_ctx set once a query succeeds, and
        /// false with out_ctx null only when the user cancels the dialog. Heading and Message are
        /// shown in the dialog; a retry replaces Message with the text of the exception that
        /// failed.
        /// </summary>
        public static bool LoginPromptUntillSuccess(string Heading, string Message, string httppath, out ClientContext out_ctx, bool isretry = false)
        {
            // out_ctx must be assigned before any return, including the early return when the
            // dialog is cancelled.
            bool loginok = false; out_ctx = null;

            //try and load from cache first before asking for full url (reduce time involved)
            string CachedClientContextAbsoluteUrl = CacheLayer.Get<string>(httppath);


            // new Uri throws for a relative or malformed path before any dialog appears, and
            // because this is outside the try, that exception is not retried.
            Uri uri = new Uri(httppath);
            string hostkey = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}:{uri.Port}";
            UserPass creds = CredentialUtil.GetCredential(hostkey);
            SecureString password;
            string username, rawpassword;

            // On a retry a stored credential is ignored, so the user can correct it in the dialog,
            // which shows the previous error.
            if (creds == null || isretry)
            {
                //secret credentials cannot be found so lets ask the user for them
                using (CredentialDialog cd = new CredentialDialog())
                {
                    var dlg = cd.ShowDialog(Heading, Message);
                    // Any dialog result other than OK abandons the login and returns false.
                    if (dlg == DialogResult.OK)
                    {
                        username = cd.Credentials.Username;
                        rawpassword = cd.Credentials.Password;
                        password = cd.Credentials.SecurePassword;
                    }
                    else return false;
                }

            } else
            {
                username = creds.Username;
                password = creds.SecurePassword;
                rawpassword = creds.Password;

            }

            try
            {
                // This credential takes the SecureString password; the plain-text copy is kept
                // only for saving it below.
                ICredentials spcred = new SharePointOnlineCredentials(username, password);

                // A null entry means this path has not yet been resolved to a site URL.
                if (CachedClientContextAbsoluteUrl == null)
                {
                    //no caching so perform the costly probing for url and save to cache if successful
                    var watchz = new System.Diagnostics.Stopwatch();
                    watchz.Start();
                    // Probing can cost one failed round trip per path segment before a site
                    // answers.
                    out_ctx = GetClientContextFromUrlOptimized(httppath, spcred);
                    // Runs another round trip on the returned context; an exception from it lands
                    // in the retry path like any other.
                    out_ctx.ExecuteQuery();
                
                    // Stores the resolved site URL under the original path, the same key that Get
                    // and Remove use here, so later calls for this path skip probing.
                    CacheLayer.Add<string>(out_ctx.Url, httppath);
                
                    watchz.Stop();

                    CustomLogger.Write("Looking up: " + out_ctx.Url);
                    CustomLogger.Write(string.Format("Lookup Non-Cache ClientContext URL: {0}ms", watchz.ElapsedMilliseconds));
                } else
                {
                    //use the cached url for a speedy clientcontext creation
                    System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                    watch.Start();
                    out_ctx = GetClientContextFromUrlAbsolute(CachedClientContextAbsoluteUrl, spcred);
                    out_ctx.ExecuteQuery();
                    watch.Stop();
                    CustomLogger.Write("Looking up: " + CachedClientContextAbsoluteUrl);
                    CustomLogger.Write(string.Format("Lookup Cached ClientContext URL: {0}ms", watch.ElapsedMilliseconds));
                }

                //save passwordstore if the creds were new and the execute query didnt error
                if (creds == null || isretry)
                    CredentialUtil.SetCredentials(hostkey, username, rawpassword);

                // Set only after both the query and the credential save succeeded; an exception
                // from either goes to the catch.
                loginok = true;
            }
            catch (Exception ex)
            {
                // The server's error text becomes the dialog message, so the user sees why the
                // last attempt failed. The cached site URL is dropped, so the retry probes again.
                CacheLayer.Remove(httppath);
                // Each failure adds one nested call, so the stack depth grows with the number of
                // failed attempts; the result and out_ctx both come from the nested call.
                loginok = LoginPromptUntillSuccess(Heading, ex.Message, httppath, out out_ctx, true);
               
            }

            return loginok;
        }

        /// <summary>
        /// Forms-authentication variant of the same flow. It builds a forms login from the user
        /// name and plain password, and on a retry it shows the exception text.
        /// </summary>
        public static bool FBA_LoginPromptUntillSuccess(string Heading, string Message, string httppath, out ClientContext out_ctx, bool isretry = false)
        {
            bool loginok = false; out_ctx = null; 



            //try and load from cache first before asking for full url (reduce time involved)
            string CachedClientContextAbsoluteUrl = CacheLayer.Get<string>(httppath);

            Uri uri = new Uri(httppath);
            string hostkey = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}:{uri.Port}";
            UserPass creds = CredentialUtil.GetCredential(hostkey);

            string username, rawpassword;
            SecureString password;
            if (creds == null || isretry)
            {
                //secret credentials could not be found so lets ask the user for them
                using (CredentialDialog cd = new CredentialDialog())
                {
                    var dlg = cd.ShowDialog(Heading, Message);
                    if (dlg == DialogResult.OK)
                    {
                        username = cd.Credentials.Username;
                        rawpassword = cd.Credentials.Password;
                        password = cd.Credentials.SecurePassword; //this contains the password in SecureString 
                    }
                    else return false;
                }

            } else
            {
                username = creds.Username;
                password = creds.SecurePassword;
                rawpassword = creds.Password;
            }

            try
            {
                // Forms login takes the plain-text password, not the SecureString.
                FormsAuthenticationLoginInfo formsauthcredentials = new FormsAuthenticationLoginInfo(username, rawpassword);

                if (CachedClientContextAbsoluteUrl == null)
                {
                    var watchz = new System.Diagnostics.Stopwatch();
                    watchz.Start();
                    out_ctx = FBA_GetClientContextFromUrlOptimized(httppath, formsauthcredentials);
                    out_ctx.ExecuteQuery();

                    //cache the looked up clientcontextabsoluteurl so we can keep it for the session
                    CacheLayer.Add<string>(out_ctx.Url,httppath);

                    watchz.Stop();
                    CustomLogger.Write("Looking up: " + out_ctx.Url);
                    CustomLogger.Write($"Lookup Non-Cache ClientContext URL: {watchz.ElapsedMilliseconds}ms");

                } else
                {
                    var watchz = new System.Diagnostics.Stopwatch();
                    watchz.Start();

                    //use the cached url for a speedy clientcontext creation
                    out_ctx = FBA_GetClientContextFromUrlAbsolute(CachedClientContextAbsoluteUrl, formsauthcredentials);
                    
                    out_ctx.ExecuteQuery();

                    watchz.Stop();
                    CustomLogger.Write("Looking up: " + CachedClientContextAbsoluteUrl);
                    CustomLogger.Write($"Lookup Cached ClientContext URL: {watchz.ElapsedMilliseconds}ms");

                }


                //save passwordstore if the creds were new and the execute query didnt error
                if (creds == null || isretry)
                    CredentialUtil.SetCredentials(hostkey, username, rawpassword);

                loginok = true;
            }
            catch (Exception ex)
            {
                CacheLayer.Remove(httppath);
                // Calling again with isretry true forces the dialog, which shows this failure's
                // message.
                loginok = FBA_LoginPromptUntillSuccess(Heading, ex.Message, httppath, out out_ctx, true);
            }

            return loginok;
        }


        /// <summary>
        /// Same as the absolute variant above, but when login info is given it switches the context
        /// to forms authentication; without it the context keeps its default mode.
        /// </summary>
        private static ClientContext FBA_GetClientContextFromUrlAbsolute(string ClientContentAbsoluteUrl, FormsAuthenticationLoginInfo credentials = null)
        {
            ClientContext ctx = new ClientContext(ClientContentAbsoluteUrl);

            ctx.Load(ctx.Site);
            ctx.Load(ctx.Web);

            if (credentials != null)
            {
                ctx.FormsAuthenticationLoginInfo = credentials;
                // Assigning FormsAuthenticationLoginInfo alone is not enough; AuthenticationMode
                // selects which credential the context actually sends.
                ctx.AuthenticationMode = ClientAuthenticationMode.FormsAuthentication;
            }

            ctx.ExecuteQuery();

            return ctx;
        }

        // Additional method to probe for site root urls
        private static ClientContext FBA_GetClientContextFromUrlOptimized(string inurlstr, FormsAuthenticationLoginInfo credentials = null)
        {
            // Same prefix walk as GetClientContextFromUrlOptimized, with the forms login applied
            // to every attempt.
            Uri inurl = new Uri(inurlstr);

            ClientContext ctx = null;
            string tmpRootUrl = inurl.GetLeftPart(UriPartial.Authority);

            for (int i = inurl.Segments.Length; i >= 0; i--)
            {

                string pathPrefix = string.Join(string.Empty, inurl.Segments.Take(i));
                string url = tmpRootUrl + pathPrefix;
                try
                {
                    ctx = new ClientContext(url);
                    ctx.Load(ctx.Site);
                    ctx.Load(ctx.Web);

                    if (credentials != null)
                    {
                        ctx.FormsAuthenticationLoginInfo = credentials;
                        ctx.AuthenticationMode = ClientAuthenticationMode.FormsAuthentication;
                    }

                    ctx.ExecuteQuery();

                    if (ctx != null) break;
                }
                catch
                {
                }

            }

            return ctx;

        }

        /// <summary>
        /// Windows-credential variant. It builds a NetworkCredential from user name, plain password
        /// and domain. A successful new login is saved under FullUsername, while later runs read
        /// Username and Domain back from the stored credential.
        /// </summary>
        public static bool NTLM_LoginPromptUntillSuccess(string Heading, string Message, string httppath, out ClientContext out_ctx, bool isretry = false)
        {
            bool loginok = false;out_ctx = null; 


            //try and load from cache first before asking for full url (reduce time involved)
            string CachedClientContextAbsoluteUrl = CacheLayer.Get<string>(httppath);

            Uri uri = new Uri(httppath);
            string hostkey = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}:{uri.Port}";
            UserPass creds = CredentialUtil.GetCredential(hostkey);

            string username, rawpassword, domain, fulluser;
            SecureString password;
            if (creds == null || isretry)
            {
                //secret credentials could not be found so lets ask the user for them
                using (CredentialDialog cd = new CredentialDialog())
                {
                    var dlg = cd.ShowDialog(Heading, Message);
                    if (dlg == DialogResult.OK)
                    {
                        fulluser = cd.Credentials.FullUsername;
                        username = cd.Credentials.Username;
                        rawpassword = cd.Credentials.Password;
                        password = cd.Credentials.SecurePassword; //this contains the password in SecureString 
                        domain = cd.Credentials.Domain;
                    }
                    else return false;
                }

            } else
            {
                fulluser = creds.FullUsername;
                username = creds.Username;
                password = creds.SecurePassword;
                rawpassword = creds.Password;
                domain = creds.Domain;
            }

            try
            {
                // Built from the plain-text password; the SecureString read above plays no part
                // here.
                ICredentials ntlmcredential = new NetworkCredential(username, rawpassword, domain);

                if (CachedClientContextAbsoluteUrl == null)
                {
                    var watchz = new System.Diagnostics.Stopwatch();
                    watchz.Start();
                    out_ctx = NTLM_GetClientContextFromUrlOptimized(httppath, ntlmcredential);
                    out_ctx.ExecuteQuery();

                    //cache the looked up clientcontextabsoluteurl so we can keep it for the session
                    CacheLayer.Add<string>(out_ctx.Url,httppath);

                    watchz.Stop();
                    CustomLogger.Write("Looking up: " + out_ctx.Url);
                    CustomLogger.Write($"Lookup Non-Cache ClientContext URL: {watchz.ElapsedMilliseconds}ms");

                } else
                {
                    var watchz = new System.Diagnostics.Stopwatch();
                    watchz.Start();

                    //use the cached url for a speedy clientcontext creation
                    out_ctx = NTLM_GetClientContextFromUrlAbsolute(CachedClientContextAbsoluteUrl, ntlmcredential);
                    
                    out_ctx.ExecuteQuery();

                    watchz.Stop();
                    CustomLogger.Write("Looking up: " + CachedClientContextAbsoluteUrl);
                    CustomLogger.Write($"Lookup Cached ClientContext URL: {watchz.ElapsedMilliseconds}ms");

                }

                //save passwordstore if the creds were new and the execute query didnt error
                if (creds == null || isretry)
                    CredentialUtil.SetCredentials(hostkey, fulluser, rawpassword);

                loginok = true;

            }
            catch
            {
                // Unlike the other two variants, a retry here shows this fixed text instead of the
                // exception message.
                string errmsg = "The user's login name or password is not valid.";
                CacheLayer.Remove(httppath);
                loginok = NTLM_LoginPromptUntillSuccess(Heading, errmsg, httppath, out out_ctx, true);
            }

            return loginok;

        }



        /// <summary>
        /// Attaches the request header handler before the query, so the first request already
        /// carries the header.
        /// </summary>
        private static ClientContext NTLM_GetClientContextFromUrlAbsolute(string ClientContentAbsoluteUrl, ICredentials credentials = null)
        {
            ClientContext ctx = new ClientContext(ClientContentAbsoluteUrl);
            ctx.ExecutingWebRequest += Context_ExecutingWebRequest;
            ctx.Load(ctx.Site);
            ctx.Load(ctx.Web);

            if (credentials != null)
            {
                ctx.Credentials = credentials;
            }

            ctx.ExecuteQuery();

            return ctx;
        }

        // Additional method to probe for site root urls
        private static ClientContext NTLM_GetClientContextFromUrlOptimized(string inurlstr, ICredentials credentials = null)
        {
            Uri inurl = new Uri(inurlstr);

            ClientContext ctx = null;
            string tmpRootUrl = inurl.GetLeftPart(UriPartial.Authority);

            for (int i = inurl.Segments.Length; i >= 0; i--)
            {

                string pathPrefix = string.Join(string.Empty, inurl.Segments.Take(i));
                string url = tmpRootUrl + pathPrefix;
                try
                {
                    ctx = new ClientContext(url);
                    ctx.Load(ctx.Site);
                    ctx.Load(ctx.Web);
                    // Attached after Load but still before ExecuteQuery, which is when requests
                    // are sent.
                    ctx.ExecutingWebRequest += Context_ExecutingWebRequest;

                    if (credentials != null)
                    {
                        ctx.Credentials = credentials;
                        // Default mode sends the Credentials property, which here is the
                        // NetworkCredential.
                        ctx.AuthenticationMode = ClientAuthenticationMode.Default;
                    }

                    ctx.ExecuteQuery();
                    

                    if (ctx != null) break;
                }
                catch
                {
                }

            }

            return ctx;

        }

        /// <summary>
        /// Runs before each request from the two Windows-credential contexts. The header tells
        /// SharePoint that the client does not accept forms sign-in, so a zone offering both
        /// answers with Windows authentication.
        /// </summary>
        private static void Context_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            e.WebRequestExecutor.RequestHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
        }

    }
}
