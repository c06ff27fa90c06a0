/*
 * Carries the device and registrant details that ActivateLicense sends with a license key, and the
 * device ID is read from the hardware.
 */
using DeviceId;

namespace LanmeRix.Licensing.Client
{
    public class ActivateLicenseRequest
    {
        private string m_devideid;
        public string DeviceID
        {
            // Calls DeviceIDHelper on every read, so the value is null when that lookup fails.
            get { return DeviceIDHelper.GetDeviceID(); }
            set
            {
                m_devideid = string.IsNullOrEmpty(value) ? DeviceIDHelper.GetDeviceID() : value;
            }
        }

        public System.Guid LicenseKey
        {
            get; set;
        }

        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        /// <summary>
        /// The contact fields start as empty strings, so any field left unset is sent as "" rather
        /// than null.
        /// </summary>
        public ActivateLicenseRequest()
        {
            Firstname = "";
            Lastname = "";
            Company = "";
            Email = "";
            Phone = "";
        }
    }
}
