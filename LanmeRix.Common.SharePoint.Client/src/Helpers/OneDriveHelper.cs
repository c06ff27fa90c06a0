/*
 * Turns a local path into a SharePoint URL string. For OneDrive-synced folders, it scans the
 * current user's sync-engine provider keys in the registry, each of which may hold a MountPoint
 * folder and its UrlNamespace. It matches the path against MountPoint by case-insensitive prefix
 * and replaces that root with the namespace. A path on a drive letter is first turned into UNC
 * form, and a UNC path containing DavWWWRoot is converted by HostUtils. TryGetSharePointURL runs
 * these steps in order; each registry scan reopens the keys and skips any subkey that throws.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Linq;

namespace LanmeRix.Common.SharePoint.Client.Helpers
{
    public static class OnedriveHelper
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; every subkey under it is read as one sync provider.
        /// </summary>
        private const string OneDriveProvidersWithSyncEngine = @"Software\SyncEngines\Providers\OneDrive\";

        /// <summary>
        /// True when path starts with any provider's MountPoint, comparing both in lower case; the
        /// scan stops at the first match.
        /// </summary>
        public static bool IsOneDriveMounted(string path)
        {
            var ret = false;

            using (var key = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine))
            {
                // A missing provider key means nothing is mounted, so the result stays false.
                if (key != null)
                {
                    foreach (var Tenatguid in key.GetSubKeyNames())
                    {
                        // An exception while reading one subkey skips only that subkey.
                        try
                        {
                            using (var key2 = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine + Tenatguid))
                            {

                                // key2 is null if the subkey disappeared between listing and
                                // opening.
                                var oneDrivePersonalPath = key2?.GetValue("MountPoint");
                                if (oneDrivePersonalPath != null)
                                {
                                    if (path.ToLower().StartsWith(oneDrivePersonalPath.ToString().ToLower()))
                                    {
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                        } catch { }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the UrlNamespace of a provider whose MountPoint prefixes path, or an empty
        /// string. The scan does not stop at a match, so when several mount points match, the last
        /// one enumerated that has a namespace wins.
        /// </summary>
        public static string GetSharePointURLFromMountPath(string path)
        {
            string strurl = string.Empty;
            using (var key = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine))
            {
                if (key != null)
                {
                    foreach (var Tenatguid in key.GetSubKeyNames())
                    {
                        try
                        {
                            using (var key2 = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine + Tenatguid))
                            {

                                var oneDrivePersonalPath = key2?.GetValue("MountPoint");
                                if (oneDrivePersonalPath != null)
                                {
                                    if (path.ToLower().StartsWith(oneDrivePersonalPath.ToString().ToLower()))
                                    {
                                        var urlnamespace = key2.GetValue("UrlNamespace");
                                        if (urlnamespace != null)
                                        {
                                            strurl = urlnamespace.ToString();
                                        }

                                    }
                                }
                            }
                        } catch { }
                    }
                }
            }

            return strurl;

        }


        /// <summary>
        /// Returns the matching MountPoint with its own letter case, or an empty string. As in the
        /// URL lookup, the last match enumerated wins.
        /// </summary>
        public static string GetMountPointRoot(string path)
        {
            string mountpointroot = string.Empty;
            using (var key = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine))
            {
                if (key != null)
                {
                    foreach (var Tenatguid in key.GetSubKeyNames())
                    {
                        try
                        {
                            using (var key2 = Registry.CurrentUser.OpenSubKey(OneDriveProvidersWithSyncEngine + Tenatguid))
                            {

                                var oneDrivePersonalPath = key2?.GetValue("MountPoint");
                                if (oneDrivePersonalPath != null)
                                {
                                    var mountpointpath = oneDrivePersonalPath.ToString();
                                    if (path.ToLower().StartsWith(mountpointpath.ToLower()))
                                    {
                                        mountpointroot = mountpointpath;
                                    }
                                }
                            }
                        } catch { }
                    }
                }
            }

            return mountpointroot;

        }

        /// <summary>
        /// Wraps the string overload; a Uri is built only when that overload succeeded, otherwise
        /// the out value is null.
        /// </summary>
        public static bool TryGetSharePointURL(string path, out Uri SharePointUrl)
        {
            bool sts = TryGetSharePointURL(path, out string strurl);

            SharePointUrl = sts ? new Uri(strurl) : null;

            return sts;
        }

        /// <summary>
        /// Tries OneDrive first, then a drive letter mapped to WebDAV, then a WebDAV UNC path. Null
        /// or empty input gives false with null; no match gives false with an empty string.
        /// </summary>
        public static bool TryGetSharePointURL(string path, out string SharePointUrl)
        {

            bool isonedrivepath = false; SharePointUrl = string.Empty ;
            bool sts = false;


            
            if (string.IsNullOrEmpty(path)) { SharePointUrl = null; return false; }





            // Trying Onedrive path to SPURL
            if (IsOneDrivePath(path)) {

                // Once the path counts as OneDrive, the WebDAV branches below are skipped even if
                // no URL is found, which leaves an empty string and false.
                isonedrivepath = true;
                string inputpath;

                // Anything that is not an existing, non-hidden directory is resolved through its
                // parent folder.
                if (IsDirectory(path))
                {
                    inputpath = path;
                } else
                {
                    FileInfo inputpathfileinfo = new FileInfo(path);
                    inputpath = inputpathfileinfo.Directory?.ToString();
                }

                // The root found here is used both to look up the namespace and to cut the path.
                string mountpointroot = OnedriveHelper.GetMountPointRoot(inputpath);
                if (mountpointroot?.Length > 0)
                {
                    var urlnamespace = 
                        OnedriveHelper.GetSharePointURLFromMountPath(mountpointroot);
                    if (urlnamespace?.Length > 0)
                    {
                        // The path starts with the mount root, in any letter case; what follows it
                        // is the path relative to the mount.
                        string suffix = path.Substring(mountpointroot.Length);
                        string separator = Path.DirectorySeparatorChar.ToString();
                        if (suffix.StartsWith(separator) && suffix.Length >= 1)
                        {
                            suffix = suffix.Substring(1).Replace(separator, "/");
                        }

                        // Supplies the slash that joins namespace and suffix; if path equals the
                        // root, the result ends with this slash.
                        if (!urlnamespace.EndsWith("/")) { urlnamespace = urlnamespace + "/"; }

                        SharePointUrl = urlnamespace + suffix;
                        sts = true;
                    }

                }

            }

            // Trying local drives to SP URL
            if (!isonedrivepath && IsDriveLetter(path))
            {
                // if it is drive letter, convert it to unc path
                string hostpath = PathUtils.GetUNCPath(path);

                // PathUtils.GetUNCPath gives the UNC form; it is converted only when it contains
                // DavWWWRoot, and the result is the escaped AbsoluteUri of the converted Uri.
                if (IsWebDavPath(hostpath) && HostUtils.TryConvertWebDavPathToUrl(hostpath, out Uri url))
                {
                    SharePointUrl = url.AbsoluteUri;
                    sts = true;
                }


            }

            // final check for unc path is webdav
            if (!isonedrivepath && IsWebDavPath(path))
            {
                // IsWebDavPath and the conversion both test for DavWWWRoot ignoring case, so for a
                // UNC path the conversion takes its success branch and sets url.
                HostUtils.TryConvertWebDavPathToUrl(path, out Uri url);
                SharePointUrl = url.AbsoluteUri;
                sts = true;
            }

            if (!string.IsNullOrEmpty(SharePointUrl))
            {
                // AbsoluteUri escapes spaces as %20; this turns them back, so
                // .../Shared%20Documents/a.docx becomes .../Shared Documents/a.docx. Other escapes
                // stay as they are.
                SharePointUrl = SharePointUrl.Replace("%20", " ");
            }

            return sts;


        }

        /// <summary>
        /// Case-insensitive substring test for DavWWWRoot; null gives false.
        /// </summary>
        public static bool IsWebDavPath(string path)
        {
            return path?.ToLower().Contains("DavWWWRoot".ToLower()) ?? false;
        }

        /// <summary>
        /// Checks the path itself, then its parent cut at the last forward slash. With no forward
        /// slash, or one only at index 0, the path itself is checked again. In that second check
        /// the path must also be an existing, non-hidden directory.
        /// </summary>
        public static bool IsOneDrivePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            // first try to determine if the path is directly mounted
            if (IsOneDriveMounted(path))
            {
                return true;
            }

            // otherwise we check for parent if directory is located under mounted drive
            string parentpath = (path.LastIndexOf("/", StringComparison.Ordinal) > 0) ? path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal)): path;
            return (IsDirectory(parentpath) && IsOneDriveMounted(parentpath));
        }

        public static bool IsDriveLetter(string path)
        {
            return PathUtils.IsDriveLetter(path);
        }

        /// <summary>
        /// True only for an existing entry that lacks the Directory attribute.
        /// </summary>
        static bool IsFile(string path)
        {
            return FileOrDirectoryExists(path) && !File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }

        /// <summary>
        /// Hidden directories give false, so TryGetSharePointURL resolves them through their parent
        /// like a file.
        /// </summary>
        static bool IsDirectory(string path)
        {
            return FileOrDirectoryExists(path) && File.GetAttributes(path).HasFlag(FileAttributes.Directory) && !File.GetAttributes(path).HasFlag(FileAttributes.Hidden);
        }


        /// <summary>
        /// Callers rely on this running first: File.GetAttributes, which throws for a missing path,
        /// runs only after it returns true.
        /// </summary>
        internal static bool FileOrDirectoryExists(string name)
        {
            return (Directory.Exists(name) || File.Exists(name));
        }
    }
}
