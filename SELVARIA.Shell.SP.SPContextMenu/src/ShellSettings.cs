/*
 * Holds the registry names, defaults and service settings for the SharePoint context menu, plus
 * getters that read per-user or machine-wide registry values and fall back to built-in defaults.
 * Each getter reads one value through RegHelper, parses or normalises it, and returns a default
 * when the value is absent. No call order is required. DefaultLargeNumberofItemsSelected and
 * AppCastURL are writable statics, so assigning them changes the fallbacks the getters return.
 */
namespace SELVARIA.Shell.SP.SPContextMenu
{
	using System;

	using LanmeRix.Common.Helpers;

	/// <summary>
	/// Setting for the SP Context menu
	/// </summary>
	internal class ShellSettings
	{
		public static readonly string DLL_NAME = "SPContextMenu.dll";
		public static readonly string RegParentKey = @"Software\LanmeRix\SharePoint Shell Extensions";
		/// <summary>
		/// Built from RegParentKey, so the hosts key is a subkey of the parent key.
		/// </summary>
		public static readonly string RegHostsKey = RegParentKey + @"\Hosts";
		/// <summary>
		/// The Regkey_ fields are value names, not subkeys; the getters below read them under
		/// RegParentKey.
		/// </summary>
		public static readonly string Regkey_InstallLocation = "InstallLocation";
		public static readonly string Regkey_IsFBA = "ISFBA";
		public static readonly string Regkey_IsFirstRun = "FirstRun";
		public static readonly string Regkey_ActivationId = "ActivationId";
		public static readonly string Regkey_StartDate = "StartDate";
		public static readonly string Regkey_EndDate = "EndDate";
		public static readonly string Regkey_FirstName = "FirstName";
		public static readonly string Regkey_LastName = "LastName";
		public static readonly string Regkey_Company = "Company";
		public static readonly string Regkey_Email = "Email";
		public static readonly string Regkey_PhoneNumber = "PhoneNumber";
		public static readonly string Regkey_IsTelemetryEnabled = "IsTelemetryEnabled";
		public static readonly string Regkey_AckPath = "AckPath";
		public static readonly string Regkey_IgnoreUpdates = "IgnoreUpdates";
		public static readonly string Regkey_LicensingUrl = "LicensingUrl";
		public static readonly string Regkey_AppCastURL = "AppCastURL";
		public static readonly string Regkey_UseMetro = "UseMetro";


		/// <summary>
		/// Not readonly, so other code can change the fallback that GetLargeNumberOfFilesSettings
		/// returns.
		/// </summary>
		public static int DefaultLargeNumberofItemsSelected = 50;

		public static readonly string AGLicensing_LicensingUrl = "https://registration.example/AGLicensingService.svc";
		public static readonly Guid AGLicensing_ApiKey = new Guid("00000000-0000-0000-0000-000000000000");
		public static readonly Guid AGLicensing_ApiSecret = new Guid("00000000-0000-0000-0000-000000000000");
		public static readonly int AGLicensing_LicenseKeyLength = 36;
		public static readonly int AGLicensing_TrialDayCount = 30;
		/// <summary>
		/// In milliseconds: 60 × 60 × 1000 = 3,600,000.
		/// </summary>
		public static readonly int AGLicensing_CacheRefreshTimerInterval = 3600000;    // 1 hour
		public static readonly string TelemetryInstrumentationKey = @"<telemetry-instrumentation-key>";

		public static readonly string TelemetryVersion = "1";

		/// <summary>
		/// Not readonly; GetAppCastUrl returns whatever this holds when the registry value is
		/// empty.
		/// </summary>
		public static string AppCastURL = @"https://updates.example/appcast.xml";
		public static readonly string CACHE_KEY_VALIDATE_LIC_RESPONE = "sse_vr";

		/// <summary>
		/// Reads the "LargeFileNumber" value from the current user's hive under RegParentKey. A
		/// missing, empty or non-numeric value keeps DefaultLargeNumberofItemsSelected (50).
		/// </summary>
		public static int GetLargeNumberOfFilesSettings()
		{
			int retVal = DefaultLargeNumberofItemsSelected;
			string keyName = "LargeFileNumber";
			string strCount = RegHelper.ReadRegistry_CurrentUser(RegParentKey, keyName);
			if (!string.IsNullOrEmpty(strCount))
			{
				try
				{
					int tmpRetVal;
					// TryParse does not range-check the result, so "abc" keeps 50 but "-5" is
					// returned as -5 and "0" as 0.
					if (int.TryParse(strCount, out tmpRetVal))
						retVal = tmpRetVal;
				}
				catch { }
			}

			return retVal;
		}

		/// <summary>
		/// Appends a trailing backslash so callers can concatenate file names, e.g. "C:\Tools"
		/// becomes "C:\Tools\" and an empty value becomes "\". If the read throws, an empty string
		/// is returned. If the read yields null, EndsWith throws, and the catch leaves null as the
		/// result.
		/// </summary>
		public static string GetInstallPath()
		{
			string retVal = string.Empty;
			try
			{
				retVal = RegHelper.ReadRegistry_CurrentUser(RegParentKey, Regkey_InstallLocation);
				if (!retVal.EndsWith(@"\"))
					retVal += @"\";

			}
			catch { }

			return retVal;
		}


		/// <summary>
		/// Only the exact string "1" turns updates off. "true", "01" or a failed read all give
		/// false.
		/// </summary>
		public static bool ShouldWeIgnoreUpdates()
		{
			bool retVal = false;
			try
			{
				retVal = RegHelper.ReadRegistry_CurrentUser(RegParentKey, Regkey_IgnoreUpdates) == "1";
			}
			catch { }

			return retVal;
		}
		/// <summary>
		/// The licence service's address: the "LicensingUrl" value under RegParentKey, else
		/// AGLicensing_LicensingUrl.
		/// </summary>
		public static string GetLicensingUrl()
		{
			string url = RegHelper.ReadRegistry_CurrentUser(RegParentKey, Regkey_LicensingUrl);
			return string.IsNullOrEmpty(url) ? AGLicensing_LicensingUrl : url;
		}

		/// <summary>
		/// The update appcast's address: the "AppCastURL" value under RegParentKey, else AppCastURL.
		/// </summary>
		public static string GetAppCastUrl()
		{
			string url = RegHelper.ReadRegistry_CurrentUser(RegParentKey, Regkey_AppCastURL);
			return string.IsNullOrEmpty(url) ? AppCastURL : url;
		}

		/// <summary>
		/// Unlike the other getters, this reads the local-machine hive. An empty or missing value
		/// falls back to a fixed file under the Program Files folder.
		/// </summary>
		public static string GetAckPath()
		{
			string ackPath = RegHelper.ReadRegistry_LocalMachine(RegParentKey, Regkey_AckPath);
			string acknowledgmentHtmlPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\LanmeRix\SPShellExtentions\Acknowledgments.html";
			if (string.IsNullOrEmpty(ackPath))
				return acknowledgmentHtmlPath;
			return ackPath;
		}
	}
}
