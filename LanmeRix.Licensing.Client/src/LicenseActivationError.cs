/*
 * Wraps one error code reported for a license activation.
 */
namespace LanmeRix.Licensing.Client
{
    public class LicenseActivationError
    {
        public AGLicensingErrorCodes Code { get; }

        public LicenseActivationError(AGLicensingErrorCodes code) {
            Code = code;
        }
    }
}
