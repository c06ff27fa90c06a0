/*
 * Holds the client-generated token from a successful Authenticate.
 */
using System;

namespace LanmeRix.Licensing.Client
{
    public class AuthenticationResponse
    {
        public Guid Token { get; set; }
    }
}
