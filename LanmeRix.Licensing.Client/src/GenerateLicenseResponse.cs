/*
 * Holds the license key returned by the service's Generate call.
 */
using System;

namespace LanmeRix.Licensing.Client
{
    public class GenerateLicenseResponse
    {
        public Guid LicenseKey { get; set; }
    }
}
