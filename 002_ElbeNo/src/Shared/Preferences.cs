/*
 * Keeps the app's shared state in memory and in the private Android shared-preferences file
 * "RunningAssistant.preferences". LoadPreferences must run first: it rebuilds
 * appCommunicationTokens from the stored keys and, when the network is up, blocks while the server
 * settings for version, privacy policy and terms are fetched into newVersionData, then starts
 * Google Analytics. The Save, Clear, Update and Agree methods each change one slice of
 * appCommunicationTokens and write the matching keys, so writers and LoadPreferences must share
 * the same key names. The class also exposes the package's version name, version code and label,
 * and forwards page, event and exception tracking to GAService.
 */
using System;
using Android.App;
using Android.Content;
using Http= System.Net.Http;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

using ElbeNo.Android;

namespace ElbeNo.Shared {
	public class Preferences {
		/// <summary>
		/// appCommunicationTokens stays null until LoadPreferences assigns it, so every other
		/// method here that touches it needs LoadPreferences to have run.
		/// </summary>
		public static AppCommunicationTokens appCommunicationTokens { get; set; }

		/// <summary>
		/// webversion and IsNewWebVersionAvailable are plain static values backed by m_webversion
		/// (starting at 1) and m_isNewWebVersionAvailable (starting false); nothing in this class
		/// persists them.
		/// </summary>
		public static int webversion { get { return m_webversion; } set { m_webversion = value; } }
		public static bool IsNewWebVersionAvailable { get { return m_isNewWebVersionAvailable; } set { m_isNewWebVersionAvailable = value; } }

		//shared
		public Preferences() { }
		/// <summary>
		/// All preference access goes through MainActivitySettings.activityContext, so that context
		/// must be set before any Save, Clear or Load call.
		/// </summary>
		static Context context { get { return MainActivitySettings.activityContext; } }

		/// <summary>
		/// Each read asks the PackageManager again for this package's info; nothing here caches the
		/// result.
		/// </summary>
		public static string XamarinAppVersionDescription {
			get {
                return MainActivitySettings.activityContext.PackageManager.GetPackageInfo(MainActivitySettings.activityContext.PackageName, 0).VersionName;
			}
		}
		/// <summary>
		/// The version code is the integer compared against the server's minimum and current
		/// versions in GetNewVersionAvailableInfoAsync, and WebViewHtml injects it into the web
		/// page.
		/// </summary>
		public static int XamarinAppVersionCode {
			get {
                return MainActivitySettings.activityContext.PackageManager.GetPackageInfo(MainActivitySettings.activityContext.PackageName, 0).VersionCode;
			}
		}
		/// <summary>
		/// Returns the application label taken from the same package info.
		/// </summary>
		public static string XamarinAppName {
			get {
                var appInfo = MainActivitySettings.activityContext.PackageManager.GetPackageInfo(MainActivitySettings.activityContext.PackageName, 0); 
                return MainActivitySettings.activityContext.PackageManager.GetApplicationLabel(appInfo.ApplicationInfo);
			}
		}

		public static int BridgeCommunicationVersion = 3;
        private static int m_webversion = 1;

        private static bool m_isNewWebVersionAvailable = false;

        /// <summary>
        /// Updates the in-memory property id first and then stores it under PropertyId;
        /// LoadPreferences falls back to "1" when the key is missing.
        /// </summary>
        public static void SaveDefaultProperty(string propertyId)
        {
            appCommunicationTokens.propertyId = propertyId;

            // Every method uses the same file name and private mode; a different name would read
            // and write a separate store.
            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();

            editor.PutString("PropertyId", propertyId);

            // Commit writes synchronously; edits that are never committed or applied are
            // discarded.
            editor.Commit();

        }

        /// <summary>
        /// Marks the first run as done in memory and in storage; LoadPreferences reads isFirstRun
        /// with a default of true, so a missing key counts as a first run.
        /// </summary>
        public static void UpdateIsFirstRun()
        {
            appCommunicationTokens.isFirstRun = false;

            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();

            editor.PutBoolean("isFirstRun", false);

            editor.Commit();
        }

