/*
 * Each test starts the app on a fresh phone with its own REST service through AppOnPhone, drives
 * it with text commands (taps, pushes, bridge calls, network and location changes), and checks the
 * lines each command returns or the lines collected in the phone's and the REST service's logs.
 * Expected strings are compared verbatim, so any change in the app to a log format, event name or
 * JSON field order breaks them. Restart closes and relaunches the app on the same phone and REST
 * service, which the tests use to check what survives between launches.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DorriNex.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Log line written when the push receiver is registered; it appears at start and again on
        /// every resume.
        /// </summary>
        const string Receiver = "receiver: OBDELIAServiceReceiver registered for com.service.obdelia.GarraBex";
        /// <summary>
        /// Log line written when the app creates its Google tracker, used to see when that tracker
        /// comes into being.
        /// </summary>
        const string Tracker = "analytics: google tracker YOUR_GOOGLE_ANALYTICS_CODE";
        /// <summary>
        /// Push command reused by several tests; its pmid ends in 3a4b5c6d, the same eight hex
        /// digits the tests later use as the notification id.
        /// </summary>
        const string Hello = "push title=Hello msg=World OBDELIAExtra={\"pmid\":\"5f0c1d2e3a4b5c6d\"}";

        /// <summary>
        /// Builds the line the web view logs when it loads the app config; only the URL part
        /// changes between pages.
        /// </summary>
        static string Page(string url)
        {
            return "web: window.APP_CONFIG = { ENV: 'obdelia_production_dos_loki', PWD: 'WEB_API_PASSWORD_PLACEHOLDER', URL: '" + url + "', GUID: '1', VERSION: '1' };";
        }

        static string Prefs(AppOnPhone app)
        {
            // Runs the bridge call fresh each time and picks out its result line; Single throws if
            // the call logs no such line or more than one.
            return app.Run("js GetDevicePrefs").Single(l => l.StartsWith("js: GetDevicePrefs returned "));
        }

        static void Restart(AppOnPhone app)
        {
            // Back on the app's first page must leave it for the phone's home screen, which closes
            // the app, so the launch that follows is a real restart on the same phone data and
            // REST state.
            Assert.Contains("screen: home", app.Run("back"));
            app.Run("launch");
        }

        // Job 1
        [Fact]
        public void StartsWithTheServersSettingsOnTheHomePage()
        {
            using var app = new AppOnPhone();
            // Each of these six settings must be read from the server once at start, seen as a
            // GetSqlStoredSetting entry in the REST log.
            foreach (var key in new[] { "androidMinimumSupportVersion", "androidCurrentVersion", "androidPrivacyPolicyVersion", "androidPrivacyPolicyUrl", "termsAndConditionsUrl", "toggleButton_SG" })
                Assert.Contains(app.Rest.Log, l => l.StartsWith("GetSqlStoredSetting " + key + " "));
            Assert.Contains(Page("/tab/home"), app.Phone.Log);
            Assert.Contains(Receiver, app.Phone.Log);
            Assert.Contains(app.Phone.Log, l => l.StartsWith("analytics: firebase app_open {app_name=DorriNex, device_id="));
            Assert.Contains(Tracker, app.Phone.Log);
            // The whole newVersionData object is matched in one piece, so the field order the app
            // writes matters as much as the values.
            Assert.Contains("\"newVersionData\":{\"newDownloadAvailable\":true,\"newMandatoryVersionAvailable\":false,\"downloadUrl\":\"\",\"newPrivacyPolicyAvailable\":true,\"privacyPolicyUrl\":\"https://www.dorrinex.invalid/privacy\",\"termsAndConditionsUrl\":\"https://www.dorrinex.invalid/terms\",\"privacyPolicyVersion\":2,\"socialGamesToggle\":true}", Prefs(app));
        }

        /// <summary>
        /// Starts from a copy of data.json, changed before the REST service loads it, to check the
        /// fallbacks for missing settings.
        /// </summary>
        [Fact]
        public void MissingSettingsFallBackAndAnOldVersionGetsItsDownload()
        {
            using var app = new AppOnPhone(changeData: data =>
            {
                data["settings"]["androidMinimumSupportVersion"] = 5;
                // Parent of a setting's value is its JSON property, so removing the parent removes
                // the whole key from settings.
                data["settings"]["termsAndConditionsUrl"].Parent.Remove();
                data["settings"]["toggleButton_SG"].Parent.Remove();
            });
            // With the minimum raised to 5 the app is expected to flag a mandatory update and fill
            // downloadUrl with the store link, where the unchanged data gives false and an empty
            // URL.
            Assert.Contains("\"newMandatoryVersionAvailable\":true,\"downloadUrl\":\"https://play.google.com/store/apps/details?id=com.dorrinex.android\"", Prefs(app));
            // A missing terms URL falls back to "#" and a missing social games toggle to false;
            // Prefs runs the bridge call again, so both asserts read fresh output.
            Assert.Contains("\"termsAndConditionsUrl\":\"#\",\"privacyPolicyVersion\":2,\"socialGamesToggle\":false", Prefs(app));
        }

        [Fact]
        public void OfflineStartShowsNoConnectionUntilTryAgainSucceeds()
        {
            using var app = new AppOnPhone(online: false);
            // Started offline, the app must not call the server at all, so the REST log stays
            // empty.
            Assert.Empty(app.Rest.Log);
            Assert.Contains("view: no_connection_layout Visible", app.Phone.Log);
            // While the phone is still offline, trying again only shows a toast.
            Assert.Contains("toast: Sorry, try again.", app.Run("tap connBtnTryAgain"));
            app.Run("network on");
            var retry = app.Run("tap connBtnTryAgain");
            Assert.Contains(Tracker, retry);
            Assert.Contains("view: no_connection_layout Gone", retry);
            // After the retry succeeds its last output line must be the web view layout being
            // hidden, which pins the order of the retry's steps.
            Assert.Equal("view: web_view_layout Gone", retry.Last());
        }

        // Job 2
        [Fact]
        public void TappedPushOpensItsPageAndIsMarkedViewed()
        {
            using var app = new AppOnPhone();
            // Two pushes are received before either is opened, so opening must pick the right one
            // by its id and not just the latest.
            app.Run(Hello);
            app.Run("push title=Next msg=Later OBDELIAExtra={\"pmid\":\"5f0c1d2e3a4b5c6e\"}");
            // The notification id is the last eight hex digits of the pmid, and the page opened
            // carries the full pmid.
            Assert.Contains(Page("/tab/push/5f0c1d2e3a4b5c6e"), app.Run("open-notification 3a4b5c6e"));
            Assert.Contains(Page("/tab/push/5f0c1d2e3a4b5c6d"), app.Run("open-notification 3a4b5c6d"));
            // Opening the older push must report it viewed to the server, seen as an
            // UpdatePushViewed entry in the REST log ending in " -> 1".
            Assert.Contains(app.Rest.Log, l => l.StartsWith("UpdatePushViewed property 1 push 5f0c1d2e3a4b5c6d ") && l.EndsWith(" -> 1"));
        }

        [Fact]
        public void TappedOfferPushOpensTheOffers()
        {
            using var app = new AppOnPhone();
            // A redirectToOffers flag, sent as the string "true", sends the tap to the offers page
            // instead of the push page.
            app.Run("push title=Deal msg=Now OBDELIAExtra={\"pmid\":\"5f0c1d2e3a4b5c6e\",\"redirectToOffers\":\"true\"}");
            // The offers route gets "null" for its two middle parts and the pmid as its last.
            Assert.Contains(Page("/tab/offers/null/null/5f0c1d2e3a4b5c6e"), app.Run("open-notification 3a4b5c6e"));
        }

        // Job 3
        [Fact]
        public void BackWalksTheHistoryThenClosesAndPauseUnregistersTheReceiver()
        {
            using var app = new AppOnPhone();
            app.Run("link https://www.example.com/page");
            // Back from an outside page walks the web view's history to the bundled start page
            // before it would leave the app.
            Assert.Contains("web: back to file:///android_asset/ng/", app.Run("back"));
            Restart(app);
            // Pausing unregisters the receiver, so the broadcast after it gets no answer at all.
            Assert.Contains("receiver: OBDELIAServiceReceiver unregistered", app.Run("pause"));
            Assert.Empty(app.Run("broadcast UpdateBadgeCount"));
            var resumed = app.Run("resume");
            Assert.Contains(Receiver, resumed);
            // Resume registers the receiver again and tells the page, with an empty argument, that
            // the app came back.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('OnAppResume', );", resumed);
        }

        // Job 4
        [Fact]
        public void PushRegistrationWaitsForThePrivacyPolicy()
        {
            using var app = new AppOnPhone();
            app.Run("token");
            // A token arriving before the privacy policy is agreed to must not register the
            // device.
            Assert.Empty(app.Rest.Registrations);
            app.Run("js AgreeToPrivacyPolicy");
            // Agreeing sends the pending registration, and exactly one entry must exist; its id is
            // kept to compare after the restart.
            string id = (string)Assert.Single(app.Rest.Registrations).Value["RegistrationId"];
            Restart(app);
            app.Run("token");
            // A new token after the restart must reuse the stored registration id and not add a
            // second entry.
            Assert.Equal(id, (string)Assert.Single(app.Rest.Registrations).Value["RegistrationId"]);
            app.Run("js UnRegisterDevice");
            Assert.Empty(app.Rest.Registrations);
            // Unregistering removes the server entry and stores pushEnabled=false in the phone's
            // prefs.
            Assert.Contains("prefs: RunningAssistant.preferences pushEnabled=false", app.Run("prefs"));
            app.Run("js RegisterDevice");
            // Registering again after an unregister must produce a new registration id, not the
            // old one.
            Assert.NotEqual(id, (string)Assert.Single(app.Rest.Registrations).Value["RegistrationId"]);
        }

        // Job 5
        [Fact]
        public void PushBecomesANotificationThatThePageRemoves()
        {
            using var app = new AppOnPhone();
            Assert.Contains("notification 3a4b5c6d: Hello / World", app.Run(Hello));
            // The page removes a notification by the full pmid, and the app cancels it under the
            // shortened id.
            Assert.Contains("notification 3a4b5c6d cancelled", app.Run("js RemoveNotification 5f0c1d2e3a4b5c6d"));
            Assert.Empty(app.Run("notifications"));
            // A push without a pmid still becomes a notification, here under the id 00000064.
            Assert.Contains("notification 00000064: Hi / News", app.Run("push title=Hi msg=News"));
        }

        // Job 6
        [Fact]
        public void DevicePrefsAreKeptAcrossARestart()
        {
            using var app = new AppOnPhone();
            app.Run("js AgreeToPrivacyPolicy");
            app.Run("js SaveAuthorizationData {\"UserName\":\"bob\",\"UserId\":\"u1\"}");
            // SaveSettings stores the property id, which later appears as the string "7" in the
            // prefs.
            app.Run("js SaveSettings 7");
            app.Run("js UpdateTouchIdEnabled true");
            Restart(app);
            var prefs = Prefs(app);
            // isFirstRun is still true because nothing called ApplicationIsReady, and
            // touchIdEnabled kept its saved value across the restart.
            Assert.Contains("{\"propertyId\":\"7\",\"isFirstRun\":true,\"touchIdEnabled\":true,", prefs);
            Assert.Contains("\"UserName\":\"bob\",\"UserId\":\"u1\"", prefs);
            // Saving the authorization data also sends one installation entry to the server
            // carrying the user id.
            Assert.Equal("u1", (string)Assert.Single(app.Rest.Installations).Value["UserId"]);
            app.Run("js ClearAuthorizationData");
            Restart(app);
            // Clearing leaves the two keys in the prefs with empty strings rather than removing
            // them.
            Assert.Contains("\"UserName\":\"\",\"UserId\":\"\"", Prefs(app));
        }

        // Job 7
        [Fact]
        public void InAppBrowserShowsPagesAndHandsOtherLinksOn()
        {
            using var app = new AppOnPhone();
            var opened = app.Run("js ShowInAppBrowser https://www.example.com/news");
            Assert.Contains("screen: InAppBrowserActivity", opened);
            // Opening the in-app browser also sends a screenview hit whose screen name is the page
            // URL.
            Assert.Contains("analytics: google YOUR_GOOGLE_ANALYTICS_CODE &cd=https://www.example.com/news &t=screenview", opened);
            app.Run("link https://www.example.com/more");
            // Back inside the in-app browser returns to the page it was opened with.
            Assert.Contains("web: back to https://www.example.com/news", app.Run("back"));
            Assert.Contains("intent: android.intent.action.DIAL tel:+4940123", app.Run("link tel:+4940123"));
            // A mailto link is split into a SEND intent: the address, the query's subject, body
            // and cc become extras, and %20 in the subject is decoded to a space.
            Assert.Contains("intent: android.intent.action.SEND type=message/rfc822 {android.intent.extra.EMAIL=info@example.com, android.intent.extra.TEXT=Hello, android.intent.extra.SUBJECT=Hi there, android.intent.extra.CC=boss@example.com}",
                app.Run("link mailto:info@example.com?subject=Hi%20there&body=Hello&cc=boss@example.com"));
            Assert.Contains("intent: android.intent.action.VIEW market://details?id=com.game", app.Run("link market://details?id=com.game"));
            var pdf = app.Run("link https://www.example.com/menu.pdf");
            Assert.Contains("intent: android.intent.action.VIEW https://www.example.com/menu.pdf", pdf);
            // A PDF link is handed to an outside viewer and the in-app browser closes, returning
            // to MainActivity.
            Assert.Contains("screen: MainActivity", pdf);
            app.Run("js ShowInAppBrowser https://www.example.com/news");
            Assert.Contains("screen: MainActivity", app.Run("tap btnCloseBrowser"));
        }

        // Job 8
        [Fact]
        public void OutsideAppsOpenInEachBranchOfOpenGooglePackage()
        {
            using var app = new AppOnPhone();
            // An outside browser link goes through a chooser titled "Open with" that wraps the
            // plain VIEW intent.
            Assert.Contains("intent: android.intent.action.CHOOSER {android.intent.extra.TITLE=Open with, android.intent.extra.INTENT=android.intent.action.VIEW https://www.example.com/x}", app.Run("js ShowOutsideAppBrowser https://www.example.com/x"));
            Assert.Contains("intent: android.intent.action.VIEW https://www.example.com/x.pdf type=application/pdf", app.Run("js ShowOutsideAppPdfViewer https://www.example.com/x.pdf"));
            // Package not installed and no web URL: the store page for the package opens.
            Assert.Contains("intent: android.intent.action.VIEW market://details?id=com.game", app.Run("js OpenGooglePackage com.game \"\" \"\""));
            // Package not installed but a web URL given: the web URL opens in the in-app browser,
            // which the next back closes.
            Assert.Contains("screen: InAppBrowserActivity", app.Run("js OpenGooglePackage com.game \"\" https://www.example.com/game"));
            app.Run("back");
            // Installs com.game on the phone with gameapp as its second argument, so the branches
            // for an installed package can run.
            app.Run("install com.game gameapp");
            // Installed and the deep link uses gameapp, so the deep link itself opens.
            Assert.Contains("intent: android.intent.action.VIEW gameapp://open", app.Run("js OpenGooglePackage com.game gameapp://open https://www.example.com/game"));
            // Installed but the deep link's scheme is other, so the call falls back to the web URL
            // in the in-app browser.
            Assert.Contains("screen: InAppBrowserActivity", app.Run("js OpenGooglePackage com.game other://open https://www.example.com/game"));
            app.Run("back");
            // Installed with neither link, so the app itself is launched by its package name.
            Assert.Contains("intent: android.intent.action.MAIN package=com.game", app.Run("js OpenGooglePackage com.game \"\" \"\""));
            app.Phone.PdfViewer = false;
            // With no PDF viewer on the phone the request ends in a toast instead of an intent.
            Assert.Contains("toast: No app on this phone can open PDF files.", app.Run("js ShowOutsideAppPdfViewer https://www.example.com/x.pdf"));
        }

        // Job 9
        [Fact]
        public void AnalyticsReachGoogleWhenOnlineAndFirebaseByItsNamingRule()
        {
            using var app = new AppOnPhone();
            string hit = "analytics: google YOUR_GOOGLE_ANALYTICS_CODE &cd=home &t=";
            Assert.Contains(hit + "screenview", app.Run("js trackPageAnalytics home"));
            Assert.Contains(hit + "event &ec=Authorization &ea=login", app.Run("js trackEventAnalytics Authorization login"));
            // An event whose category is not one the app accepts is dropped without any output.
            Assert.Empty(app.Run("js trackEventAnalytics Weird login"));
            // The fatal flag true is sent as exf=1.
            Assert.Contains(hit + "exception &exd=boom &exf=1", app.Run("js trackExceptionAnalytics boom true"));
            // Firebase events get app_name and device_id added ahead of the page's own parameters,
            // which come last.
            Assert.Contains(app.Run("js FATrackEventWithParams page_view screen home"), l => l.StartsWith("analytics: firebase page_view {app_name=DorriNex, device_id=") && l.EndsWith(", screen=home}"));
            // A name with a hyphen breaks the naming rule, so the event is dropped and the drop is
            // logged.
            Assert.Contains("analytics: firebase dropped event with invalid name 'bad-name'", app.Run("js FATrackExceptionWithParams bad-name screen home"));
            app.Run("network off");
            // With the network off, Google hits are dropped with no output.
            Assert.Empty(app.Run("js trackPageAnalytics away"));
            // A second app that started offline has no Google tracker yet, since the constructor
            // clears the stored tracker before starting it.
            using var offline = new AppOnPhone(online: false);
            offline.Run("network on");
            var page = offline.Run("js trackPageAnalytics home");
            // Its first page hit after the network returns creates the tracker and then sends the
            // hit.
            Assert.Contains(Tracker, page);
            Assert.Contains(hit + "screenview", page);
        }

        // Job 10
        [Fact]
        public void NetworkStateBadgeCountAndReadiness()
        {
            using var app = new AppOnPhone();
            Assert.Contains("js: IsNetworkConnected returned true", app.Run("js IsNetworkConnected"));
            app.Run("network off");
            Assert.Contains("js: IsNetworkConnected returned false", app.Run("js IsNetworkConnected"));
            app.Run("network on");
            app.Run("js SaveSettings 7");
            // With property 7 saved, the badge broadcast passes the count 3 to the page.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('UpdateBadgeCount', 3);", app.Run("broadcast UpdateBadgeCount"));
            Assert.Contains("view: webView1 Visible", app.Run("broadcast ApplicationIsReady"));
            app.Run("js ApplicationIsReady");
            // Only the page's own ApplicationIsReady call clears isFirstRun in the prefs; the
            // broadcast just shows the web view.
            Assert.Contains("prefs: RunningAssistant.preferences isFirstRun=false", app.Run("prefs"));
        }

        // Job 11
        [Fact]
        public void PositionsReachThePageWhileListening()
        {
            using var app = new AppOnPhone();
            Assert.Contains("gps: listening", app.Run("js GeoStartListening"));
            // While listening, each position reaches the page as latitude, longitude and an
            // enabled flag.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('UpdateGeolocation', {\"Latitude\":53.55,\"Longitude\":9.99,\"IsGeolocationEnabled\":true});", app.Run("location 53.55 9.99"));
            app.Run("js GeoStopListening");
            // After stopping, new positions produce no output.
            Assert.Empty(app.Run("location 53.56 9.98"));
            app.Run("js GeoStartListening");
            // Listening again must deliver exactly one event per position, so a stop followed by a
            // start must not leave two listeners.
            Assert.Single(app.Run("location 53.57 9.97"), l => l.Contains("'UpdateGeolocation'"));
        }

        // Job 12
        [Fact]
        public void Base64ImageLandsInThePictures()
        {
            using var app = new AppOnPhone();
            // Seven arbitrary bytes, sent as a base64 data URL, must be written back byte for
            // byte.
            byte[] image = { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 };
            app.Run("js SaveBase64ImageToPhone data:image/png;base64," + Convert.ToBase64String(image) + " offer 42");
            // The file goes to sdcard/Pictures under the phone's folder, named from the two
            // trailing arguments joined by an underscore.
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(app.Folder, "sdcard", "Pictures", "offer_42.png")));
        }

        // Job 13
        [Fact]
        public void OrientationLocksAndBrightnessIsRestored()
        {
            using var app = new AppOnPhone();
            Assert.Contains("orientation: Portrait", app.Run("js LockOrientation portrait"));
            Assert.Contains("orientation: Landscape", app.Run("js LockOrientation landscape"));
            // An orientation the app does not know changes nothing and logs nothing.
            Assert.Empty(app.Run("js LockOrientation sideways"));
            // Unlocking hands the orientation back to the user setting.
            Assert.Contains("orientation: User", app.Run("js UnlockOrientation"));
            Assert.Contains("brightness: 1", app.Run("js IncreaseBrightness"));
            // Decrease logs -1 rather than a value stepped down from the one before.
            Assert.Contains("brightness: -1", app.Run("js DecreaseBrightness"));
        }

        // Job 14
        [Fact]
        public void CalendarInsertsCarryTheLocalTimes()
        {
            using var app = new AppOnPhone();
            // The phone's zone is set so the local times passed in are read as Berlin time, which
            // is UTC+1 in winter, the same offset the expected values use.
            app.Phone.TimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            long begin = new DateTimeOffset(2026, 12, 24, 18, 30, 0, TimeSpan.FromHours(1)).ToUnixTimeMilliseconds();
            long end = new DateTimeOffset(2026, 12, 26, 12, 0, 0, TimeSpan.FromHours(1)).ToUnixTimeMilliseconds();
            // Every expected calendar insert starts the same way; only the times and the text
            // fields differ.
            string insert = "intent: android.intent.action.INSERT content://com.android.calendar/events {beginTime=" + begin + ", endTime=";
            var added = app.Run("js AddEventToNativeCalendar 2026-12-24T00:00:00 18:30:00 Party Hall Fun");
            // The event's date, whose time is midnight, is joined with the separate 18:30 time to
            // give begin, and the end is begin plus 3,600,000 ms, one hour; the last three
            // arguments map to title, eventLocation and description in that order.
            Assert.Contains(insert + (begin + 3600000) + ", title=Party, description=Fun, eventLocation=Hall}", added);
            Assert.Contains("toast: The event was added to your calendar.", added);
            // An offer passes its own end date and time, so the end is exactly the given end
            // moment rather than one hour after the start.
            Assert.Contains(insert + end + ", title=Deal, description=Cheap, eventLocation=Shop}", app.Run("js AddOfferToNativeCalendar 2026-12-24 18:30:00 2026-12-26 12:00:00 Deal Shop Cheap"));
        }

        // Job 15
        [Fact]
        public void BillingConnectsButThePlayStoreSellsNothing()
        {
            using var app = new AppOnPhone();
            string notConnected = "web: javascript:MtDroid.App.fireEvent('InAppBilling.OnError', 'The app is not connected to Google Play Service.');";
            // Before connecting, every billing call reports to the page that it is not connected.
            Assert.Contains(notConnected, app.Run("js BuyInAppProduct sku1 extra"));
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('InAppBilling.OnConnect', 1);", app.Run("js ConnectInAppBilling"));
            // A second connect is refused with an error rather than connecting twice.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('InAppBilling.OnError', 'The app is already connected to Google Play Service.');", app.Run("js ConnectInAppBilling"));
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('InAppBilling.OnProductPurchaseError', {\"ResponseCode\":6,\"Sku\":\"sku1\"});", app.Run("js BuyInAppProduct sku1 extra"));
            Assert.Contains("billing: no purchase to consume for tok", app.Run("js ConsumeInAppPurchase tok"));
            Assert.Contains("billing: disconnected", app.Run("js DisconnectInAppBilling"));
            Assert.Contains(notConnected, app.Run("js ConsumeInAppPurchase tok"));
            // After a disconnect both consume and a second disconnect report that the app is not
            // connected.
            Assert.Contains(notConnected, app.Run("js DisconnectInAppBilling"));
        }

        [Fact]
        public void APurchaseThatGoesThroughReachesThePage()
        {
            using var app = new AppOnPhone();
            // With the store set to sell, the same buy goes through.
            app.Phone.Store.Sells = true;
            app.Run("js ConnectInAppBilling");
            // Exactly one output line must be the purchase event, whose name is matched with its
            // closing quote so that OnProductPurchaseError does not count.
            var bought = Assert.Single(app.Run("js BuyInAppProduct sku1 extra"), l => l.Contains("InAppBilling.OnProductPurchase'"));
            Assert.Contains("\"Response\":0,\"Purchase\":{", bought);
            Assert.Contains("\"ProductId\":\"sku1\"", bought);
            // The second argument of the buy comes back as the purchase's developer payload.
            Assert.Contains("\"DeveloperPayload\":\"extra\"", bought);
        }

        // Job 16
        [Fact]
        public void TouchIdKeepsThePasswordEncryptedAndSignsInWithIt()
        {
            using var app = new AppOnPhone();
            // With no stored password, a biometric login does nothing.
            Assert.Empty(app.Run("js BiometricLogin"));
            Assert.Contains("dialog: FingerprintManagerApiDialogFragment", app.Run("js StorePassword secret"));
            Assert.Contains("dialog: FingerprintManagerApiDialogFragment closed", app.Run("finger ok"));
            // After a good finger the password is saved in the prefs only in a form that does not
            // contain the plain text.
            Assert.DoesNotContain("secret", Assert.Single(app.Run("prefs"), l => l.Contains(" EncryptedPassword=")));
            Restart(app);
            app.Run("js BiometricLogin");
            // After the restart, a good finger decrypts the stored password and hands it to the
            // page.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('BiometricLoginSuccess', secret);", app.Run("finger ok"));
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('PasswordDeleted', );", app.Run("js DeletePassword"));
            // A second delete finds nothing to delete and logs nothing.
            Assert.Empty(app.Run("js DeletePassword"));
        }

        [Fact]
        public void AWrongFingerShowsAuthenticationFailedAndSavesNothing()
        {
            using var app = new AppOnPhone();
            app.Run("js StorePassword secret");
            // A wrong finger keeps the dialog open with a status text and stores nothing.
            Assert.Contains("text: fingerprint_status Fingerprint not recognised. Try again.", app.Run("finger fail"));
            Assert.DoesNotContain(app.Run("prefs"), l => l.Contains(" EncryptedPassword="));
            app.Run("tap cancel_button");
            app.Run("js StorePassword \"\"");
            // After cancelling, an empty password gets the same "not recognised" text even with a
            // good finger.
            Assert.Contains("text: fingerprint_status Fingerprint not recognised. Try again.", app.Run("finger ok"));
        }

        // Job 17
        [Fact]
        public void ClipboardAndDataSavedOnTheDevice()
        {
            using var app = new AppOnPhone();
            var copied = app.Run("js CopyToClipboard hello");
            Assert.Contains("clipboard: hello", copied);
            // Copying also shows a toast confirming it.
            Assert.Contains("toast: Copied to clipboard", copied);
            app.Run("js SaveDataToDevice userName bob");
            // The stored value comes back in an event named Retrieve plus the key with its first
            // letter in upper case, userName giving RetrieveUserName.
            Assert.Contains("web: javascript:MtDroid.App.fireEvent('RetrieveUserName', bob);", app.Run("js RetrieveDataFromDevice userName"));
        }
    }
}
