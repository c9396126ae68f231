/*
 * Serves as the app's launcher activity: it starts Firebase, configures the shared library
 * settings, and hosts a web view whose start page is chosen from launch extras. GarraBexJSBridge
 * exposes native calls to that page: device registration, clipboard copy and key-value storage.
 * FCMInstanceIDService sends refreshed push tokens to the push backend. FCMMessaginService turns
 * incoming data messages into notifications whose tap reopens MainActivity with "pushpage" and
 * "redirectToOffers" extras, which OnCreate reads back to pick the page. The broadcast receiver is
 * registered in OnCreate and OnResume and unregistered in OnPause.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Firebase;
using Firebase.Analytics;

using ServiceStack.Text;

using ElbeNo.Android;
using ElbeNo.Android.Libraries;
using ElbeNo.Shared;

using Xamarin.Essentials;

using Preferences = ElbeNo.Shared.Preferences;

namespace DorriNex.Android
{
    [Activity(MainLauncher = true, Theme = "@style/Theme.Splash", HardwareAccelerated = true, WindowSoftInputMode = global::Android.Views.SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Shared by the channel created in CreateNotificationChannel and every notification built
        /// in SendNotification; they must match or notifications on API 26+ have no channel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        /// <summary>
        /// Fallback notification id and PendingIntent request code, used when a push carries no
        /// pmid.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;
		/// <summary>
		/// Filled from the "pushpage" extra that SendNotification puts on the tap intent; it is
		/// null when the app is launched normally.
		/// </summary>
		string cmsPushId = "";

		/// <summary>
		/// Static so OnKeyDown and other code can reach the current page; CreateWebView replaces it
		/// each time the page is rebuilt.
		/// </summary>
		public static WebView web_view;
		bool cmsRedirectToOffers;
		Button btnNoConnectionTryAgain;
        private FirebaseAnalytics firebaseAnalytics;
		OBDELIAServiceReceiver receiver;


		protected async override void OnCreate(Bundle bundle)
		{
            System.Console.WriteLine("App Creating...");
            base.OnCreate(bundle);
			// These extras are read before the web view is built, because CheckNetworkConnection
			// uses them to choose the start page.
			cmsRedirectToOffers = Intent.GetBooleanExtra("redirectToOffers", false);
			cmsPushId = Intent.GetStringExtra("pushpage");

			//Tracker (GA)
			FirebaseApp.InitializeApp(this);
            firebaseAnalytics = FirebaseAnalytics.GetInstance(this);

			//ElbeNo
			REACH_CONFIG.SetConnectionConfiguration(ElbeNo.Shared.REACH_CONFIG.Customer.DorriNex, REACH_CONFIG.RunningEnvironment.obdelia_production_dos_loki);
			MasterColors.SetMasterBackgroundColor(255, 255, 255);
			MasterColors.SetMasterNotificationBackgroundColor(207, 173, 95);
			// MainActivitySettings holds the activity type, context and icon; the JS bridge below
			// reads activityContext for toasts and the device id.
			MainActivitySettings.activityType = typeof(MainActivity);
			MainActivitySettings.activityContext = this;
			MainActivitySettings.drawableIcon = Resource.Drawable.ic_stat_push_icon;
			Preferences.LoadPreferences();

            SetContentView(Resource.Layout.activity_main);
            // Builds the web view once at startup; passing false leaves the layouts as they are
            // unless the device is offline.
            CheckNetworkConnection(false);

            btnNoConnectionTryAgain = FindViewById<Button>(Resource.Id.connBtnTryAgain);
			// Try Again reloads preferences only when online, then rebuilds the web view and swaps
			// the offline layout out if the connection is back.
			btnNoConnectionTryAgain.Click += (sender, e) => 
			{
				if (OBDELIAConnectivity.IsNetworkConencted()){
					Preferences.LoadPreferences();	
				}
				CheckNetworkConnection(true);
            };

            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Log.Debug("Key: {0} Value: {1}", key, value);
                }
            }

			//push notification
			IsPlayServicesAvailable();
			CreateNotificationChannel();
            try
            {
                System.Console.WriteLine("Firebase Instance Id token: " + Firebase.Iid.FirebaseInstanceId.Instance.Token);
            } catch (Exception ex){
                System.Console.WriteLine(ex);
            }

            receiver = new OBDELIAServiceReceiver();
            // Not exported: only the app's own broadcasts reach the receiver (the overload with flags is there from API 26).
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                this.RegisterReceiver(receiver, new IntentFilter("com.service.obdelia.GarraBex"), ReceiverFlags.NotExported);
            else
                this.RegisterReceiver(receiver, new IntentFilter("com.service.obdelia.GarraBex"));

			FATracking.FATrackEvent("app_open");
		}

        /// <summary>
        /// Registers again because OnPause unregisters; the page is then told about the resume
        /// through the "OnAppResume" event.
        /// </summary>
        protected override void OnResume()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                this.RegisterReceiver(receiver, new IntentFilter("com.service.obdelia.GarraBex"), ReceiverFlags.NotExported);
            else
                this.RegisterReceiver(receiver, new IntentFilter("com.service.obdelia.GarraBex"));
            System.Console.WriteLine("App Resuming...");
            base.OnResume();
			OBDELIAWebView.FireEvent("OnAppResume", "");
        }

        protected override void OnPause()
        {
            // UnregisterReceiver throws when the receiver is not registered, so the error is
            // logged instead of ending the pause.
            try
            {
                this.UnregisterReceiver(receiver);
            } 
            catch (Exception e)
            {
                System.Console.WriteLine("UNREGISTER ERROR: " + e.Message);
            }
            System.Console.WriteLine("App Pausing...");
            base.OnPause();
        }

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
			// Back walks the web history first; only when there is none does the default handling
			// close the activity.
			if (keyCode == Keycode.Back && web_view.CanGoBack())
            {
				web_view.GoBack();
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

		//HELPERS
		void CheckNetworkConnection(bool tryAgain) 
		{
			// Example: redirectToOffers true with pushpage "abc" gives
			// "/tab/offers/null/null/abc"; only pushpage "abc" gives "/tab/push/abc"; neither
			// gives "/tab/home". In both push cases the viewed report runs on the thread pool
			// without being awaited, so the page build is not held up.
			var page = "/tab/home";
			if (cmsRedirectToOffers) 
			{
				page = "/tab/offers/null/null/" + cmsPushId;
				Task.Run(async () => {
					await AzurePush.UpdatePushViewedAsync(cmsPushId);
				});
			} 
            else if (!string.IsNullOrEmpty(cmsPushId))
            {
                page = "/tab/push/" + cmsPushId;
				Task.Run(async () => {
					await AzurePush.UpdatePushViewedAsync(cmsPushId);
				});
            }
            // The web view is built whether or not there is a connection; the offline layout is
            // shown over it when needed.
            CreateWebView(page);

            if (OBDELIAConnectivity.IsNetworkConencted())
            {
                // Only a retry swaps the layouts back, since on first launch the web layout is
                // already the visible one.
                if (tryAgain)
                {
                    var noConnectionLayout = FindViewById<LinearLayout>(Resource.Id.no_connection_layout);
                    var btnTryAgain = FindViewById<LinearLayout>(Resource.Id.web_view_layout);
                    noConnectionLayout.Visibility = ViewStates.Gone;
                    btnTryAgain.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                ShowNoConnectionLayout();

                if (tryAgain)
                    NativeMsgBox.Show("Sorry, try again.");
            }
        }

        /// <summary>
        /// Leaves the splash theme before showing the offline layout.
        /// </summary>
        void ShowNoConnectionLayout()
        {
            SetTheme(Resource.Style.MainTheme);

            var noConnectionLayout = FindViewById<LinearLayout>(Resource.Id.no_connection_layout);
            noConnectionLayout.Visibility = ViewStates.Visible;
        }

        void CreateWebView(string url)
        {
            web_view = new WebView(ApplicationContext);
            // CreateClient wires the layout's webView1, the JS bridge and its container; its
            // result becomes the live web view, which is also stored in MainActivitySettings.
            web_view = OBDELIAWebView.CreateClient(
				url,
                true, //IS INTERNET CONNECT
				FindViewById<WebView>(Resource.Id.webView1), //web view ID
                OBDELIAWebView.BrowserType.Main,
                //BrowserType
                new GarraBexJSBridge(this), //js bridge class
				FindViewById<LinearLayout>(Resource.Id.web_view_layout), //WebBrowser Layout ID
                null,
				null
            );
            MainActivitySettings.web_view = web_view;
        }

        void DestroyWebView()
        {
            web_view.Destroy();
            web_view = null;
        }

		void CreateNotificationChannel()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				// Notification channels are new in API 26 (and not a part of the
				// support library). There is no need to create a notification
				// channel on older versions of Android.
				return;
			}

			// Default importance lets these notifications make a sound.
			var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
			{
				Description = "Firebase Cloud Messages appear in this channel",
			};

			var notificationManager = (NotificationManager)GetSystemService(global::Android.Content.Context.NotificationService);
			notificationManager.CreateNotificationChannel(channel);
		}

        /// <summary>
        /// Returns true only on Success; a user-resolvable error is just logged, while any other
        /// error finishes the activity.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Debug("User Resolvable Error occured: ", GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                { Finish(); }    
                return false;
            }
            else
            {
                return true;
            }
        }

    }

    //JS BRIDGE
    public class GarraBexJSBridge : JSBridge
    {
        /// <summary>
        /// The exported methods are called from page JavaScript on a WebView background thread, not
        /// the UI thread.
        /// </summary>
        public GarraBexJSBridge(global::Android.Content.Context context) : base(context) { }

        [global::Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("RegisterDevice")]
        public void RegisterDevice()
        {
			if (OBDELIAConnectivity.IsNetworkConencted()){
                // Skipped when offline; the device id comes from the activity context stored in
                // OnCreate.
                FCMInstanceIDService.SendRegistrationToAppServer(Telephony.TelephonyId(MainActivitySettings.activityContext));
			}
        }

        [global::Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("AgreeToPrivacyPolicy")]
        public void AgreeToPrivacyPolicy()
        {
			// Consent is recorded first, so it is kept even when offline; registration then
			// happens only if online and push is enabled.
			Preferences.AgreeToLatestPrivacyPolicy();
			if (OBDELIAConnectivity.IsNetworkConencted())
			{
				if (Preferences.appCommunicationTokens.device.pushEnabled){
					FCMInstanceIDService.SendRegistrationToAppServer(Telephony.TelephonyId(MainActivitySettings.activityContext));
				}
			}
        }

		[global::Android.Webkit.JavascriptInterface]
		[Java.Interop.Export("CopyToClipboard")]
        public void CopyToClipboard(string item)
        {
			// The clipboard write is not awaited, so the toast is shown right away.
			Clipboard.SetTextAsync(item);
			Toast.MakeText(MainActivitySettings.activityContext, "Copied to clipboard", ToastLength.Short).Show();
        }

		[global::Android.Webkit.JavascriptInterface]
		[Java.Interop.Export("RetrieveDataFromDevice")]
		public void RetrieveDataFromDevice(string name) 
		{
			// Any key can be read, with "" as the default, but only "userName" is sent back to the
			// page, through the "RetrieveUserName" event.
			var sValue = Xamarin.Essentials.Preferences.Get(name, "");
			if (name.Equals("userName")) {
				OBDELIAWebView.FireEvent("RetrieveUserName", sValue);
			}
		}

		[global::Android.Webkit.JavascriptInterface]
		[Java.Interop.Export("SaveDataToDevice")]
		public void SaveDataToDevice(string name, string data) 
		{
			// Stores under whatever name the page passes; RetrieveDataFromDevice reads it back.
			Xamarin.Essentials.Preferences.Set(name, data);
		}
    }

    //PUSH CLASSES
	[Service()]
	[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FCMInstanceIDService : Firebase.Iid.FirebaseInstanceIdService
    {
		const string TAG = "FCMInstanceIDService";

        // Called by Firebase when the instance token changes; the new token is sent to the push
        // backend with this device's id.
        public override void OnTokenRefresh()
        {
            var refreshedToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
            Log.Debug("Registering the token to the server for push notifications: ", token);
			AzurePush.SendRegistrationAsync(token, Telephony.TelephonyId(this), 0);
        }

        // Static so the JS bridge can register without a service instance; the token is read from
        // Firebase at call time.
        public static void SendRegistrationToAppServer(string deviceID)
        {
            Log.Debug("Registering the token to the server for push notifications: ", Firebase.Iid.FirebaseInstanceId.Instance.Token);
			AzurePush.SendRegistrationAsync(Firebase.Iid.FirebaseInstanceId.Instance.Token, deviceID, 0);
        }

    }

	[Service()]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FCMMessaginService : Firebase.Messaging.FirebaseMessagingService
	{
		const string TAG = "FCMMessagingService";

		public override void OnMessageReceived(Firebase.Messaging.RemoteMessage message)
		{
			Log.Debug(TAG, "From: " + message.From);

			var title = "";
			var bodyMessage = "";
			string obdeliaExtra = "";

			Log.Debug("message data", message.Data.ToString());

			// Each of title, msg and OBDELIAExtra stays "" when the data payload lacks it.
			if (message.Data.ContainsKey("title"))
			{
				title = message.Data["title"];
			}

			if (message.Data.ContainsKey("msg"))
			{
				bodyMessage = message.Data["msg"];
			}

			if (message.Data.ContainsKey("OBDELIAExtra"))
			{
				obdeliaExtra = message.Data["OBDELIAExtra"];
			}

			// OBDELIAExtra holds a JSON object of string pairs; its "pmid" and "redirectToOffers"
			// values steer the page that is opened.
			var obdeliaExtraJson = JsonSerializer.DeserializeFromString<Dictionary<string, string>>(obdeliaExtra);

			SendNotification(bodyMessage, title, message.Data, obdeliaExtraJson);
		}

		void SendNotification(string messageBody, string title, IDictionary<string, string> data, Dictionary<string, string> obdeliaExtraJson)
		{
			var intent = new Intent(this, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop);

			// Counts as an offer only for the exact text "true".
			var isOffer = obdeliaExtraJson.Get("redirectToOffers") == "true";

			var bundle = new Bundle();
			bundle.PutString("pushpage", obdeliaExtraJson.Get("pmid"));
			bundle.PutBoolean("redirectToOffers", isOffer);
			intent.PutExtras(bundle);

			// Raw data keys are copied after the bundle, so a data key named "pushpage" or
			// "redirectToOffers" overwrites the value set above.
			foreach (var key in data.Keys)
			{
				intent.PutExtra(key, data[key]);
			}
			// Each push gets its own request code, so that its notification opens its own page.
			var pmid = obdeliaExtraJson.Get("pmid");
			// The pmid must end in at least eight hexadecimal digits. Example: a pmid ending
			// "0000001A" gives id 26, and one ending "FFFFFFFF" gives -1.
			var notificationId = pmid == null ? MainActivity.NOTIFICATION_ID : int.Parse(pmid.Substring(pmid.Length - 8, 8), System.Globalization.NumberStyles.HexNumber);
			// Distinct request codes keep separate PendingIntents, since Android matches them
			// without comparing extras; OneShot makes each usable only once.
			var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot);

			// Vibrates in 1000 ms steps, blinks blue 3 s on and 3 s off, and is dismissed when
			// tapped.
			var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
										 .SetContentTitle(title)
										 .SetContentText(messageBody)
										 .SetSmallIcon(Resource.Drawable.ic_stat_push_icon)
										 .SetColor((int)MasterColors.GetMasterNotificationBackgroundColor())
							             .SetVibrate(new long[] { 1000, 1000, 1000 })
										 .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
										 .SetLights(global::Android.Graphics.Color.Blue, 3000, 3000)
										 .SetContentIntent(pendingIntent)
							             .SetAutoCancel(true);

			NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);

			// The notification id matches the request code, so a second push with the same pmid
			// replaces the first notification.
			notificationManager.Notify(notificationId, notificationBuilder.Build());
		}
	}
}