        /// <summary>
        /// Replaces the in-memory authorization data with authData and writes each of its string
        /// fields under a key of the same name. This key list must stay in step with
        /// ClearAuthorizationData and LoadPreferences. A field added in one place but not the
        /// others is either lost on the next load or survives ClearAuthorizationData.
        /// </summary>
        public static void SaveAuthorizationData(AuthorizationData authData)
        {
            appCommunicationTokens.authData = authData;

            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();

            editor.PutString("UserName", authData.UserName);
            editor.PutString("UserId", authData.UserId);
            editor.PutString("PlayerId", authData.PlayerId);
            editor.PutString("Tier", authData.Tier);
            editor.PutString("HostId", authData.HostId);
            editor.PutString("Points", authData.Points);
            editor.PutString("Points2", authData.Points2);
            editor.PutString("Points3", authData.Points3);
            editor.PutString("Points4", authData.Points4);
            editor.PutString("Points5", authData.Points5);
            editor.PutString("VAR1", authData.VAR1);
            editor.PutString("VAR2", authData.VAR2);
            editor.PutString("VAR3", authData.VAR3);
            editor.PutString("VAR4", authData.VAR4);
            editor.PutString("VAR5", authData.VAR5);
            editor.PutString("VAR6", authData.VAR6);
            editor.PutString("VAR7", authData.VAR7);
            editor.PutString("VAR8", authData.VAR8);
            editor.PutString("VAR9", authData.VAR9);
            editor.PutString("VAR10", authData.VAR10);
            editor.PutString("VAR11", authData.VAR11);
            editor.PutString("VAR12", authData.VAR12);
            editor.PutString("VAR13", authData.VAR13);
            editor.PutString("VAR14", authData.VAR14);
            editor.PutString("VAR15", authData.VAR15);
            editor.PutString("VAR16", authData.VAR16);
            editor.PutString("VAR17", authData.VAR17);
            editor.PutString("VAR18", authData.VAR18);
            editor.PutString("VAR19", authData.VAR19);
            editor.PutString("VAR20", authData.VAR20);
            editor.PutString("VAR21", authData.VAR21);
            editor.PutString("VAR22", authData.VAR22);
            editor.PutString("VAR23", authData.VAR23);
            editor.PutString("VAR24", authData.VAR24);
            editor.PutString("VAR25", authData.VAR25);
            editor.PutString("FirstName", authData.FirstName);
            editor.PutString("LastName", authData.LastName);
            editor.PutString("RoleName", authData.RoleName);
            // The access and refresh tokens go into the same preferences file as the other fields.
            editor.PutString("access_token", authData.access_token);
            editor.PutString("refresh_token", authData.refresh_token);
            editor.PutString("SocialGamesSignature", authData.SocialGamesSignature);
            editor.PutString("SocialGamesTimestamp", authData.SocialGamesTimestamp);
            editor.Commit();
        }

