/*
 * Validates and activates the product licence against a remote licensing service, keeping the
 * latest validation response in one shared cache entry so callers do not hit the server on every
 * check. GetValidateLicenseResponse is the read path: it returns the cached response or, when none
 * is cached or a refresh is forced, authenticates a client, validates the activation ID stored in
 * the current user's registry and caches the result. ActivateLicense is the write path: it
 * activates a key with the user's details, validates the activation key the server returns,
 * replaces the cache entry and stores the user details, activation ID and dates in the registry,
 * reporting each outcome in a message box. StartCacheTimer schedules repeated forced refreshes of
 * that cache entry, and the remaining members classify responses and turn error codes into
 * user-facing text.
 */
using LanmeRix.Common.Helpers;
using LanmeRix.Licensing.Client;
using LanmeRix.Common;

using System;
using System.Timers;
using System.Linq;

namespace SELVARIA.Shell.SP.SPContextMenu.Helpers
{
    internal class AGLicenseHelper
    {
        /// <summary>
        /// A single timer shared by the whole process, so however many callers start it there is
        /// one refresh schedule.
        /// </summary>
        private static readonly System.Timers.Timer m_CacheRefreshTimer = new System.Timers.Timer();

        /// <summary>
        /// Cache-aside lookup: a cached response is returned as is, otherwise the server is asked
        /// and the answer is cached before being returned. Passing true skips the cached value and
        /// always makes a server round trip, which is how the refresh timer keeps the entry
        /// current.
        /// </summary>
        internal static ValidateLicenseResponse GetValidateLicenseResponse(bool forceNew = false)
        {
            SharpShellHelper.Debug("License Validation Check - Starting");
            SharpShellHelper.Debug("License Validation Check - Checking Cache for a ValidateLicenseResponse");
            //first see if we have a licenese request stored in the CACHE
            ValidateLicenseResponse valResponse = CacheLayer.Get<ValidateLicenseResponse>(ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE);


            
            //if no ValidateLicenseResponse was found, or a new one is forced, then get one and 
            //put in the cache
            if (valResponse == null || forceNew == true)
            {

                SharpShellHelper.Debug("License Validation Check -  ValidateLicenseResponse NOT found in cache");

                #region get the ValidateLicenseResponse from the server
                SharpShellHelper.Debug("License Validation Check -  AGLicensing Client Creation");
                // A fresh client is built on every cache miss, and it must be authenticated before
                // ValidateLicense is called on it.
                AGLicensingClient client = new AGLicensingClient(ShellSettings.GetLicensingUrl());
                SharpShellHelper.Debug("License Validation Check -  AGLicensing Client Creation Complete");

                SharpShellHelper.Debug("License Validation Check -  Authenicating against AGLicensing Client");
                client.Authenticate(new AuthenticationRequest() { AppId = ShellSettings.AGLicensing_ApiKey, Secret = ShellSettings.AGLicensing_ApiSecret });
                SharpShellHelper.Debug("License Validation Check -  Authenicating against AGLicensing Client Complete");

                // An empty registry value means no activation has been recorded yet and maps to
                // Guid.Empty, so the server is asked about an empty ID. Any other value is parsed
                // by the Guid constructor, which throws FormatException if the stored text is not
                // a GUID.
                Guid activationId = RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_ActivationId) == string.Empty ? Guid.Empty : new Guid(RegHelper.ReadRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_ActivationId));
                ValidateLicenseRequest valRequest = new ValidateLicenseRequest() { ActivationId = activationId };

                SharpShellHelper.Debug("License Validation Check - Submitting ValidateLicenseRequest to validation Cache");

                valResponse = client.ValidateLicense(valRequest);

                SharpShellHelper.Debug("License Validation Check - ValidateLicenseResponse received back");
                #endregion

                SharpShellHelper.Debug("License Validation Check - Updating ValidateLicenseResponse Cache");


                // In the forced path an entry may already exist, so it is removed before the new
                // response is added. In the unforced path Get returned null, so nothing needs
                // removing.
                if (forceNew)
                {
                    SharpShellHelper.Debug("License Validation forceNew - Removing Cached LicenseResposne");
                    CacheLayer.Remove(ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE);
                }

                CacheLayer.Add(valResponse, ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE, true);

                SharpShellHelper.Debug("License Validation Check - Cache Updated");
            }
            else
            {
                SharpShellHelper.Debug("License Validation Check - ValidateLicenseResponse found in cache");
                SharpShellHelper.Debug("License Validation Check - Returning ValidateLicenseResponse which was found in cache");
            }

