/*
 * Maps the service's validation result into dates, a license type and typed errors. IsValid holds
 * exactly when the service listed no error codes.
 */
using LanmeRix.Licensing.Client.AGLicensingService;

using System;
using System.Collections.Generic;

namespace LanmeRix.Licensing.Client
{
    public class ValidateLicenseResponse
    {
        public IList<LicenseValidationError> Errors { get; }

        public bool IsValid => Errors.Count == 0;

        public System.DateTime ActivationDate { get; }
        public System.DateTime ExpireyDate { get; }

        public AGLicenseTypes LicenseType { get; }

        internal ValidateLicenseResponse(ServiceValidateLicenseResponse svlr) : this()
        {
            ActivationDate = svlr.ActivationDate;
            ExpireyDate = svlr.ExpiryDate;
            // The integer is cast directly, so 1 gives Trial and 2 gives Full, while an unlisted
            // value stays numeric.
            LicenseType = (AGLicenseTypes)svlr.LicenseType;
            foreach (int lvc in svlr.Errors)
            {
                // Each code is cast the same way as in activation responses, with one error object
                // per reported integer.
                Errors.Add(new LicenseValidationError((AGLicensingErrorCodes)lvc));
            }
        }

        /// <summary>
        /// Chained first so Errors is never null while codes are added.
        /// </summary>
        private ValidateLicenseResponse() {
            Errors = new List<LicenseValidationError>();
        }
    }
}