        /// <summary>
        /// Resets the in-memory authorization data to a fresh AuthorizationData and overwrites
        /// every stored auth key with an empty string rather than removing it. LoadPreferences
        /// reads empty and missing keys alike as "", so both cases end the same. Registration, push
        /// and policy keys are left untouched.
        /// </summary>
        public static void ClearAuthorizationData()
        {
            appCommunicationTokens.authData = new AuthorizationData();

            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();

            editor.PutString("UserName", string.Empty);
            editor.PutString("UserId", string.Empty);
            editor.PutString("PlayerId", string.Empty);
            editor.PutString("Tier", string.Empty);
            editor.PutString("HostId", string.Empty);
            editor.PutString("Points", string.Empty);
            editor.PutString("Points2", string.Empty);
            editor.PutString("Points3", string.Empty);
            editor.PutString("Points4", string.Empty);
            editor.PutString("Points5", string.Empty);
            editor.PutString("VAR1", string.Empty);
            editor.PutString("VAR2", string.Empty);
            editor.PutString("VAR3", string.Empty);
            editor.PutString("VAR4", string.Empty);
            editor.PutString("VAR5", string.Empty);
            editor.PutString("VAR6", string.Empty);
            editor.PutString("VAR7", string.Empty);
            editor.PutString("VAR8", string.Empty);
            editor.PutString("VAR9", string.Empty);
            editor.PutString("VAR10", string.Empty);
            editor.PutString("VAR11", string.Empty);
            editor.PutString("VAR12", string.Empty);
            editor.PutString("VAR13", string.Empty);
            editor.PutString("VAR14", string.Empty);
            editor.PutString("VAR15", string.Empty);
            editor.PutString("VAR16", string.Empty);
            editor.PutString("VAR17", string.Empty);
            editor.PutString("VAR18", string.Empty);
            editor.PutString("VAR19", string.Empty);
            editor.PutString("VAR20", string.Empty);
            editor.PutString("VAR21", string.Empty);
            editor.PutString("VAR22", string.Empty);
            editor.PutString("VAR23", string.Empty);
            editor.PutString("VAR24", string.Empty);
            editor.PutString("VAR25", string.Empty);
            editor.PutString("FirstName", string.Empty);
            editor.PutString("LastName", string.Empty);
            editor.PutString("RoleName", string.Empty);
            editor.PutString("access_token", string.Empty);            
            editor.PutString("refresh_token", string.Empty);
            editor.PutString("SocialGamesSignature", string.Empty);
            editor.PutString("SocialGamesTimestamp", string.Empty);
            editor.Commit();
        }

		/// <summary>
		/// Replaces the whole in-memory DeviceData with the given handle and id and stores both.
		/// pushEnabled is derived from the id: "" or null means disabled, so the empty strings from
		/// SendUnRegistrationAsync turn push off, while a hub id from SendRegistrationAsync turns
		/// it on.
		/// </summary>
		public static void SaveRegistration(string registrationId, string pnsHandle) {
            var pushActive = !string.IsNullOrEmpty(registrationId);
            appCommunicationTokens.device = new DeviceData()
            {
                pnsHandle = pnsHandle,
                registrationId = registrationId,
                pushEnabled = pushActive
            };

            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();
            editor.PutString("registrationId", registrationId);
            editor.PutString("pnsHandle", pnsHandle);
            editor.PutBoolean("pushEnabled", pushActive);
            editor.Commit();
        }

        /// <summary>
        /// Stores the server's current policy version from newVersionData, which
        /// GetNewVersionAvailableInfoAsync fills, then clears the pending flag so CreateAsync and
        /// SendRegistrationAsync stop skipping. Example: stored 2 and server 3 give a pending flag;
        /// after this call 3 is stored, and the next online LoadPreferences finds 3 &lt; 3 false.
        /// </summary>
        public static void AgreeToLatestPrivacyPolicy() {
            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();
            editor.PutInt("privacyPolicyVersion", appCommunicationTokens.newVersionData.privacyPolicyVersion);
            editor.Commit();
            appCommunicationTokens.newVersionData.newPrivacyPolicyAvailable = false;
        }

        /// <summary>
        /// Stores the flag before updating memory, then logs the new value; LoadPreferences
        /// defaults it to false.
        /// </summary>
        public static void SaveTouchIdEnabled(bool touchIdEnabled) {
            var editor = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();
            editor.PutBoolean("touchIdEnabled", touchIdEnabled);
            editor.Commit();
            appCommunicationTokens.touchIdEnabled = touchIdEnabled;
            Console.WriteLine("Setting new TouchID Enabled: " + appCommunicationTokens.touchIdEnabled.ToString());
        }

