/*
 * Calls each operation of AGLicensingClient against the licence service named in
 * LICENSE_SERVICE_URL and checks how a refusal looks: Guid.Empty for tokens and keys, IsValid
 * false, an invalid licence type, and the service's error codes in order. Every test builds its
 * own client through NewClient, and the argument checks on bad URLs and null requests are tested
 * on the same kind of client.
 */
using LanmeRix.Licensing.Client;

using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 001 client against the licence-service stand-in that scripts/standins starts
    /// (LICENSE_SERVICE_URL); that stand-in refuses everything.
    /// </summary>
    public class LicensingClientTests
    {
        private static AGLicensingClient NewClient()
        {
            // Read each time so a missing variable fails the test that needs it with a clear
            // message.
            string url = Environment.GetEnvironmentVariable("LICENSE_SERVICE_URL");
            Assert.False(string.IsNullOrEmpty(url), "LICENSE_SERVICE_URL is not set: run through scripts/test");
            return new AGLicensingClient(url);
        }

        [Fact]
        public void AuthenticateRefusedLeavesTokenEmpty()
        {
            // Random app id and secret, which the service refuses.
            AuthenticationResponse response = NewClient().Authenticate(new AuthenticationRequest() { AppId = Guid.NewGuid(), Secret = Guid.NewGuid() });

            Assert.Equal(Guid.Empty, response.Token);
        }

        [Fact]
        public void ValidateLicenseRefusedCarriesServiceErrors()
        {
            AGLicensingClient client = NewClient();
            // Authenticates first, as the client is normally used; the refused result is ignored,
            // and the error that follows carries InvalidAuthentication.
            client.Authenticate(new AuthenticationRequest());

            ValidateLicenseResponse response = client.ValidateLicense(new ValidateLicenseRequest() { ActivationId = Guid.NewGuid() });

            Assert.False(response.IsValid);
            // The codes are compared in order, so a change in the order the service reports them
            // fails the test.
            Assert.Equal(new[] { AGLicensingErrorCodes.LicenseNotFound, AGLicensingErrorCodes.InvalidAuthentication },
                response.Errors.Select(e => e.Code).ToArray());
            Assert.Equal(AGLicenseTypes.Invalid, response.LicenseType);
        }

        [Fact]
        public void ActivateLicenseRefusedCarriesServiceErrors()
        {
            AGLicensingClient client = NewClient();
            client.Authenticate(new AuthenticationRequest());

            ActivateLicenseResponse response = client.ActivateLicense(new ActivateLicenseRequest() { LicenseKey = Guid.NewGuid() });

            Assert.False(response.IsValid);
            // Unlike validation, activation reports only the authentication error.
            Assert.Equal(new[] { AGLicensingErrorCodes.InvalidAuthentication }, response.Errors.Select(e => e.Code).ToArray());
            Assert.Equal(Guid.Empty, response.ActivationKey);
        }

        [Fact]
        public void GenerateGivesEmptyKey()
        {
            // No authentication is done before Generate, and an empty key is still returned.
            GenerateLicenseResponse response = NewClient().Generate(new GenerateLicenseRequest() { LicenseType = AGLicenseTypes.Trial });

            Assert.Equal(Guid.Empty, response.LicenseKey);
        }

        [Fact]
        public void BadUrlOrNullRequestThrowsArgumentException()
        {
            // Both an empty URL and a relative one are rejected when the client is built.
            Assert.Throws<ArgumentException>(() => new AGLicensingClient(""));
            Assert.Throws<ArgumentException>(() => new AGLicensingClient("relative/AGLicensingService.svc"));

            AGLicensingClient client = NewClient();
            // A null request is rejected with ArgumentException by each operation.
            Assert.Throws<ArgumentException>(() => client.Authenticate(null));
            Assert.Throws<ArgumentException>(() => client.ValidateLicense(null));
            Assert.Throws<ArgumentException>(() => client.ActivateLicense(null));
        }
    }
}
