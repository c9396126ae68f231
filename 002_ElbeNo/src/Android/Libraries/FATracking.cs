using Android.OS;
using Firebase.Analytics;

namespace ElbeNo.Android.Libraries
{
    /// <summary>
    /// Fire Base Analytics Tracking
    /// </summary>
    public class FATracking
    {
        /// <summary>
        /// Fas the track event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        public static void FATrackEvent(string eventName)
        {
            // Every event carries app_name and device_id next to its own data. Firebase rejects
            // event names and keys that break its naming rules (letters, digits and underscores,
            // starting with a letter).
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivitySettings.activityContext);
            Bundle bundle = new Bundle();
            bundle.PutString("app_name", Shared.Preferences.XamarinAppName);
            bundle.PutString("device_id", Telephony.TelephonyId(MainActivitySettings.activityContext));
            firebaseAnalytics.LogEvent(eventName, bundle);
        }

        /// <summary>
        /// Fas the track event with parameters.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="param">The parameter.</param>
        public static void FATrackEventWithParams(string eventName, string paramName, string param)
        {
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivitySettings.activityContext);
            Bundle bundle = new Bundle();
            bundle.PutString("app_name", Shared.Preferences.XamarinAppName);
            bundle.PutString("device_id", Telephony.TelephonyId(MainActivitySettings.activityContext));
            // paramName is an ordinary bundle key. Passing "app_name" or "device_id" replaces the
            // value set above, because Bundle keys are unique.
            bundle.PutString(paramName, param);
            firebaseAnalytics.LogEvent(eventName, bundle);
        }

        /// <summary>
        /// Fas the track exception with parameters.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="param">The parameter.</param>
        public static void FATrackExceptionWithParams(string eventName, string paramName, string param)
        {
            // Builds the same payload as FATrackEventWithParams and logs it as a normal analytics
            // event, not through a separate exception channel.
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivitySettings.activityContext);
            Bundle bundle = new Bundle();
            bundle.PutString("app_name", Shared.Preferences.XamarinAppName);
            bundle.PutString("device_id", Telephony.TelephonyId(MainActivitySettings.activityContext));
            bundle.PutString(paramName, param);
            firebaseAnalytics.LogEvent(eventName, bundle);
        }
    }

}
