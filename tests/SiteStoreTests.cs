using System;
using System.IO;
using LanmeRix.Common.Helpers;
using Microsoft.Win32;
using SELVARIA.Shell.SP.SPContextMenu;

namespace Tests
{
    /// <summary>
    /// Base of the tests that each work on their own copy of the sample site store (SPSTUB_STORE).
    /// </summary>
    public abstract class SiteStoreTests : IDisposable
    {
        protected readonly string m_Store = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        protected SiteStoreTests()
        {
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-store.json"), m_Store);
            Environment.SetEnvironmentVariable("SPSTUB_STORE", m_Store);
        }

        public virtual void Dispose()
        {
            System.IO.File.Delete(m_Store);
        }
    }

    /// <summary>
    /// The extension's settings (HKCU\Software\LanmeRix\SharePoint Shell Extensions), as the tests write them.
    /// </summary>
    internal static class Settings
    {
        public static void Set(string name, string value)
        {
            RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, name, value, RegistryValueKind.String);
        }

        /// <summary>Points the update check at an appcast that offers version 99.0.</summary>
        public static void OfferUpdate()
        {
            string appcast = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            System.IO.File.WriteAllText(appcast, "<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel><item>" +
                "<enclosure sparkle:version=\"99.0\" url=\"file:///nonexistent/SPContextMenuSetup.msi\" /></item></channel></rss>");
            Set(ShellSettings.Regkey_AppCastURL, new Uri(appcast).AbsoluteUri);
        }
    }
}
