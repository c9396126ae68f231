// Stand-in for Android's Android.App: Application, Activity, Service, dialogs, notifications and the component
// attributes, as far as the app calls them. The lifecycle is driven by Device.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Device;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
        public bool HardwareAccelerated { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }

        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            Callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            Callbacks.Remove(callback);
        }
    }

    public class Activity : Context
    {
        View content;
        bool started, resumed;
        ScreenOrientation orientation = ScreenOrientation.User;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager { get; } = new FragmentManager();

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> callback)
        {
            foreach (var c in Phone.Current.Application.Callbacks.ToList())
                callback(c);
        }

        internal void PerformCreate() { OnCreate(null); }
        internal void PerformStart() { if (!started) { started = true; OnStart(); } }
        internal void PerformResume() { if (!resumed) { resumed = true; OnResume(); } }
        internal void PerformPause() { if (resumed) { resumed = false; OnPause(); } }
        internal void PerformStop() { if (started) { started = false; OnStop(); } }
        internal void PerformDestroy() { OnDestroy(); }

        protected virtual void OnCreate(Bundle savedInstanceState) { Dispatch(c => c.OnActivityCreated(this, savedInstanceState)); }
        protected virtual void OnStart() { Dispatch(c => c.OnActivityStarted(this)); }
        protected virtual void OnResume() { Dispatch(c => c.OnActivityResumed(this)); }
        protected virtual void OnPause() { Dispatch(c => c.OnActivityPaused(this)); }
        protected virtual void OnStop() { Dispatch(c => c.OnActivityStopped(this)); }
        protected virtual void OnDestroy() { Dispatch(c => c.OnActivityDestroyed(this)); }

        /// <summary>
        /// Back finishes the activity here as soon as the key goes down; on Android the key down
        /// only starts tracking, and the activity finishes on key up through OnBackPressed.
        /// </summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return false;
            Finish();
            return true;
        }

        public void Finish()
        {
            Phone.Current.Post(() => Phone.Current.Finish(this));
        }

        public void SetContentView(int layoutResID)
        {
            content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return content?.FindViewById<T>(id);
        }

        internal IEnumerable<T> Views<T>() where T : View
        {
            return content == null ? Enumerable.Empty<T>() : content.All().OfType<T>();
        }

        /// <summary>
        /// Does nothing in this stub; Android applies the theme to the activity.
        /// </summary>
        public void SetTheme(int resId)
        {
        }

        /// <summary>
        /// Always true here, with no check; Android returns whether the feature is supported and
        /// throws if content was already added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        public void RunOnUiThread(Action action)
        {
            if (Phone.Current.OnMainThread)
                action();
            else
                Phone.Current.Post(action);
        }

        public ScreenOrientation RequestedOrientation
        {
            get { return orientation; }
            set { orientation = value; Phone.Current.Report("orientation: " + value); }
        }
    }

    public class Service : Context
    {
    }

    public class FragmentManager
    {
    }

    public class DialogFragment
    {
        public View View { get; private set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        /// <summary>
        /// OnCreateView runs inside Show here, and the manager and tag are ignored; on Android,
        /// Show commits a fragment transaction and the view is made later on the main thread.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            View = OnCreateView(LayoutInflater.From(Phone.Current.Top), null, null);
            Phone.Current.Dialog = this;
            Phone.Current.Report("dialog: " + GetType().Name);
        }

        public void Dismiss()
        {
            if (Phone.Current.Dialog != this)
                return;
            Phone.Current.Dialog = null;
            Phone.Current.Report("dialog: " + GetType().Name + " closed");
        }
    }

    public class KeyguardManager
    {
        public bool IsKeyguardSecure
        {
            get { return Phone.Current.KeyguardSecure; }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel
    {
        /// <summary>
        /// The id and importance are dropped and only the name is kept, unlike Android, which keeps
        /// all three.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Name = name;
        }

        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Phone.Current.Report("notification channel: " + channel.Name);
        }

        public void Cancel(int id)
        {
            Phone.Current.Cancel(id);
        }
    }

    public class Notification
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;

        public override string ToString()
        {
            return Title + " / " + Text;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    public class PendingIntent
    {
        internal Intent Intent;
        int requestCode;
        PendingIntentFlags flags;

        // As on Android: while one with the same request code, flags and an intent that differs only in its extras
        // is alive, that one is handed back as it was made.
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var alive = Phone.Current.PendingIntents;
            var pending = alive.FirstOrDefault(p => p.requestCode == requestCode && p.flags == flags && p.Intent.FilterEquals(intent));
            if (pending == null)
                alive.Add(pending = new PendingIntent { Intent = intent, requestCode = requestCode, flags = flags });
            return pending;
        }

        // A one-shot one is cancelled once sent, and a cancelled one starts nothing.
        internal void Send()
        {
            var alive = Phone.Current.PendingIntents;
            // Sending a cancelled one on Android throws PendingIntent.CanceledException; this stub
            // just returns.
            if (!alive.Contains(this))
                return;
            if ((flags & PendingIntentFlags.OneShot) != 0)
                alive.Remove(this);
            Phone.Current.StartActivity(Intent);
        }
    }
}
