/*
 * Wraps one error code reported for a license validation.
 */
namespace LanmeRix.Licensing.Client
{
    public class LicenseValidationError
    {
        public AGLicensingErrorCodes Code { get; }

        public LicenseValidationError(AGLicensingErrorCodes code) {
            Code = code;
        }
    }
}
