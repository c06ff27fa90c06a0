/*
 * Defines the error codes that responses cast service integers into, and a helper that builds a
 * device ID from the processor ID and motherboard serial number.
 */
using DeviceId;
using System;
using System.Security.Cryptography;

namespace LanmeRix.Licensing.Client
{
    /// <summary>
    /// Responses cast service integers straight to these values, so each number must match the
    /// service's codes.
    /// </summary>
    public enum AGLicensingErrorCodes
    {
        LicenseNotActive = -2,
        LicenseNotFound = -1,
        Unknown = 0,
        InvalidDeviceId = 1,
        LicenseExpired = 2,
        ActivationLimitExceeded = 3,
        InvalidAuthentication = 4,
        InvalidActivationID = 5,
        InvalidToken = 6,
        InvalidRegistrationDetails = 7
    }
    internal static class DeviceIDHelper
    {
        internal static string GetDeviceID()
        {
            string returnValue = null;

            try
            {
                // Components are added only through OnWindows, and any exception from the builder
                // leaves the result null for callers.
                returnValue = new DeviceIdBuilder()
                .OnWindows(windows => windows
                    .AddProcessorId()
                    .AddMotherboardSerialNumber())
                .ToString();
            }
            catch (Exception e)
            {
            }

            return returnValue;
        }
    }
}