		/// <summary>
		/// Rebuilds appCommunicationTokens from scratch. Each key is read with a default: "" for
		/// most strings, "1" for PropertyId, true for isFirstRun and pushEnabled, false for
		/// touchIdEnabled and 0 for privacyPolicyVersion. Each value is copied into the new objects
		/// and also queued back onto the editor, strings only when non-empty and booleans and ints
		/// always, so the first load writes those defaults into the file.
		/// </summary>
		public static void LoadPreferences() {
            // The previous tokens, including any newVersionData, are replaced here; newVersionData
            // is refilled only when the network check below succeeds.
            appCommunicationTokens = new AppCommunicationTokens();
            var authData = new AuthorizationData();
            var deviceData = new DeviceData();
            
            var prefs = Preferences.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private);
            // The editor collects the write-backs during the reads and is committed once near the
            // end.
            var editor = prefs.Edit();


            //SharedRoomControl
            string PropIdValue = prefs.GetString("PropertyId", "1");
            // PropertyId defaults to "1" when it was never saved, and because that is non-empty it
            // is written back, so the first load stores "1".
            appCommunicationTokens.propertyId = PropIdValue;
            if (!string.IsNullOrEmpty(PropIdValue)) {
                editor.PutString("PropertyId", PropIdValue);
            }

            Boolean FirstRunValue = prefs.GetBoolean("isFirstRun", true);
            appCommunicationTokens.isFirstRun = FirstRunValue;
            editor.PutBoolean("isFirstRun", FirstRunValue);

            Boolean TouchIdEnabledValue = prefs.GetBoolean("touchIdEnabled", false);
            appCommunicationTokens.touchIdEnabled = TouchIdEnabledValue;
            editor.PutBoolean("touchIdEnabled", TouchIdEnabledValue);


            //Xamarin In-House App
            string UserNameValue = prefs.GetString("UserName", "");
            // Each auth field follows the same pattern: read with "" as the default, assign to
            // authData, and queue a write-back only when non-empty. A field missing from this list
            // is never restored, even if SaveAuthorizationData stored it.
            authData.UserName = UserNameValue;
            if (!string.IsNullOrEmpty(UserNameValue)) {
                editor.PutString("UserName", UserNameValue);
            }

            string UserIdValue = prefs.GetString("UserId", "");
            authData.UserId = UserIdValue;
			if (!string.IsNullOrEmpty(UserIdValue)) {
                editor.PutString("UserId", UserIdValue);
			}

            string PlayerIdValue = prefs.GetString("PlayerId", "");
            authData.PlayerId = PlayerIdValue;
            if (!string.IsNullOrEmpty(PlayerIdValue)) {
                editor.PutString("PlayerId", PlayerIdValue);
            }

            string TierValue = prefs.GetString("Tier", "");
            authData.Tier = TierValue;
            if (!string.IsNullOrEmpty(TierValue)) {
                editor.PutString("Tier", TierValue);
            }

            string HostIdValue = prefs.GetString("HostId", "");
            authData.HostId = HostIdValue;
            if (!string.IsNullOrEmpty(HostIdValue)) {
                editor.PutString("HostId", HostIdValue);
            }

            string PointsValue = prefs.GetString("Points", "");
            authData.Points = PointsValue;
            if (!string.IsNullOrEmpty(PointsValue)) {
                editor.PutString("Points", PointsValue);
            }

            string Points2Value = prefs.GetString("Points2", "");
            authData.Points2 = Points2Value;
            if (!string.IsNullOrEmpty(Points2Value)) {
                editor.PutString("Points2", Points2Value);
            }

            string Points3Value = prefs.GetString("Points3", "");
            authData.Points3 = Points3Value;
            if (!string.IsNullOrEmpty(Points3Value)) {
                editor.PutString("Points3", Points3Value);
            }

            string Points4Value = prefs.GetString("Points4", "");
            authData.Points4 = Points4Value;
            if (!string.IsNullOrEmpty(Points4Value)) {
                editor.PutString("Points4", Points4Value);
            }

