/*
 * Runs a NetSparkle update check against the installed shell extension DLL, unless settings say to
 * ignore updates, and lets the user pick how each detected update is handled. CheckForUpdates
 * builds the Sparkle instance and hooks OnUpdateDetected, which turns the user's message box
 * answer into NetSparkle's next action.
 */
using System;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {
	using AppLimit.NetSparkle;

	/// <summary>
	/// Class NetSparkleHelper.
	/// </summary>
	internal static class NetSparkleHelper {
		/// <summary>
		/// Called when [update detected].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="UpdateDetectedEventArgs" /> instance containing the event data.</param>
		public static void OnUpdateDetected(object sender, UpdateDetectedEventArgs e) {
			DialogResult result = MessageBox.Show(String.Format("A new update has been detected ({0}) for SharePoint Shell Extension, do you wish to perform an unattended installation?", e.LatestVersion), "Update deteched - SharePoint Shell Extentions", MessageBoxButtons.YesNoCancel);

			// Yes starts an unattended install, and Cancel blocks this update.
			if (result == DialogResult.Yes) {
				e.NextAction = nNextUpdateAction.performUpdateUnattended;
			} else if (result == DialogResult.Cancel) {
				e.NextAction = nNextUpdateAction.prohibitUpdate;
			} else {
				// No, the only other button, leaves the choice to NetSparkle's standard update
				// window.
				e.NextAction = nNextUpdateAction.showStandardUserInterface;
			}
		}

		/// <summary>
		/// Checks for updates.
		/// </summary>
		public static void CheckForUpdates() {
			using (new StopWatchHelper("CheckForUpdates()")) {
				if (!ShellSettings.ShouldWeIgnoreUpdates()) {
					string exePath = ShellSettings.GetInstallPath() + ShellSettings.DLL_NAME;
					Sparkle netSparkle = new Sparkle(ShellSettings.GetAppCastUrl(), exePath) {
						TrustEverySSLConnection = false,
						ApplicationIcon = Resources.o365.ToBitmap(),
						ApplicationWindowIcon = Resources.o365
					};

					// The handler is hooked before StartLoop, so an update found on the first
					// check reaches the message box.
					netSparkle.updateDetected += OnUpdateDetected;
					netSparkle.StartLoop(true);
				}
			}
		}
	}
}
