/*
 * Turns the service's activation result into an activation key, an expiry date and typed errors.
 * IsValid holds exactly when the service listed no errors.
 */
using LanmeRix.Licensing.Client.AGLicensingService;
using System;
using System.Collections.Generic;

namespace LanmeRix.Licensing.Client
{
    public class ActivateLicenseResponse
    {
        public IList<LicenseActivationError> Errors { get; }

        public Guid ActivationKey { get; }

        public DateTime ExpiryDate { get; }

        public bool IsValid => Errors.Count == 0;

        internal ActivateLicenseResponse(ServiceLicenseActivationResponse svlr) : this()
        {
            ActivationKey = svlr.ID;
            ExpiryDate = svlr.ExpiryDate;
            foreach (int lvc in svlr.Errors)
            {
                // Each integer is cast to the enum directly, so a code outside it stays numeric,
                // e.g. 9 becomes (AGLicensingErrorCodes)9.
                Errors.Add(new LicenseActivationError((AGLicensingErrorCodes)lvc));
            }
        }

        /// <summary>
        /// Chained first so Errors exists before codes are added.
        /// </summary>
        private ActivateLicenseResponse()
        {
            Errors = new List<LicenseActivationError>();
        }
    }
}