            string Points5Value = prefs.GetString("Points5", "");
            authData.Points5 = Points5Value;
            if (!string.IsNullOrEmpty(Points5Value)) {
                editor.PutString("Points5", Points5Value);
            }

            string VAR1Value = prefs.GetString("VAR1", "");
            authData.VAR1 = VAR1Value;
            if (!string.IsNullOrEmpty(VAR1Value)) {
                editor.PutString("VAR1", VAR1Value);
            }

            string VAR2Value = prefs.GetString("VAR2", "");
            authData.VAR2 = VAR2Value;
            if (!string.IsNullOrEmpty(VAR2Value)) {
                editor.PutString("VAR2", VAR2Value);
            }

            string VAR3Value = prefs.GetString("VAR3", "");
            authData.VAR3 = VAR3Value;
            if (!string.IsNullOrEmpty(VAR3Value)) {
                editor.PutString("VAR3", VAR3Value);
            }

            string VAR4Value = prefs.GetString("VAR4", "");
            authData.VAR4 = VAR4Value;
            if (!string.IsNullOrEmpty(VAR4Value)) {
                editor.PutString("VAR4", VAR4Value);
            }

            string VAR5Value = prefs.GetString("VAR5", "");
            authData.VAR5 = VAR5Value;
            if (!string.IsNullOrEmpty(VAR5Value)) {
                editor.PutString("VAR5", VAR5Value);
            }

            string VAR6Value = prefs.GetString("VAR6", "");
            authData.VAR6 = VAR6Value;
            if (!string.IsNullOrEmpty(VAR6Value)) {
                editor.PutString("VAR6", VAR6Value);
            }

            string VAR7Value = prefs.GetString("VAR7", "");
            authData.VAR7 = VAR7Value;
            if (!string.IsNullOrEmpty(VAR7Value)) {
                editor.PutString("VAR7", VAR7Value);
            }

            string VAR8Value = prefs.GetString("VAR8", "");
            authData.VAR8 = VAR8Value;
            if (!string.IsNullOrEmpty(VAR8Value)) {
                editor.PutString("VAR8", VAR8Value);
            }

            string VAR9Value = prefs.GetString("VAR9", "");
            authData.VAR9 = VAR9Value;
            if (!string.IsNullOrEmpty(VAR9Value)) {
                editor.PutString("VAR9", VAR9Value);
            }

            string VAR10Value = prefs.GetString("VAR10", "");
            authData.VAR10 = VAR10Value;
            if (!string.IsNullOrEmpty(VAR10Value)) {
                editor.PutString("VAR10", VAR10Value);
            }

            string VAR11Value = prefs.GetString("VAR11", "");
            authData.VAR11 = VAR11Value;
            if (!string.IsNullOrEmpty(VAR11Value)) {
                editor.PutString("VAR11", VAR11Value);
            }

            string VAR12Value = prefs.GetString("VAR12", "");
            authData.VAR12 = VAR12Value;
            if (!string.IsNullOrEmpty(VAR12Value)) {
                editor.PutString("VAR12", VAR12Value);
            }

            string VAR13Value = prefs.GetString("VAR13", "");
            authData.VAR13 = VAR13Value;
            if (!string.IsNullOrEmpty(VAR13Value)) {
                editor.PutString("VAR13", VAR13Value);
            }

            string VAR14Value = prefs.GetString("VAR14", "");
            authData.VAR14 = VAR14Value;
            if (!string.IsNullOrEmpty(VAR14Value)) {
                editor.PutString("VAR14", VAR14Value);
            }

            string VAR15Value = prefs.GetString("VAR15", "");
            authData.VAR15 = VAR15Value;
            if (!string.IsNullOrEmpty(VAR15Value)) {
                editor.PutString("VAR15", VAR15Value);
            }

            string VAR16Value = prefs.GetString("VAR16", "");
            authData.VAR16 = VAR16Value;
            if (!string.IsNullOrEmpty(VAR16Value)) {
                editor.PutString("VAR16", VAR16Value);
            }

