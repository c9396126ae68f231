/*
 * Declares the data shapes used with the REST service: user authorization details, device and
 * version information, product entries, push-related messages, and the request descriptors read by
 * AzureHttpClient and AzureHttpClientV2. Most are plain property bags. DeviceData computes three
 * of its values live from the Android telephony helper and Preferences, and WebAPIPostData turns
 * its enums into the strings that HttpPostAsync sets on the request. AppCommunicationTokens groups
 * device, authorization and version data with a property id and a first-run flag.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ElbeNo.Android;

namespace ElbeNo.Shared
{
    /// <summary>
    /// Every string starts non-null: the text fields as "" and the five point fields as "0", so a
    /// fresh instance reads as zero points rather than null.
    /// </summary>
    public class AuthorizationData
    {
        public string UserName { get; set; } = "";
        public string UserId { get; set; } = "";
        public string PlayerId { get; set; } = "";
        public string Tier { get; set; } = "";
        public string HostId { get; set; } = "";
        public string Points { get; set; } = "0";
        public string Points2 { get; set; } = "0";
        public string Points3 { get; set; } = "0";
        public string Points4 { get; set; } = "0";
        public string Points5 { get; set; } = "0";
        public string VAR1 { get; set; } = "";
        public string VAR2 { get; set; } = "";
        public string VAR3 { get; set; } = "";
        public string VAR4 { get; set; } = "";
        public string VAR5 { get; set; } = "";
        public string VAR6 { get; set; } = "";
        public string VAR7 { get; set; } = "";
        public string VAR8 { get; set; } = "";
        public string VAR9 { get; set; } = "";
        public string VAR10 { get; set; } = "";
        public string VAR11 { get; set; } = "";
        public string VAR12 { get; set; } = "";
        public string VAR13 { get; set; } = "";
        public string VAR14 { get; set; } = "";
        public string VAR15 { get; set; } = "";
        public string VAR16 { get; set; } = "";
        public string VAR17 { get; set; } = "";
        public string VAR18 { get; set; } = "";
        public string VAR19 { get; set; } = "";
        public string VAR20 { get; set; } = "";
        public string VAR21 { get; set; } = "";
        public string VAR22 { get; set; } = "";
        public string VAR23 { get; set; } = "";
        public string VAR24 { get; set; } = "";
        public string VAR25 { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string RoleName { get; set; } = "";
        public string access_token { get; set; } = "";
        public string refresh_token { get; set; } = "";
        public string SocialGamesSignature { get; set; } = "";
        public string SocialGamesTimestamp { get; set; } = "";
    }

    public class DeviceData
    {
        /// <summary>
        /// Read-only and recomputed on each get from the current activity context; nothing is
        /// stored, so that context must already be set.
        /// </summary>
        public string deviceId {
            get { return ElbeNo.Android.Telephony.TelephonyId(ElbeNo.Android.MainActivitySettings.activityContext); }
        }

        public string registrationId { get; set; }
        public string pnsHandle { get; set; }

        /// <summary>
        /// appName and bridgeCommunicationVersion are both read from Preferences on each access and
        /// have no setter.
        /// </summary>
        public string appName {
            get { return Preferences.XamarinAppName; }
        }

        public bool pushEnabled { get; set; }
        public int privacyPolicyVersion { get; set; }

        public int bridgeCommunicationVersion
        {
            get { return Preferences.BridgeCommunicationVersion; }
        }
    }

    public class NewVersionData
    {
        public bool newDownloadAvailable    { get; set; }
        public bool newMandatoryVersionAvailable { get; set; }
        public string downloadUrl           { get; set; }
        public bool newPrivacyPolicyAvailable { get; set; }
        public string privacyPolicyUrl      { get; set; }
        public string termsAndConditionsUrl { get; set; }
        public int privacyPolicyVersion     { get; set; }
        public bool socialGamesToggle       { get; set; }
    }

    public class ProductCatalog
    {
        public string ProductId { get; set; }
        public string ProductPrice { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
    }

    /// <summary>
    /// Groups three push-related shapes as nested classes; Platform is carried as a plain int.
    /// </summary>
    public static class OBDELIAAzurePush
    {
        public class DeviceRegistration {
            public string UserId { get; set; }
            public string PNSHandle { get; set; }
            public string DeviceId { get; set; }
            public int Platform { get; set; }
            public string RegistrationId { get; set; }
            public string DeviceDescription { get; set; }
            public string AppVersion { get; set; }
        }
        public class PushReceived {
            public string pmid { get; set; }
            public bool redirectToOffers { get; set; }
        }
        public class AzureHubRegistration {
            public string RegistrationId { get; set; }
        }
    }

    public class AppCommunicationTokens
    {
        /// <summary>
        /// Defaults to "1". AzureHttpClient.PostAsync sends
        /// Preferences.appCommunicationTokens.propertyId as the PropertyId header for the
        /// notification endpoints.
        /// </summary>
        private string m_propertyId = "1";
        public string propertyId {
            get { return this.m_propertyId; }
            set { this.m_propertyId = value; }
        }
        /// <summary>
        /// Starts true for a new instance and changes only when a caller sets it.
        /// </summary>
        private bool m_isFirstRun = true;
        public bool isFirstRun {
            get { return this.m_isFirstRun; }
            set { this.m_isFirstRun = value; }
        }
        public bool touchIdEnabled { get; set; }

        /// <summary>
        /// These three stay null until assigned.
        /// </summary>
        public DeviceData device { get; set; }
        public AuthorizationData authData { get; set; }
        public NewVersionData newVersionData { get; set; }
    }

    public class HttpPostData {
        /// <summary>
        /// Chooses the relative path in AzureHttpClient.PostAsync.
        /// </summary>
        public Endpoint endpoint { get; set; }
        /// <summary>
        /// JObject makes PostAsync return the reply text; Nothing or any other value makes it
        /// return null.
        /// </summary>
        public ReturnObject returnObj;
        public string token = "";
        /// <summary>
        /// Defaults to an empty JSON object, so a request with no body set posts "{}".
        /// </summary>
        public string json = "{}";
    }

    class WebAPIPostData {
        /// <summary>
        /// Defaults to false, so only requests that set it send the bearer token, and the token
        /// request itself leaves it off.
        /// </summary>
        public bool UseAccessToken { get; set; }
        public ContentType ContentType { get; set; }
        /// <summary>
        /// Only application_json maps to "application/json"; every other ContentType value gives
        /// the form-encoded type.
        /// </summary>
        public string ContentTypeAsString
        {
            get {
                if (this.ContentType == ContentType.application_json)
                {
                    return "application/json";
                }
                else
                {
                    return "application/x-www-form-urlencoded";
                }
            }
        }
        public RequestMethod RequestMethod { get; set; }
        /// <summary>
        /// POST gives "POST", and every other RequestMethod value gives "GET".
        /// </summary>
        public string RequestMethodAsString
        {
            get
            {
                if (this.RequestMethod == RequestMethod.POST)
                {
                    return "POST";
                }
                else
                {
                    return "GET";
                }
            }
        }
        /// <summary>
        /// HttpPostAsync clears this after a 401, which allows one retry for each instance.
        /// </summary>
        public bool IsFirstPostAttempt { get; set; } = true;

        /// <summary>
        /// Appended as-is to the base address, so it carries its own leading slash, as in "/token".
        /// </summary>
        public string Endpoint { get; set; } = "";
        public string RequestBody { get; set; } = "";
    }
}
