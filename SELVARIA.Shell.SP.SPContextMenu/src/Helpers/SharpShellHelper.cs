using System;
using System.Windows.Forms;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {

	using LanmeRix.Common.Helpers;

	using SharpShell.Diagnostics;

	/// <summary>
	/// Class SharpShellHelper.
	/// </summary>
	internal static class SharpShellHelper {
		/// <summary>
		/// The use metro
		/// </summary>
		public static bool UseMetro = false;

		/// <summary>
		/// Debugs the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Debug(string message) {
		}

		/// <summary>
		/// Logs the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Log(string message) {
			Logging.Log(AddDateTimeStap(message));
		}

		/// <summary>
		/// Errors the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Error(string message) {
			// No exception is passed here, so only the timestamped message is logged.
			Logging.Error(AddDateTimeStap(message), null);
		}

		/// <summary>
		/// Errors the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="ex">The ex.</param>
		public static void Error(string message, Exception ex) {
			Logging.Error(AddDateTimeStap(message), ex);
		}

		/// <summary>
		/// Adds the date time stap.
		/// </summary>
		/// <param name="rawmessage">The rawmessage.</param>
		/// <returns>System.String.</returns>
		internal static string AddDateTimeStap(string rawmessage) {
			// Uses the culture's short date and time with the "g" format, and ends each entry with
			// a newline.
			return string.Format("[{0:g}] {1}{2}", DateTime.Now, rawmessage, Environment.NewLine);
		}

		/// <summary>
		/// Checks the and warn lotsof files selected.
		/// </summary>
		/// <param name="isMultipleFilesSelected">if set to <c>true</c> [is multiple files selected].</param>
		/// <param name="isOverCount">if set to <c>true</c> [is over count].</param>
		/// <returns><c>true</c> if the operation may proceed, <c>false</c> otherwise.</returns>
		public static bool CheckandWarnLotsofFilesSelected(bool isMultipleFilesSelected, bool isOverCount) {
			//If the user select many files
			if (isMultipleFilesSelected & isOverCount) {
				//show a message box and see what they say
				return MessageBox.Show("You have selected a large number of files, proceeding with the operation may take an extended amount of time. Are you sure you wish to proceed?", "Large number of files selected", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK;
			} else if (isMultipleFilesSelected && !isOverCount) {
				// Many files without the second flag set proceeds without asking.
				return true;
			} else if (!isMultipleFilesSelected && !isOverCount) {
				return true;
			}

			// but just incase!
			MessageBox.Show("not here");
			// Reached only when isMultipleFilesSelected is false and isOverCount is true: a box is
			// shown and the operation is refused.
			return false;
		}
	}
}