            string VAR17Value = prefs.GetString("VAR17", "");
            authData.VAR17 = VAR17Value;
            if (!string.IsNullOrEmpty(VAR17Value)) {
                editor.PutString("VAR17", VAR17Value);
            }

            string VAR18Value = prefs.GetString("VAR18", "");
            authData.VAR18 = VAR18Value;
            if (!string.IsNullOrEmpty(VAR18Value)) {
                editor.PutString("VAR18", VAR18Value);
            }

            string VAR19Value = prefs.GetString("VAR19", "");
            authData.VAR19 = VAR19Value;
            if (!string.IsNullOrEmpty(VAR19Value)) {
                editor.PutString("VAR19", VAR19Value);
            }

            string VAR20Value = prefs.GetString("VAR20", "");
            authData.VAR20 = VAR20Value;
            if (!string.IsNullOrEmpty(VAR20Value)) {
                editor.PutString("VAR20", VAR20Value);
            }

            string VAR21Value = prefs.GetString("VAR21", "");
            authData.VAR21 = VAR21Value;
            if (!string.IsNullOrEmpty(VAR21Value)) {
                editor.PutString("VAR21", VAR21Value);
            }

            string VAR22Value = prefs.GetString("VAR22", "");
            authData.VAR22 = VAR22Value;
            if (!string.IsNullOrEmpty(VAR22Value)) {
                editor.PutString("VAR22", VAR22Value);
            }

            string VAR23Value = prefs.GetString("VAR23", "");
            authData.VAR23 = VAR23Value;
            if (!string.IsNullOrEmpty(VAR23Value)) {
                editor.PutString("VAR23", VAR23Value);
            }

            string VAR24Value = prefs.GetString("VAR24", "");
            authData.VAR24 = VAR24Value;
            if (!string.IsNullOrEmpty(VAR24Value)) {
                editor.PutString("VAR24", VAR24Value);
            }

            string VAR25Value = prefs.GetString("VAR25", "");
            authData.VAR25 = VAR25Value;
            if (!string.IsNullOrEmpty(VAR25Value)) {
                editor.PutString("VAR25", VAR25Value);
            }

            string FirstNameValue = prefs.GetString("FirstName", "");
            authData.FirstName = FirstNameValue;
            if (!string.IsNullOrEmpty(FirstNameValue)) {
                editor.PutString("FirstName", FirstNameValue);
            }

            string LastNameValue = prefs.GetString("LastName", "");
            authData.LastName = LastNameValue;
            if (!string.IsNullOrEmpty(LastNameValue)) {
                editor.PutString("LastName", LastNameValue);
            }

            string RoleNameValue = prefs.GetString("RoleName", "");
            authData.RoleName = RoleNameValue;
            if (!string.IsNullOrEmpty(RoleNameValue)) {
                editor.PutString("RoleName", RoleNameValue);
            }

            // An empty access token after loading means none was stored or ClearAuthorizationData
            // ran.
            string AccessTokenValue = prefs.GetString("access_token", "");
            authData.access_token = AccessTokenValue;
            if (!string.IsNullOrEmpty(AccessTokenValue)) {
                editor.PutString("access_token", AccessTokenValue);
            }

            string RefreshTokenValue = prefs.GetString("refresh_token", "");
            authData.refresh_token = RefreshTokenValue;
            if (!string.IsNullOrEmpty(RefreshTokenValue)) {
                editor.PutString("refresh_token", RefreshTokenValue);
            }



