/*
 * Wraps a generated SOAP proxy for the licensing service, created over BasicHttpBinding with
 * transport security and opened when the client is constructed. A successful Authenticate stores
 * the app ID and secret with a token made on the client, and ActivateLicense and ValidateLicense
 * send those stored values with each request. Generate instead takes its IDs from its own request.
 * Every service call runs through Call, which clears the synchronization context for its duration,
 * and each service result is wrapped in a client response type.
 */
using LanmeRix.Licensing.Client.AGLicensingService;

using System;
using System.ServiceModel;
using System.Threading;

namespace LanmeRix.Licensing.Client
{
    public class AGLicensingClient
    {
        /// <summary>
        /// Proxy created and opened in Init, then used by every public call.
        /// </summary>
        private AGLicensingServiceClient ag = null;
        /// <summary>
        /// Set together with m_AppID and m_Secret only by a successful Authenticate, and sent with
        /// each activate and validate call.
        /// </summary>
        private Guid m_Token;
        private Guid m_AppID;
        private Guid m_Secret;

        /// <summary>
        /// Chained by the string constructor, and leaves ag null until Init runs.
        /// </summary>
        private AGLicensingClient() { }

        public AGLicensingClient(Uri Url) {
            Init(Url);
        }

        public AGLicensingClient(string APIURL) : this() {

            if (string.IsNullOrEmpty(APIURL)) {
                throw new ArgumentException("Invalid API Url", nameof(APIURL));
            }

            // parsed is false only when the string cannot form a Uri of either kind.
            var parsed = Uri.TryCreate(APIURL, UriKind.RelativeOrAbsolute, out var apiUrI);
            if (string.IsNullOrEmpty(APIURL) || !parsed ) {
                throw new ArgumentException("Invalid API Url", nameof(APIURL));
            }

            Init(apiUrI);
        }

        private void Init(Uri apiUrI) {
            if (apiUrI == null) {
                throw new ArgumentException("Invalid API Url", nameof(apiUrI));
            }

            BasicHttpBinding bind = new BasicHttpBinding();
            // Transport mode means the endpoint address is expected to use https.
            bind.Security.Mode = BasicHttpSecurityMode.Transport;

            ag = new AGLicensingServiceClient(bind, new EndpointAddress(apiUrI));

            // Because the channel is opened here, a failure to open is thrown from the constructor
            // rather than from the first call.
            ag.Open();
        }

        public AuthenticationResponse Authenticate(AuthenticationRequest request) {

            if (request == null)
            {
                throw new ArgumentException("Invalid AuthenticationRequest", nameof(request));
            }

            // When the service returns false, the response comes back with Token unset and the
            // stored credentials unchanged.
            AuthenticationResponse retVal = new AuthenticationResponse();
            if (Call(() => ag.Authenticate(request.AppId, request.Secret))) {
                this.m_AppID = request.AppId;
                this.m_Secret = request.Secret;
                // The token is generated here on the client, not returned by the service, and a
                // later successful call replaces it.
                this.m_Token = Guid.NewGuid();
                retVal.Token = m_Token;
            }
            return retVal;
        }

        public ActivateLicenseResponse ActivateLicense(ActivateLicenseRequest request)
        {

            if (request == null)
            {
                throw new ArgumentException("Invalid ActivateLicenseRequest", nameof(request));
            }

            // The credentials come from the last successful Authenticate, not from the request,
            // and the response constructor maps the service's error codes.
            return new ActivateLicenseResponse(Call(() => ag.ActivateLicense(m_AppID, m_Secret, m_Token,
                request.LicenseKey, request.DeviceID, request.Firstname, request.Lastname, request.Company, request.Email, request.Phone)));
        }

        public ValidateLicenseResponse ValidateLicense(ValidateLicenseRequest request)
        {
            if (request == null)
            {
                throw new ArgumentException("Invalid ValidateLicenseRequest", nameof(request));
            }

            // Only the activation ID comes from the request, and the stored credentials are added
            // to it.
            return new ValidateLicenseResponse(Call(() => ag.ValidateLicense(m_AppID, m_Secret, m_Token, request.ActivationId)));

        }

        public GenerateLicenseResponse Generate(GenerateLicenseRequest request)
        {
            // The app ID and authorization token come from the request, not from stored state, the
            // enums are sent as ints, and DeviceID is computed when it is read here.
            return new GenerateLicenseResponse
            {
                LicenseKey = Call(() => ag.Generate(request.AppID, request.AuthorizationToken, 
                    (int)request.LicenseType, (int)request.ActivationBy, request.DeviceID))
            };
        }

        /// <summary>
        /// Makes a service call without the caller's synchronization context: under Mono, a
        /// synchronous call made on a WinForms thread otherwise waits forever for a reply that is
        /// posted back to that same, blocked thread.
        /// </summary>
        private static T Call<T>(Func<T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                // Runs in finally, so the caller's context is restored even when the call throws.
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
