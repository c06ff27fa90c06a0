using System;
using System.Linq;

namespace LanmeRix.Common.Helpers
{
    public static class UrlHelper
    {
        /// <summary>
        /// The schemes a SharePoint hyperlink field takes.
        /// </summary>
        private static readonly string[] ValidSchemes = { Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeFtp, Uri.UriSchemeFile, Uri.UriSchemeMailto, Uri.UriSchemeNews };

        /// <summary>
        /// True for an absolute address with one of those schemes, e.g. "https://contoso.com/a"; false
        /// for "contoso.com" or "javascript:x".
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && ValidSchemes.Contains(uri.Scheme);
        }
    }
}
