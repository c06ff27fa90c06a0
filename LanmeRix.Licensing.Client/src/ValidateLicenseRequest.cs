/*
 * Identifies, by its ID, the activation that ValidateLicense checks.
 */
using System;

namespace LanmeRix.Licensing.Client
{
    public class ValidateLicenseRequest
    {
        public Guid ActivationId { get; set; }
    }
}
