/*
 * Exposes native Android features to the page in the main WebView, which reaches these exported
 * methods through the "AppCommunication" object that OBDELIAWebView.CreateClient registers. Most
 * methods hand their arguments to helpers for preferences, analytics, push, browsers, images and
 * the calendar. Geolocation requests go out as broadcasts that OBDELIAServiceReceiver acts on.
 * Results that arrive later, such as billing outcomes, reach the page as events through
 * OBDELIAWebView.FireEvent rather than as return values. Calls share two pieces of state: the
 * static billing connection, which ConnectInAppBilling must open before buying, consuming or
 * disconnecting can work, and the brightness that IncreaseBrightness saves for DecreaseBrightness.
 */
using System;
using Xamarin.InAppBilling;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using ServiceStack.Text;
using ServiceStack;
using System.Collections.Generic;
using ElbeNo.Shared;
using Android.Support.V4.Content;
using Android.Util;
using Android.Provider;
using System.Text;
using ElbeNo.Android.Libraries;
using ElbeNo.Android.Libraries.TouchID;
using System.Globalization;
using Java.Interop;

namespace ElbeNo.Android
{
    public class JSBridge : Java.Lang.Object, Java.Lang.IRunnable
    {
        /// <summary>
        /// Static, so every bridge instance shares one billing connection; it is null until
        /// ConnectInAppBilling first runs.
        /// </summary>
        public static InAppBillingServiceConnection inAppBillingServiceConnection;
        /// <summary>
        /// In the brightness methods this is cast to Activity, so a bridge used for them must be
        /// built with an Activity.
        /// </summary>
        private readonly Context context;
        /// <summary>
        /// Starts at -1, which Android reads as "no override, use the system brightness", so
        /// DecreaseBrightness before any IncreaseBrightness hands control back to the system
        /// setting.
        /// </summary>
        private float defaultBrightness = -1;
        public JSBridge(Context context)
        {
            this.context = context;
        }
        [JavascriptInterface]
        public void Run()
        {
        }
        [JavascriptInterface]
        [Export()]
        public string GetDevicePrefs()
        {
            // The installation call is not awaited, so the token JSON is returned at once without
            // waiting for registration to finish.
            AzureInstallation.CreateAsync(Telephony.TelephonyId(this.context), 0);
            return Preferences.appCommunicationTokens.ToJson();
        }
        [JavascriptInterface]
        [Export()]
        public void SaveAuthorizationData(string json)
        {
            ElbeNo.Shared.Preferences.SaveAuthorizationData(json.FromJson<ElbeNo.Shared.AuthorizationData>());
        }
        [JavascriptInterface]
        [Export()]
        public void ClearAuthorizationData()
        {
            ElbeNo.Shared.Preferences.ClearAuthorizationData();
        }
        [JavascriptInterface]
        [Export()]
        public void SaveSettings(string propertyId)
        {
            Console.WriteLine(propertyId);
            ElbeNo.Shared.Preferences.SaveDefaultProperty(propertyId);
        }
        [JavascriptInterface]
        [Export()]
        public void ShowInAppBrowser(string url)
        {
            OBDELIAWebView.ShowInAppBrowser(url);
        }
        [JavascriptInterface]
        [Export()]
        public void ShowOutsideAppBrowser(string url)
        {
            ShareToBrowser.Open(url);
        }
        [JavascriptInterface]
        [Export()]
        public void OpenGooglePackage(string packageId, string app_url, string web_url)
        {
            OpenApp.GooglePackage(packageId, app_url, web_url);
        }
        [JavascriptInterface]
        [Export()]
        public void ShowOutsideAppPdfViewer(string url)
        {
            ShareToDefaultPdfViewer.Open(url);
        }
        [JavascriptInterface]
        [Export()]
        public void UnRegisterDevice()
        {
            AzurePush.SendUnRegistrationAsync();
        }

        [JavascriptInterface]
        [Export()]
        public void trackPageAnalytics(string name)
        {
            // Analytics calls are dropped, not queued, while the device reports no connection; the
            // same check guards the event and exception variants below.
            if (IsNetworkConnected())
            {
                Shared.Preferences.trackPageAnalytics(name);
            }
        }

        [JavascriptInterface]
        [Export()]
        public void trackEventAnalytics(string category, string eventName)
        {
            if (IsNetworkConnected())
            {
                Shared.Preferences.trackEventAnalytics(category, eventName);
            }
        }

