/*
 * Calls each operation of AGLicensingClient once against the service URL from the command line and
 * prints each answer. It returns 2 when the argument count is wrong and 0 otherwise. The token
 * from Authenticate is passed as the authorization token of Generate, so Authenticate must run
 * first. The validation and activation requests are sent with all their fields left at their
 * default values.
 */
using LanmeRix.Licensing.Client;

using System;
using System.Linq;

namespace LicensingExample
{
    /// <summary>
    /// Calls the licence service at the URL given as the only argument through AGLicensingClient
    /// and prints what each operation answers.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: LicensingExample.exe https://HOST/AGLicensingService.svc");
                return 2;
            }

            AGLicensingClient client = new AGLicensingClient(args[0]);

            AuthenticationResponse auth = client.Authenticate(new AuthenticationRequest());
            Console.WriteLine("Authenticate: token {0}", auth.Token);

            ValidateLicenseResponse validation = client.ValidateLicense(new ValidateLicenseRequest());
            Console.WriteLine("ValidateLicense: IsValid {0}, errors [{1}]", validation.IsValid,
                string.Join(", ", validation.Errors.Select(e => e.Code)));

            ActivateLicenseResponse activation = client.ActivateLicense(new ActivateLicenseRequest());
            Console.WriteLine("ActivateLicense: IsValid {0}, errors [{1}]", activation.IsValid,
                string.Join(", ", activation.Errors.Select(e => e.Code)));

            GenerateLicenseResponse generated = client.Generate(new GenerateLicenseRequest()
            {
                AppID = Guid.Empty,
                LicenseType = AGLicenseTypes.Trial,
                AuthorizationToken = auth.Token
            });
            Console.WriteLine("Generate: key {0}", generated.LicenseKey);
            return 0;
        }
    }
}
