/*
 * Describes a license to generate for this device, and Generate sends both enums as their integer
 * values.
 */
using DeviceId;
using System;

namespace LanmeRix.Licensing.Client
{
    public class GenerateLicenseRequest
    {
        public Guid AppID { get; set; }
        /// <summary>
        /// Read-only and recomputed from the hardware on each access, or null if that lookup fails.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return DeviceIDHelper.GetDeviceID();
            }
        }
        public AGLicenseTypes LicenseType { get; set; }
        public AGActivationByType ActivationBy { get; set; }
        public Guid AuthorizationToken { get; set; }
    }

    public enum AGLicenseTypes
    {
        Invalid = 0, // Not Valid
        Trial = 1,
        Full = 2
    }

    /// <summary>
    /// Sent as ActivationByType, so DeviceID goes as 0 and Key as 1.
    /// </summary>
    public enum AGActivationByType
    {
        DeviceID = 0,
        Key = 1
    }
}