        [JavascriptInterface]
        [Export()]
        public void trackExceptionAnalytics(string ex, bool isFatal)
        {
            if (IsNetworkConnected())
            {
                Shared.Preferences.trackExceptionAnalytics(ex, isFatal);
            }
        }

        /// <summary>
        /// Also exported so the page can query connectivity itself.
        /// </summary>
        [JavascriptInterface]
        [Export()]
        public bool IsNetworkConnected()
        {
            return Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
        }

        [JavascriptInterface]
        [Export()]
        public void GeoStartListening()
        {
            // The action string matches the IntentFilter on OBDELIAServiceReceiver, which starts
            // location listening when it sees this extra set to true.
            Intent intent = new Intent("com.service.obdelia.GarraBex");
            intent.PutExtra("GeoStartListening", true);
            // sends the intent to our receiver
            MainActivitySettings.activityContext.SendBroadcast(intent);
        }

        [JavascriptInterface]
        [Export()]
        public void GeoStopListening()
        {
            Intent intent = new Intent("com.service.obdelia.GarraBex");
            intent.PutExtra("GeoStopListening", true);
            // sends the intent to our receiver
            MainActivitySettings.activityContext.SendBroadcast(intent);
        }

        [JavascriptInterface]
        [Export()]
        public void ApplicationIsReady()
        {
            // Exported methods run off the UI thread, so the visibility change is posted to the
            // main looper; the first-run flag below is updated at once, without waiting for the
            // post to run.
            using (var h = new Handler(Looper.MainLooper))
            {
                h.Post(() =>
                {
                    MainActivitySettings.web_view.Visibility = ViewStates.Visible;
                });

                Preferences.UpdateIsFirstRun();
            }
        }
        
        [JavascriptInterface]
        [Export()]
        public void SaveBase64ImageToPhone(string data, string identifier, string offerId)
        {
            OBDELIAImage.SaveBase64ToPhoneAsync(data, identifier, offerId);
        }

        [JavascriptInterface]
        [Export()]
        public void LockOrientation(string orientation)
        {
            // Only "portrait" and "landscape" are acted on; any other string leaves the current
            // orientation in place.
            switch (orientation)
            {
                case "portrait":
                    (MainActivitySettings.activityContext as Activity).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
                    break;
                case "landscape":
                    (MainActivitySettings.activityContext as Activity).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
                    break;
            }
        }

        [JavascriptInterface]
        [Export()]
        public void UnlockOrientation()
        {
            (MainActivitySettings.activityContext as Activity).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.User;
        }

        [JavascriptInterface]
        [Export()]
        public void ConnectInAppBilling()
        {
            // A new connection is built only when none exists or the old one has dropped; calling
            // this while connected reports an error event instead.
            if (inAppBillingServiceConnection == null || !inAppBillingServiceConnection.Connected)
            {
                inAppBillingServiceConnection = new InAppBillingServiceConnection(MainActivitySettings.activityContext as Activity, REACH_CONFIG.GooglePlayPublicKey);
                // Purchase handlers are attached inside OnConnected, so they bind to the
                // connection's BillingHandler only after the connection is up.
                inAppBillingServiceConnection.OnConnected += () =>
                {
                    OBDELIAWebView.FireEvent("InAppBilling.OnConnect", 1);

                    inAppBillingServiceConnection.BillingHandler.OnProductPurchased += (int response, Purchase purchase, string purchaseData, string purchaseSignature) =>
                    {
                        OBDELIAWebView.FireEvent("InAppBilling.OnProductPurchase", new { Response = response, Purchase = purchase, PurchaseData = purchaseData, PurchaseSignature = purchaseSignature }.ToJson());
                    };

                    inAppBillingServiceConnection.BillingHandler.OnProductPurchasedError += (int responseCode, string sku) =>
                    {
                        OBDELIAWebView.FireEvent("InAppBilling.OnProductPurchaseError", new { ResponseCode = responseCode, Sku = sku }.ToJson());
                    };

                    inAppBillingServiceConnection.BillingHandler.OnUserCanceled += () =>
                    {
                        OBDELIAWebView.FireEvent("InAppBilling.OnUserCancel", 1);
                    };
                };
                inAppBillingServiceConnection.OnInAppBillingError += (error, message) =>
                {
                    // The message is serialized with ToJson so it reaches FireEvent as a quoted
                    // JavaScript string literal.
                    OBDELIAWebView.FireEvent("InAppBilling.OnError", ("Error [" + error + "] connecting to Google Play Service " + message).ToJson());
                };

                inAppBillingServiceConnection.Connect();
            }
            else
            {
                // The single quotes matter because FireEvent puts Data straight into the script,
                // so a string must already be a valid JavaScript literal.
                OBDELIAWebView.FireEvent("InAppBilling.OnError", "'The app is already connected to Google Play Service.'");
            }
        }