            // The registration id and handle go into deviceData, not authData; an empty
            // registration id here means no push registration was saved.
            string registrationIdValue = prefs.GetString("registrationId", "");
            deviceData.registrationId = registrationIdValue;
            if (!string.IsNullOrEmpty(registrationIdValue)) {
                editor.PutString("registrationId", registrationIdValue);
            }
            string pnsHandleValue = prefs.GetString("pnsHandle", "");
            deviceData.pnsHandle = pnsHandleValue;
            if (!string.IsNullOrEmpty(pnsHandleValue)) {
                editor.PutString("pnsHandle", pnsHandleValue);
            }
            // pushEnabled defaults to true when it was never saved; SaveRegistration later
            // recomputes it from the registration id.
            Boolean pushEnabledValue = prefs.GetBoolean("pushEnabled", true);
            deviceData.pushEnabled = pushEnabledValue;
            editor.PutBoolean("pushEnabled", pushEnabledValue);
            // The accepted privacy-policy version defaults to 0, so on a first load any server
            // version of 1 or more marks a new policy as available.
            int privacyPolicyVersionN = prefs.GetInt("privacyPolicyVersion", 0);
            deviceData.privacyPolicyVersion = privacyPolicyVersionN;
            editor.PutInt("privacyPolicyVersion", privacyPolicyVersionN);


            // The social-games signature and timestamp belong to authData even though they are
            // read after the device keys.
            string SocialGamesSignatureValue = prefs.GetString("SocialGamesSignature", "");
            authData.SocialGamesSignature = SocialGamesSignatureValue;
            if (!string.IsNullOrEmpty(SocialGamesSignatureValue))
            {
                editor.PutString("SocialGamesSignature", SocialGamesSignatureValue);
            }
            string SocialGamesTimestampValue = prefs.GetString("SocialGamesTimestamp", "");
            authData.SocialGamesTimestamp = SocialGamesTimestampValue;
            if (!string.IsNullOrEmpty(SocialGamesTimestampValue))
            {
                editor.PutString("SocialGamesTimestamp", SocialGamesTimestampValue);
            }
            

            // One Commit writes all the queued write-backs at once, before any network work
            // starts.
            editor.Commit();

            // authData and device are attached only now, and the device must be in place before
            // the version check below, which compares against
            // appCommunicationTokens.device.privacyPolicyVersion.
            appCommunicationTokens.authData = authData;
            appCommunicationTokens.device = deviceData;

            // Without a connection the server settings and the analytics start are skipped, so
            // newVersionData stays as AppCommunicationTokens created it.
            if (OBDELIAConnectivity.IsNetworkConencted())
            {
                // Task.Run runs the async lookups on the thread pool, and Wait blocks the caller
                // until all of them finish; any exception they throw surfaces here wrapped in an
                // AggregateException.
                Task x = Task.Run(() => GetNewVersionAvailableInfoAsync());
                x.Wait();

                //Initialize GoogleAnalytics Service
                GAService.GetGASInstance().Initialize_NativeGAS(REACH_CONFIG.GoogleAnalytics.Code, MainActivitySettings.activityContext);
            }
            
        }

