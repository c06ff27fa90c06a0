/*
 * Holds the app ID and secret that Authenticate sends.
 */
using System;

namespace LanmeRix.Licensing.Client
{
    public class AuthenticationRequest
    {
        public Guid AppId { get; set; }
        public Guid Secret { get; set; }
    }
}