        [JavascriptInterface]
        [Export()]
        public void BuyInAppProduct(string product_id, string extra_data)
        {
            // The buy, consume and disconnect methods share this guard, and each reports the same
            // error event when there is no live connection.
            if (inAppBillingServiceConnection != null && inAppBillingServiceConnection.Connected)
            {
                inAppBillingServiceConnection.BillingHandler.BuyProduct(product_id, ItemType.InApp, extra_data);
            }
            else
            {
                OBDELIAWebView.FireEvent("InAppBilling.OnError", "'The app is not connected to Google Play Service.'");
            }
        }

        [JavascriptInterface]
        [Export()]
        public void ConsumeInAppPurchase(string token)
        {
            if (inAppBillingServiceConnection != null && inAppBillingServiceConnection.Connected)
            {
                inAppBillingServiceConnection.BillingHandler.ConsumePurchase(token);
            }
            else
            {
                OBDELIAWebView.FireEvent("InAppBilling.OnError", "'The app is not connected to Google Play Service.'");
            }
        }

        [JavascriptInterface]
        [Export()]
        public void DisconnectInAppBilling()
        {
            if (inAppBillingServiceConnection != null && inAppBillingServiceConnection.Connected)
            {
                inAppBillingServiceConnection.Disconnect();
            }
            else
            {
                OBDELIAWebView.FireEvent("InAppBilling.OnError", "'The app is not connected to Google Play Service.'");
            }
        }