            SharpShellHelper.Debug("License Validation Check - Exiting");
            return valResponse;
        }
 
        /// <summary>
        /// Activation runs in a fixed order: authenticate, activate, validate with the returned
        /// activation key, replace the cache, write user details to the registry, check for expiry,
        /// and only then record the activation ID and licence dates. Any exception is logged and
        /// rethrown to the caller.
        /// </summary>
        internal static void ActivateLicense(string inlicenseKey, string firstname, string lastname, string company, string email, string phonenumber)
        {
            SharpShellHelper.Debug("Activate License - Attemping to Activate License");
            try
            {
                string licenseKey;
                Guid apiKey, apiSecret;

                Guid emptyGuid = Guid.Empty;
                // Defaults to the empty GUID in text form, so the parse below still succeeds when
                // no key is supplied. A supplied key that is not a valid GUID makes new Guid
                // throw, which lands in the catch block.
                licenseKey = emptyGuid.ToString();

                apiKey = ShellSettings.AGLicensing_ApiKey;
                apiSecret = ShellSettings.AGLicensing_ApiSecret;

                if (!string.IsNullOrEmpty(inlicenseKey))
                {
                    SharpShellHelper.Debug($"Activate License - License key supplied");
                    licenseKey = inlicenseKey;
                }


                SharpShellHelper.Debug($"Activate License - Talking to AGRL - Client");
                //we are going to talkto the LanmeRix Registration and Licensing (AGRL) server
                AGLicensingClient client = new AGLicensingClient(ShellSettings.GetLicensingUrl());

                SharpShellHelper.Debug($"Activate License - Talking to AGRL - Auth");
                //set the Client Auth values
                client.Authenticate(new AuthenticationRequest() { AppId = apiKey, Secret = apiSecret });

                var activationRequest = new ActivateLicenseRequest()
                {
                    LicenseKey = new Guid(licenseKey),
                    Firstname = firstname,
                    Lastname = lastname,
                    Company = company,
                    Email = email,
                    Phone = phonenumber
                };

                SharpShellHelper.Debug($"Activate License - Talking to AGRL - Activate");
                //talk to the AGRL server to register and attempt an activition based on the License Key and User info
                ActivateLicenseResponse activateLicResponse = client.ActivateLicense(activationRequest);


                //if the ActivateLicenseResponse is not valid, then give feedback
                if (activateLicResponse.IsValid == false)
                {
                    ShowAnyErrors(activateLicResponse);
                    // A failed activation leaves the cache and the registry untouched.
                    return;
                }

                //we need the actvation key so we can do the version request
                Guid activationKey = activateLicResponse.ActivationKey;
                //now we need to fetch the details of the license
                SharpShellHelper.Debug($"Activate License - Fetching ValidateLicenseResponse from server");
                // Validation uses the activation key just issued by the server, not the one held
                // in the registry, because the registry is not updated until further down.
                ValidateLicenseResponse valLicResponse =  client.ValidateLicense(new ValidateLicenseRequest() { ActivationId = activationKey });

                //update the cache with our license details so we aren't hitting the server all the time
                bool trialLicense = IsFullLicense(valLicResponse);
                string licenseType = trialLicense ? "Full" : "Trial";

                SharpShellHelper.Debug("Activate License - Updating ValidateLicenseResponse Cache");
                // Replacing the entry means later calls to GetValidateLicenseResponse return this
                // response without contacting the server.
                CacheLayer.Remove(ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE);
                CacheLayer.Add(valLicResponse, ShellSettings.CACHE_KEY_VALIDATE_LIC_RESPONE, true);


                #region user registry
                // The user's details are stored before the expiry check, so they are kept even
                // when the method returns early because the licence has expired.
                RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_FirstName, firstname, Microsoft.Win32.RegistryValueKind.String);
                RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_LastName, lastname, Microsoft.Win32.RegistryValueKind.String);
                RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_Company, company, Microsoft.Win32.RegistryValueKind.String);
                RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_Email, email, Microsoft.Win32.RegistryValueKind.String);
                RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_PhoneNumber, phonenumber, Microsoft.Win32.RegistryValueKind.String);
                #endregion

                // TimeSpan.Days truncates toward zero: an expiry 10 days and 20 hours away gives
                // 10, and a date already past gives zero or a negative number.
                int daysRemaining = (valLicResponse.ExpireyDate - DateTime.Now).Days;
                //check to see if the license has expired
                if (HasLicenseExpired(valLicResponse))
                {
                    DateTime EndDate = valLicResponse.ExpireyDate.ToLocalTime();
                    System.Windows.Forms.MessageBox.Show(string.Format(ResourceStrings.MSG_EXPIRE_ON_MSG, EndDate.ToString("d")),
                        ResourceStrings.STRING_PRODUCTNAME,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);

                    SharpShellHelper.Debug($"Activate License - {licenseType} License expired on { EndDate.ToString("d") }");
                    return;
                }


                #region license activation successfull then record to user registery
                // Either a valid flag or an empty error list is enough to treat the activation as
                // accepted.
                if (valLicResponse.IsValid == true || valLicResponse.Errors.Any() == false)
                {
                    DateTime licenceStartDate = valLicResponse.ActivationDate.ToLocalTime();
                    DateTime licenceEndDate = valLicResponse.ExpireyDate.ToLocalTime();
                    //if we are here then the License was accepted, so store it in the registry
                    RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_ActivationId, activationKey, Microsoft.Win32.RegistryValueKind.String);
                    // ToBinary packs the DateTime, including its Kind, into a long that fits the
                    // QWord value; reading it back requires DateTime.FromBinary.
                    RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_StartDate, licenceStartDate.ToBinary(), Microsoft.Win32.RegistryValueKind.QWord);
                    RegHelper.WriteRegistry_CurrentUser(ShellSettings.RegParentKey, ShellSettings.Regkey_EndDate, licenceEndDate.ToBinary(), Microsoft.Win32.RegistryValueKind.QWord);

                    // The flag taken from IsFullLicense chooses between the plain activated
                    // message and the trial message, which is formatted with the local end date
                    // and daysRemaining.
                    if (trialLicense)
                    {
                        System.Windows.Forms.MessageBox.Show(ResourceStrings.MSG_LICENSEACTIVATED, ResourceStrings.MSG_THANKYOU, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(ResourceStrings.MSG_TRIALACTIVATEDMSG, licenceEndDate, daysRemaining), ResourceStrings.STRING_TRIALLICENSE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    SharpShellHelper.Debug($"Activate License - {licenseType} License successfully activated");
                    SharpShellHelper.Debug($"Activate License - ActivationID: {activationKey}, Start Date: {licenceStartDate}, End Date: {licenceEndDate}, Date Now: {DateTime.Now}");

                    return;
                }
                #endregion
                else
                {
                    // Reached when the response is invalid, has errors, and none of them is an
                    // expired or not-active code, since those already returned above.
                    SharpShellHelper.Error($"{licenseType} License could NOT be activated");
                    //error here if we got it
                    ShowAnyErrors(valLicResponse);

                }
            }
            catch (Exception ex)
            {
                SharpShellHelper.Error(ex.Message, ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }


        }

        internal static bool IsTrialLicense(ValidateLicenseResponse vr)
        {
            return (vr.LicenseType == AGLicenseTypes.Trial);
        }

        internal static bool IsFullLicense(ValidateLicenseResponse vr)
        {
            return (vr.LicenseType == AGLicenseTypes.Full);
        }

        /// <summary>
        /// Only LicenseExpired and LicenseNotActive on an invalid response count, so an inactive
        /// licence is treated the same as an expired one.
        /// </summary>
        static bool HasLicenseExpired(ValidateLicenseResponse vr)
        {
            // Only error codes on an invalid response are checked; the expiry date itself is not
            // compared with the current time, so a valid response is never reported as expired.
            bool hasExpired = false;

            if (!vr.IsValid && vr.Errors != null)
            {
                hasExpired = vr.Errors.Any(x => x.Code == AGLicensingErrorCodes.LicenseExpired || x.Code == AGLicensingErrorCodes.LicenseNotActive);
            }


            return hasExpired;
        }

        /// <summary>
        /// Show any errors received back in the vr object - from AGRL Server
        /// </summary>
        /// <param name="vr"></param>
        internal static void ShowAnyErrors(ValidateLicenseResponse vr)
        {
            // A null error list shows nothing; otherwise each error gets its own modal message
            // box, so several errors mean several dialogs in a row.
            if (vr.Errors != null)
            {
                foreach (LicenseValidationError err in vr.Errors)
                {
                    var errorCode = err.Code;

                    string message = $"Error Code:{err.Code} Message: {GetErrorMessage(errorCode)}";
                    SharpShellHelper.Log(message);
                    System.Windows.Forms.MessageBox.Show(message, ResourceStrings.TITLE_LICENSEVALIDATIONERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            }
        }

        /// <summary>
        /// Same handling as the validation overload, applied to the errors of an activation
        /// response.
        /// </summary>
        internal static void ShowAnyErrors(ActivateLicenseResponse lr)
        {
            if (lr.Errors != null)
            {
                foreach (LicenseActivationError err in lr.Errors)
                {
                    var errorCode = err.Code;

                    string message = $"Error Code:{err.Code} Message: {GetErrorMessage(errorCode)}";
                    SharpShellHelper.Log(message);
                    System.Windows.Forms.MessageBox.Show(message, ResourceStrings.TITLE_LICENSEVALIDATIONERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            }
        }

        /// <summary>
        /// May contact the server if nothing is cached. Returns true only when a response exists,
        /// is flagged valid and carries no errors; a null response gives false.
        /// </summary>
        internal static bool IsValidateLicenseResponse()
        {
            bool toreturn = false;
            ValidateLicenseResponse vr = AGLicenseHelper.GetValidateLicenseResponse();
            if (vr != null)
            {
                toreturn = vr.IsValid && vr.Errors.Any() == false;
            }
            return toreturn;
        }

        /// <summary>
        /// Get the correct message based on SELVARIA
        /// </summary>
        /// <param name="Code">Error Code</param>
        static string GetErrorMessage(AGLicensingErrorCodes Code)
        {
            // Each listed code maps to fixed English text, and any code without a case falls
            // through to the generic unknown-error message.
            string returnStr;

            switch (Code)
            {
                case AGLicensingErrorCodes.LicenseNotActive:
                    returnStr = "This license does not appear to be currently active, please contact LanmeRix";
                    break;
                case AGLicensingErrorCodes.LicenseNotFound:
                    returnStr = "The supplied license was not found, please contact LanmeRix";
                    break;
                case AGLicensingErrorCodes.InvalidDeviceId:
                    returnStr = "The supplied Device ID is invalid or does not match license record, please contact LanmeRix.";
                    break;
                case AGLicensingErrorCodes.LicenseExpired:
                    returnStr = "Your License has expired, to purcahse a full license, please contact LanmeRix.";
                    break;
                case AGLicensingErrorCodes.ActivationLimitExceeded:
                    returnStr = "Your Activation Limit has been exceeded, if you believe this to be an error or you wish to reset your activation limit, please contact LanmeRix.";
                    break;
                case AGLicensingErrorCodes.InvalidAuthentication:
                    returnStr = "We were unable to perform the nessacary application authentication, please contact LanmeRix";
                    break;
                case AGLicensingErrorCodes.InvalidActivationID:
                    returnStr = "Your Activation ID appears to be invalid, please contact LanmeRix";
                    break;
                case AGLicensingErrorCodes.InvalidToken:
                    returnStr = "The authentication token appears to be invalid, please contact LanmeRix";
                    break;
                case AGLicensingErrorCodes.InvalidRegistrationDetails:
                    returnStr = "One or more of your registration details was invalid, please re-enter youre details are try again.";
                    break;
                default:
                    returnStr = "An Unknown Error has occurred, please contact LanmeRix.";
                    break;
            }

            return returnStr;

        }

        /// <summary>
        /// The Enabled check stops a second call from adding another Elapsed handler or restarting
        /// the timer while it runs. Interval is in milliseconds, and AutoReset makes the refresh
        /// repeat until the timer is stopped.
        /// </summary>
        internal static void StartCacheTimer()
        {
            //license check timer
            if (!m_CacheRefreshTimer.Enabled)
            {
                m_CacheRefreshTimer.Interval = ShellSettings.AGLicensing_CacheRefreshTimerInterval;
                m_CacheRefreshTimer.Elapsed += M_CacheRefreshTimer_Elapsed;
                m_CacheRefreshTimer.AutoReset = true;
                SharpShellHelper.Debug("Starting License Check Timer");
                m_CacheRefreshTimer.Start();
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so this refresh runs off the UI thread and can overlap other calls that read the
        /// same cache entry.
        /// </summary>
        private static void M_CacheRefreshTimer_Elapsed(System.Object sender, ElapsedEventArgs e)
        {
            SharpShellHelper.Debug("License Check Timer - Entering Cache Timer Refresh");
            //Force a Dirty read which will makes sure we are obtianing the latest license responses
            GetValidateLicenseResponse(true);
            SharpShellHelper.Debug("Exiting Cache Timer Refresh");
        }
    }



}
