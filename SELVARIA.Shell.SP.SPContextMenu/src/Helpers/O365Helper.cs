using System;
using System.Drawing;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers {
	using LanmeRix.Common;
	using LanmeRix.Common.SharePoint.Client;

	/// <summary>
	/// Class O365Helper.
	/// </summary>
	public static class O365Helper {
		/// <summary>
		/// Gets or sets a value indicating whether this instance is office365.
		/// </summary>
		/// <value><c>true</c> if this instance is office365; otherwise, <c>false</c>.</value>
		public static bool IsOffice365 { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use metro].
		/// </summary>
		/// <value><c>true</c> if [use metro]; otherwise, <c>false</c>.</value>
		public static bool UseMetro { get; set; }

		/// <summary>
		/// Determines whether [is sp or spo].
		/// </summary>
		/// <returns>Icon.</returns>
		public static Icon IsSPorSPO() {
			if (IsOffice365) {
				return Resources.SPO;
			} else {
				return Resources.SPICON;
			}
		}

        public static Icon GetIconIsSPOvsSP(Uri selectedUri) {
            using (new StopWatchHelper("GetIconIsSPOvsSP")) {
				var SPURI = selectedUri.AbsoluteUri;
                // Icons are cached per absolute URI, so the Office 365 check runs once per site.
                // The key is prefixed: the sign-in caches the site URL under the same URI.
                Icon icon = CacheLayer.Get < Icon>("icon:" + SPURI);
                if (icon != null) {
                    return icon;
                } else {
                    // IsOffice365 is static and is set only on a cache miss, so it reflects the
                    // last site looked up, not the URI passed in.
                    IsOffice365 = ClientContextUtils.IsOffice365(SPURI);
					// The icon is sized to 16x16 for use in the menu.
					icon = IsOffice365 ? new Icon(Resources.SPO, new Size(16, 16)) : new Icon(Resources.SPICON, new Size(16, 16));
					CacheLayer.Add(icon, "icon:" + SPURI, false);
				}

                return icon;
            }
        }
    }
}
