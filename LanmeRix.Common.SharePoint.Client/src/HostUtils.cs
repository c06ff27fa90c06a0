/*
 * Converts WebDAV UNC paths into http or https URLs by rewriting the UNC text step by step,
 * formats scheme-host-port strings, and trims a backslash path to its folder.
 */
using System;
using System.Text.RegularExpressions;

namespace LanmeRix.Common.SharePoint.Client
{
    public static class HostUtils
    {
        public static string GetSPHost(Uri u)
        {
            if (u == null)
            {
                throw new ArgumentNullException("u");
            }
            return string.Format("{0}://{1}:{2}", u.Scheme, u.Host, u.Port);
        }

        public static bool TryConvertWebDavPathToUrl(string webdavpath, out string url)
        {
            bool sts = false; url = string.Empty;

            if (!string.IsNullOrEmpty(webdavpath) && !string.IsNullOrWhiteSpace(webdavpath))
            {
                string tmppath = webdavpath;

                if (PathUtils.IsDriveLetter(webdavpath))
                {
                    tmppath = PathUtils.GetUNCPath(webdavpath);
                }

                if (tmppath.ToLower().Contains("davwwwroot"))
                {
                    if (tmppath.ToLower().Contains("@ssl"))
                    {
                        tmppath = tmppath.Replace(@"\\", @"https://");
                        tmppath = Regex.Replace(tmppath, "@SSL", string.Empty, RegexOptions.IgnoreCase);
                    } else
                    {
                        tmppath = tmppath.Replace(@"\\", @"http://");
                    }

                    if (tmppath.ToLower().Contains("@"))
                    {
                        tmppath = tmppath.Replace(@"@", @":");
                    }

                    string slash = @"/"; string backslash = @"\";
                    tmppath = Regex.Replace(tmppath, @"DavWWWRoot\\", string.Empty, RegexOptions.IgnoreCase);
                    tmppath = tmppath.Replace(backslash, slash);
                    url = tmppath;
                    sts = true;

                }
            }

            return sts;
        }

        public static bool TryConvertWebDavPathToUrl(string webdavpath, out Uri url)
        {
            bool sts = TryConvertWebDavPathToUrl(webdavpath, out string strurl);
            url = sts ? new Uri(strurl) : null;
            return sts;
        }

        /// <summary>
        /// Returns path up to and including its last backslash, so \\host\DavWWWRoot\Docs\f.docx
        /// gives \\host\DavWWWRoot\Docs\. Blank input, or a path already ending in a backslash, is
        /// returned unchanged; a path with no backslash gives an empty string.
        /// </summary>
        public static string GetItemFolderFromWebDavPath(string path)
        {
            return (string.IsNullOrEmpty(path) ||
                    string.IsNullOrWhiteSpace(path) ||
                    path.EndsWith(@"\"))
                    ? path
                    : path.Substring(0, path.LastIndexOf(@"\", StringComparison.Ordinal) + 1);

        }
    }
}
