// Stand-in for Google Play services (Android.Gms.Common availability, Android.Gms.Analytics trackers that
// record hits) and Firebase (App, Analytics with its rule for event names and keys, Iid tokens, Messaging).
// Hits and events go to the phone's log.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Device;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return Phone.Current.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing;
        }

        public string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
        }
    }
}

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics
    {
        /// <summary>
        /// Each call gives a new instance in this stub, unlike Google Play services, which returns
        /// one shared GoogleAnalytics.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context)
        {
            return new GoogleAnalytics();
        }

        public Tracker NewTracker(string trackingId)
        {
            Phone.Current.Report("analytics: google tracker " + trackingId);
            return new Tracker(trackingId);
        }
    }

    public class Tracker
    {
        readonly string trackingId;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal Tracker(string trackingId)
        {
            this.trackingId = trackingId;
        }

        public void SetScreenName(string screenName)
        {
            values["&cd"] = screenName;
        }

        /// <summary>
        /// Hits only go to the phone's log here, and nothing is dispatched to Google Analytics.
        /// </summary>
        public void Send(IDictionary<string, string> hit)
        {
            var all = values.Concat(hit.Where(h => !values.ContainsKey(h.Key)));
            Phone.Current.Report("analytics: google " + trackingId + " " + string.Join(" ", all.Select(v => v.Key + "=" + v.Value)));
        }
    }

    public class HitBuilders
    {
        public class HitBuilder
        {
            protected readonly Dictionary<string, string> hit = new Dictionary<string, string>();

            public IDictionary<string, string> Build()
            {
                return new Dictionary<string, string>(hit);
            }
        }

        public class ScreenViewBuilder : HitBuilder
        {
            public ScreenViewBuilder() { hit["&t"] = "screenview"; }
        }

        public class EventBuilder : HitBuilder
        {
            public EventBuilder() { hit["&t"] = "event"; }
            public EventBuilder SetCategory(string category) { hit["&ec"] = category; return this; }
            public EventBuilder SetAction(string action) { hit["&ea"] = action; return this; }
        }

        public class ExceptionBuilder : HitBuilder
        {
            public ExceptionBuilder() { hit["&t"] = "exception"; }
            public ExceptionBuilder SetDescription(string description) { hit["&exd"] = description; return this; }
            public ExceptionBuilder SetFatal(bool fatal) { hit["&exf"] = fatal ? "1" : "0"; return this; }
        }
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        // Names and parameter keys: up to 40 letters, digits and underscores, starting with a letter; the
        // firebase_, google_ and ga_ prefixes are reserved.
        static readonly Regex validName = new Regex("^(?!firebase_|google_|ga_)[A-Za-z][A-Za-z0-9_]{0,39}$");

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return new FirebaseAnalytics();
        }

        public void LogEvent(string name, Bundle parameters)
        {
            if (name == null || !validName.IsMatch(name))
            {
                Phone.Current.Report("analytics: firebase dropped event with invalid name '" + name + "'");
                return;
            }
            var kept = parameters.Values.Where(p => validName.IsMatch(p.Key)).Select(p => p.Key + "=" + p.Value);
            foreach (var key in parameters.Values.Keys.Where(k => !validName.IsMatch(k)))
                Phone.Current.Report("analytics: firebase dropped parameter with invalid name '" + key + "'");
            Phone.Current.Report("analytics: firebase " + name + " {" + string.Join(", ", kept) + "}");
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            // A token is made on first read in this stub, unlike Firebase, whose Token is null
            // until a token has been fetched.
            get { return Phone.Current.Token ??= System.Guid.NewGuid().ToString("N"); }
        }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        /// <summary>
        /// From is fixed in this stub, unlike Firebase, where it names the sender ID or topic the
        /// message came from.
        /// </summary>
        public string From { get; } = "firebase";

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
