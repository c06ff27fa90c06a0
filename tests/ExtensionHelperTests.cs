/*
 * Checks the extension's helpers end to end: licence validation through the cache, error handling
 * that both logs and shows a crash form, the timing scope's log lines, and the update check's
 * questions. The constructor runs before every test, because xUnit builds the class once per test,
 * and points logging at a new file and the licensing setting at the service URL from the
 * environment. Windows are driven through Ui.Run: its handlers answer the windows one after
 * another, and its result holds the text of each window shown, in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LanmeRix.Common;
using LanmeRix.Licensing.Client;
using SELVARIA.Shell.SP.SPContextMenu;
using SELVARIA.Shell.SP.SPContextMenu.CrashReporter;
using SELVARIA.Shell.SP.SPContextMenu.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The extension's (004) licence, error, logging and update helpers. The licence service is the
    /// refusing stand-in that scripts/standins starts; the settings are written to Mono's registry in
    /// the run's private home.
    /// </summary>
    public class ExtensionHelperTests
    {
        /// <summary>
        /// A new name for each test instance, so each test reads back only the log lines it caused.
        /// </summary>
        private readonly string m_Log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

        public ExtensionHelperTests()
        {
            // Set before any helper runs so their log output lands in m_Log; the variable is
            // process-wide, so it holds whatever the latest constructor set.
            Environment.SetEnvironmentVariable("SHARPSHELL_LOG_PATH", m_Log);
            string url = Environment.GetEnvironmentVariable("LICENSE_SERVICE_URL");
            // Failing here fails every test in the class at once when the variable is missing,
            // instead of each test failing later in a less clear way.
            Assert.False(string.IsNullOrEmpty(url), "LICENSE_SERVICE_URL is not set: run through scripts/test");
            // Copies the address into the licensing URL setting that the helpers under test are
            // given.
            Settings.Set(ShellSettings.Regkey_LicensingUrl, url);
        }

        [Fact]
        public void LicenceValidationRefusedIsCachedAndRefreshedOnDemand()
        {
            // Cleared first so the call below reaches the service and does not return a response
            // cached by an earlier test.
            CacheLayer.Remove(ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE);

            ValidateLicenseResponse response = AGLicenseHelper.GetValidateLicenseResponse();

            Assert.False(response.IsValid);
            Assert.Equal(new[] { AGLicensingErrorCodes.LicenseNotFound, AGLicensingErrorCodes.InvalidAuthentication }, response.Errors.Select(e => e.Code).ToArray());
            // Without the refresh flag the same object comes back, which shows it was served from
            // the cache.
            Assert.Same(response, AGLicenseHelper.GetValidateLicenseResponse());
            Assert.False(AGLicenseHelper.IsValidateLicenseResponse());
            // Passing true bypasses the cache, asks again and replaces the cached entry, as the
            // next two asserts show.
            ValidateLicenseResponse refreshed = AGLicenseHelper.GetValidateLicenseResponse(true);
            Assert.NotSame(response, refreshed);
            Assert.Same(refreshed, CacheLayer.Get<ValidateLicenseResponse>(ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE));
        }

        [Fact]
        public void ErrorsAreLoggedAndShownInTheCrashFormOfTheStyleInUse()
        {
            var forms = new List<Type>();
            // Records each window's type before closing it, so the assert can tell which style of
            // crash form appeared.
            Action<Form> close = f =>
            {
                forms.Add(f.GetType());
                Ui.Click("Close")(f);
            };
            List<string> shown;
            try
            {
                shown = Ui.Run(() => ExceptionHelper.HandleException(new InvalidOperationException("first failure")), close);
                // Switching the style between the two failures makes the second crash form the
                // Metro one.
                SharpShellHelper.UseMetro = true;
                shown.AddRange(Ui.Run(() => ExceptionHelper.HandleException(new InvalidOperationException("second failure")), close));
            }
            finally
            {
                // Reset even if a call throws, because the flag is shared with later tests.
                SharpShellHelper.UseMetro = false;
            }
            // An empty scope is enough: creating it logs the start line and disposing it logs the
            // stop line with the elapsed time.
            using (new StopWatchHelper("timed work"))
            {
            }

            Assert.Equal(new[] { typeof(CatchErrorForm), typeof(CatchErrorMetroForm) }, forms);
            Assert.StartsWith("Unexpected Error\nfirst failure\nSystem.InvalidOperationException: first failure", shown[0]);
            Assert.StartsWith("Unexpected Error\nsecond failure\n", shown[1]);
            string log = File.ReadAllText(m_Log);
            Assert.Contains("] System.InvalidOperationException: first failure", log);
            Assert.Contains("] System.InvalidOperationException: second failure", log);
            Assert.Contains("timed work: StopWtach Started", log);
            Assert.Contains("timed work: StopWtach Stopped, Time: ", log);
        }

        [Fact]
        public void UpdateCheckAsksAboutANewerVersionUnlessUpdatesAreIgnored()
        {
            // Arranges for the update check to find a newer version, the 99.0 that the final
            // asserts expect.
            Settings.OfferUpdate();
            Settings.Set(ShellSettings.Regkey_IgnoreUpdates, "1");
            Assert.Empty(Ui.Run(() =>
            {
                NetSparkleHelper.CheckForUpdates();
                // Gives the check time to show a window if it were going to; the empty result then
                // shows that no question appeared while updates are ignored.
                Thread.Sleep(1500);
            }));

            Settings.Set(ShellSettings.Regkey_IgnoreUpdates, "0");
            // No to the unattended install falls back to the updater's own question.
            List<string> shown = Ui.Run(NetSparkleHelper.CheckForUpdates, Ui.Click("No"), Ui.Click("No"));

            // Both windows were answered No: the first is the extension's own question, the second
            // the updater's.
            Assert.Contains("A new update has been detected (99.0)", shown[0]);
            Assert.Contains("Version 99.0 is available", shown[1]);
        }
    }
}
