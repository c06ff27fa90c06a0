// Stand-in for AppLimit.NetSparkle's Sparkle updater: reads a Sparkle appcast (RSS whose enclosures
// carry sparkle:version and url), compares its newest version with the file version of a reference
// assembly, raises updateDetected when it is newer, and then does what NextAction names.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AppLimit.NetSparkle
{
    public enum nNextUpdateAction { showStandardUserInterface, performUpdateUnattended, prohibitUpdate }

    public class UpdateDetectedEventArgs : EventArgs
    {
        public nNextUpdateAction NextAction { get; set; }

        public Version LatestVersion { get; set; }
    }

    public delegate void UpdateDetected(object sender, UpdateDetectedEventArgs e);

    public class Sparkle
    {
        private static readonly XNamespace sparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static readonly TimeSpan checkFrequency = TimeSpan.FromDays(1);

        private readonly string appcastUrl;
        private readonly string referenceAssembly;

        public Sparkle(string appcastUrl, string referenceAssembly)
        {
            this.appcastUrl = appcastUrl;
            this.referenceAssembly = referenceAssembly;
        }

        public bool TrustEverySSLConnection { get; set; }

        public Image ApplicationIcon { get; set; }

        public Icon ApplicationWindowIcon { get; set; }

        public event UpdateDetected updateDetected;

        /// <summary>
        /// Checks on a background thread: at once when asked, then once a day while the process runs.
        /// An update found is announced on the thread that started the loop when it runs a message
        /// loop (windows then come from one thread only), else on the loop's own thread.
        /// </summary>
        public void StartLoop(bool doInitialCheck)
        {
            SynchronizationContext starter = SynchronizationContext.Current;
            Thread loop = new Thread(() =>
            {
                for (bool check = doInitialCheck; ; check = true)
                {
                    if (check)
                    {
                        CheckForUpdate(starter);
                    }
                    Thread.Sleep(checkFrequency);
                }
            }) { IsBackground = true, Name = "NetSparkle" };
            loop.SetApartmentState(ApartmentState.STA);
            loop.Start();
        }

        /// <summary>
        /// Any failure (unreachable appcast, bad XML, failed download) ends this check quietly.
        /// </summary>
        private void CheckForUpdate(SynchronizationContext starter)
        {
            try
            {
                XDocument appcast;
                using (WebResponse response = Open(appcastUrl))
                {
                    appcast = XDocument.Load(response.GetResponseStream());
                }
                var newest = appcast.Descendants("enclosure")
                    .Select(e => new { Version = ParseVersion((string)e.Attribute(sparkleNamespace + "version")), Url = (string)e.Attribute("url") })
                    .Where(e => e.Version != null && e.Url != null)
                    .OrderByDescending(e => e.Version)
                    .FirstOrDefault();
                if (newest == null || newest.Version <= InstalledVersion())
                {
                    return;
                }

                SendOrPostCallback announce = _ => Announce(newest.Version, newest.Url);
                if (starter != null)
                {
                    starter.Post(announce, null);
                }
                else
                {
                    announce(null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises updateDetected, then does what NextAction names. A failed download ends it quietly.
        /// </summary>
        private void Announce(Version version, string url)
        {
            try
            {
                UpdateDetectedEventArgs args = new UpdateDetectedEventArgs { NextAction = nNextUpdateAction.showStandardUserInterface, LatestVersion = version };
                updateDetected?.Invoke(this, args);
                if (args.NextAction == nNextUpdateAction.performUpdateUnattended
                    || (args.NextAction == nNextUpdateAction.showStandardUserInterface
                        && MessageBox.Show(string.Format("Version {0} is available. Do you wish to download and install it now?", version), "Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                {
                    InstallUpdate(url);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the enclosure into the temp folder and starts it.
        /// </summary>
        private void InstallUpdate(string url)
        {
            string setup = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            using (WebResponse response = Open(url))
            using (FileStream file = File.Create(setup))
            {
                response.GetResponseStream().CopyTo(file);
            }
            Process.Start(setup);
        }

        /// <summary>
        /// Opens an http, https or file URL.
        /// </summary>
        private WebResponse Open(string url)
        {
            return WebRequest.Create(url).GetResponse();
        }

        /// <summary>
        /// The reference assembly's file version; 0.0 when the file is missing.
        /// </summary>
        private Version InstalledVersion()
        {
            if (!File.Exists(referenceAssembly))
            {
                return new Version(0, 0);
            }
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(referenceAssembly);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        private static Version ParseVersion(string text)
        {
            return Version.TryParse(text, out Version version) ? version : null;
        }
    }
}