        [JavascriptInterface]
        [Export()]
        public void IncreaseBrightness()
        {
            Window window = ((Activity)context).Window;
            WindowManagerLayoutParams layout = new WindowManagerLayoutParams();
            // Editing a copy of the window attributes and assigning it back is what makes the
            // window apply the new values.
            layout.CopyFrom(window.Attributes);

            // A second call keeps the brightness saved by the first, for DecreaseBrightness to restore.
            if (layout.ScreenBrightness != 1)
                defaultBrightness = layout.ScreenBrightness;

            // 1 is full brightness on the 0 to 1 scale for a window override.
            layout.ScreenBrightness = 1;

            ((Activity)context).RunOnUiThread(() =>
            {
                // Window attributes may only be changed on the UI thread, hence RunOnUiThread; a
                // failure is logged rather than passed back to the page.
                try
                {
                    window.Attributes = layout;
                } catch(Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }

        [JavascriptInterface]
        [Export()]
        public void DecreaseBrightness()
        {
            Window window = ((Activity)context).Window;
            WindowManagerLayoutParams layout = new WindowManagerLayoutParams();
            layout.CopyFrom(window.Attributes);
            // Restores whatever IncreaseBrightness saved, or -1 (the system setting) if it never
            // ran.
            layout.ScreenBrightness = defaultBrightness;

            ((Activity)context).RunOnUiThread(() =>
            {
                try
                {
                    window.Attributes = layout;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }

        [JavascriptInterface]
        [Export()]
        public void AddEventToNativeCalendar(string date, string time, string name, string venue, string description)
        {
            Intent calIntent = new Intent(Intent.ActionInsert);

            long timeInMsec = GetDateInMsec(date, time);
            long timeEndInMsec = timeInMsec + 3600000; // 1 hour duration

            calIntent.SetData(CalendarContract.Events.ContentUri);
            calIntent.PutExtra("beginTime", timeInMsec);
            calIntent.PutExtra("endTime", timeEndInMsec);
            calIntent.PutExtra("title", name);
            calIntent.PutExtra("description", description);
            calIntent.PutExtra("eventLocation", venue);

            ((Context)(MainActivitySettings.activityContext as Activity)).StartActivity(calIntent);
            // The toast appears as soon as the calendar screen opens, whether or not the user goes
            // on to save the event.
            Toast.MakeText(context, Resource.String.calendar_event_confirm_msg, ToastLength.Short).Show();
        }

        [JavascriptInterface]
        [Export()]
        public void AddOfferToNativeCalendar(string startDate, string startTime, string endDate, string endTime, string name, string venue, string description)
        {
            Intent calIntent = new Intent(Intent.ActionInsert);

            long timeStartInMsec = GetDateInMsec(startDate, startTime);
            // Unlike AddEventToNativeCalendar, the end comes from the caller rather than a fixed
            // one-hour span, so it is the caller's job to make it later than the start.
            long timeEndInMsec = GetDateInMsec(endDate, endTime);

            calIntent.SetData(CalendarContract.Events.ContentUri);
            calIntent.PutExtra("beginTime", timeStartInMsec);
            calIntent.PutExtra("endTime", timeEndInMsec);
            calIntent.PutExtra("title", name);
            calIntent.PutExtra("description", description);
            calIntent.PutExtra("eventLocation", venue);

            ((Context)(MainActivitySettings.activityContext as Activity)).StartActivity(calIntent);
            Toast.MakeText(context, Resource.String.calendar_event_confirm_msg, ToastLength.Short).Show();
        }

        private static long GetDateInMsec(string dateStr, string timeStr)
        {
            // Only the first 10 characters of the date are kept, so an ISO timestamp in yyyy-MM-dd
            // form works and its own time part is replaced by timeStr; a date shorter than 10
            // characters makes Substring throw.
            string fullDateLocal = dateStr.Substring(0, 10) + " " + timeStr;

            Java.Text.DateFormat df =
                    new Java.Text.SimpleDateFormat("yyyy-MM-dd HH:mm:ss");
            // SimpleDateFormat parses in the device's default time zone, and Time gives
            // milliseconds since the Unix epoch.
            return df.Parse(fullDateLocal).Time;
        }

        [JavascriptInterface]
        [Export()]
        public void FATrackEventWithParams(string eventName, string paramName, string param)
        {
            ElbeNo.Android.Libraries.FATracking.FATrackEventWithParams(eventName, paramName, param);
        }

        [JavascriptInterface]
        [Export()]
        public void FATrackExceptionWithParams(string eventName, string paramName, string param)
        {
            ElbeNo.Android.Libraries.FATracking.FATrackExceptionWithParams(eventName, paramName, param);
        }

        [JavascriptInterface]
        [Export()]
        public void RemoveNotification(string notificationId)
        {
            NotificationManager notificationManager = (NotificationManager)(MainActivitySettings.activityContext as Activity).GetSystemService(Context.NotificationService);
            // The last 8 characters of the id are read as a hex int; for example an id ending in
            // "0000001F" cancels notification 31, and "FFFFFFFF" yields -1. The id needs at least
            // 8 characters.
            notificationManager.Cancel(int.Parse(notificationId.Substring(notificationId.Length - 8, 8), NumberStyles.HexNumber));
        }

        [JavascriptInterface]
        [Export()]
        public void UpdateTouchIdEnabled(bool touchIdEnabled)
        {
            Preferences.SaveTouchIdEnabled(touchIdEnabled);
        }

        [JavascriptInterface]
        [Export()]
        public void BiometricLogin()
        {
            var auth = new TouchIDAuthentication(context);
            auth.Authenticate();
            Console.WriteLine("BiometricAuth");
        }

        [JavascriptInterface]
        [Export()]
        public void StorePassword(string password)
        {
            var auth = new TouchIDAuthentication(context);
            auth.SavePassword(password);
        }

        [JavascriptInterface]
        [Export()]
        public void DeletePassword()
        {
            bool wasDeleted = false;
            ISharedPreferences prefs = this.context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private);
            // Presence is checked before removal so that the PasswordDeleted event fires only when
            // a stored password was actually removed.
            if (prefs.GetString("EncryptedPassword", null) != null)
            {
                wasDeleted = true;
            }
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.Remove("EncryptedPassword");
            editor.Commit();

            if(wasDeleted)
            {
                // With null data, FireEvent puts nothing after the comma in the generated script.
                OBDELIAWebView.FireEvent("PasswordDeleted", null);
            }
        }
    }
}
