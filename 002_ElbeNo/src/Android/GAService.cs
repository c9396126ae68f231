/*
 * A lazily made single instance holds at most one Google Analytics tracker. Each Track method
 * checks that tracker first and returns without sending while it is null, so hits made before
 * Initialize_NativeGAS are dropped rather than queued. The screen name set by Track_App_Page stays
 * on the tracker, so it also applies to the event and exception hits sent after it.
 */
using Android.Content;
using Android.Gms.Analytics;

namespace ElbeNo.Android
{
    /// <summary>
    /// Google Analytics tracking. Nothing is sent until Initialize_NativeGAS has made the tracker,
    /// which LoadPreferences skips when offline; page tracking makes it then.
    /// </summary>
    public class GAService
    {
        public enum GAEventCategory
        {
            Push,
            Authorization,
            User
        }

        private static GAService instance;
        private Tracker tracker;

        public static GAService GetGASInstance()
        {
            if (instance == null)
            {
                instance = new GAService();
            }
            return instance;
        }

        public bool IsInitialized
        {
            get { return tracker != null; }
        }

        public void Initialize_NativeGAS(string code, Context context)
        {
            // Each call makes a new tracker from the shared GoogleAnalytics object and replaces
            // any earlier one.
            tracker = GoogleAnalytics.GetInstance(context).NewTracker(code);
        }

        public void Track_App_Page(string name)
        {
            if (tracker == null) return;
            tracker.SetScreenName(name);
            tracker.Send(new HitBuilders.ScreenViewBuilder().Build());
        }

        public void Track_App_Event(GAEventCategory category, string action)
        {
            if (tracker == null) return;
            tracker.Send(new HitBuilders.EventBuilder().SetCategory(category.ToString()).SetAction(action).Build());
        }

        public void Track_App_Exception(string description, bool isFatal)
        {
            if (tracker == null) return;
            tracker.Send(new HitBuilders.ExceptionBuilder().SetDescription(description).SetFatal(isFatal).Build());
        }
    }
}