        /// <summary>
        /// Queries the server settings one after another and stores the results in a new
        /// NewVersionData. Example: with version code 40, androidMinimumSupportVersion 42 and
        /// androidCurrentVersion 45, the download URL is fetched and both
        /// newMandatoryVersionAvailable and newDownloadAvailable are true. With code 45 neither
        /// flag is set and downloadUrl stays "".
        /// </summary>
        private static async Task GetNewVersionAvailableInfoAsync() {
            var minSupportVersionN = Convert.ToInt32(await AzureSqlStoredSetting.FindByKeyName("androidMinimumSupportVersion", SqlStoredSettingObjectType.INT));
            var latestAvailableVersionN = Convert.ToInt32(await AzureSqlStoredSetting.FindByKeyName("androidCurrentVersion", SqlStoredSettingObjectType.INT));
            var downloadUrl = "";
            // The download URL is fetched only when this build is below the minimum supported
            // version.
            if (XamarinAppVersionCode < minSupportVersionN) {
                downloadUrl = Convert.ToString(await AzureSqlStoredSetting.FindByKeyName("androidDownloadUrl", SqlStoredSettingObjectType.STRING));
            }




            // The privacy-policy version and URL lookups have no fallback, so an exception from
            // either ends the method before newVersionData is assigned.
            var privacyPolicyVersionN = Convert.ToInt32(await AzureSqlStoredSetting.FindByKeyName("androidPrivacyPolicyVersion", SqlStoredSettingObjectType.INT));
            var privacyPolicyUrl = Convert.ToString(await AzureSqlStoredSetting.FindByKeyName("androidPrivacyPolicyUrl", SqlStoredSettingObjectType.STRING));
            string termsAndConditionsUrl;
            // Only the terms link has a fallback: any exception from its lookup leaves "#".
            try {
                termsAndConditionsUrl = Convert.ToString(await AzureSqlStoredSetting.FindByKeyName("termsAndConditionsUrl", SqlStoredSettingObjectType.STRING));
            }
            catch {
                termsAndConditionsUrl = "#";
            }


            //Populate in-memory object and provide simple properties to use through the app.
            var newVersionData = new NewVersionData();
            newVersionData.downloadUrl = downloadUrl;
            newVersionData.newMandatoryVersionAvailable = XamarinAppVersionCode < minSupportVersionN;
            newVersionData.newDownloadAvailable = XamarinAppVersionCode < latestAvailableVersionN;
            newVersionData.privacyPolicyUrl = privacyPolicyUrl;
            newVersionData.termsAndConditionsUrl = termsAndConditionsUrl;


            // The social-games toggle is fetched only for social-games builds, and any exception
            // from the lookup sets it to false.
            if (REACH_CONFIG.isSocialGames) {
                try
                {
                    var sgToggle = Convert.ToBoolean(await AzureSqlStoredSetting.FindByKeyName("toggleButton_SG", SqlStoredSettingObjectType.BOOL));
                    newVersionData.socialGamesToggle = sgToggle;
                }
                catch
                {
                    var sgToggle = false;
                    newVersionData.socialGamesToggle = sgToggle;

                }
            }
            newVersionData.privacyPolicyVersion = privacyPolicyVersionN;
            // A new policy is pending when the version accepted on this device is below the
            // server's, for example stored 2 and server 3; equal or higher versions leave it
            // false.
            newVersionData.newPrivacyPolicyAvailable = appCommunicationTokens.device.privacyPolicyVersion < privacyPolicyVersionN;

            // newVersionData is published last, so readers never see a partly filled object from
            // this method.
            appCommunicationTokens.newVersionData = newVersionData;
        }


        /// <summary>
        /// Page tracking starts the analytics service itself when LoadPreferences skipped that
        /// step, as on a start without network.
        /// </summary>
        public static void trackPageAnalytics(string pagename){

            if (!GAService.GetGASInstance().IsInitialized)
            {
                GAService.GetGASInstance().Initialize_NativeGAS(REACH_CONFIG.GoogleAnalytics.Code, MainActivitySettings.activityContext);
            }

            
            GAService.GetGASInstance().Track_App_Page(pagename);
        
        }

        public static void trackEventAnalytics(string category, string eventname){
            
            // Only the exact, case-sensitive category names "Push", "Authorization" and "User" are
            // mapped; any other category is dropped without tracking.
            switch (category)
            {
                case "Push":
                    GAService.GetGASInstance().Track_App_Event(GAService.GAEventCategory.Push, eventname); 
                    break;
                    
                case "Authorization":
                    GAService.GetGASInstance().Track_App_Event(GAService.GAEventCategory.Authorization, eventname);
                    break;

                case "User":
                    GAService.GetGASInstance().Track_App_Event(GAService.GAEventCategory.User, eventname);
                    break;
                    
                default:
                    
                    break;
            }
        }

        /// <summary>
        /// Passes the exception text and the fatality flag straight to the analytics service;
        /// unlike page tracking, it does not initialize the service first.
        /// </summary>
        public static void trackExceptionAnalytics(string ex, bool isFatal){
            GAService.GetGASInstance().Track_App_Exception(ex, isFatal);
        }
	}
}
