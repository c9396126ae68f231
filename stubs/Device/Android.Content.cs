// Stand-in for Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// broadcast receivers, shared preferences (kept as files in the app's data folder), the package manager
// (answered from AndroidManifest.xml and the phone's other apps) and the app's assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Device;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        public const string KeyguardService = "keyguard";

        public Context ApplicationContext
        {
            get { return Phone.Current.Application; }
        }

        public PackageManager PackageManager { get; } = new PackageManager();

        public string PackageName
        {
            get { return Phone.Current.Package; }
        }

        public AssetManager Assets { get; } = new AssetManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Each call gives a new object that rereads the file on every get, and the mode is
        /// ignored; Android hands back one cached instance per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(Phone.Current.DataDir, "shared_prefs", name + ".xml"));
        }

        public object GetSystemService(string name)
        {
            // Any name other than the notification service gives a KeyguardManager here; Android
            // returns null for a name that is not a system service.
            return name == NotificationService ? new NotificationManager() : (object)new KeyguardManager();
        }

        public void StartActivity(Intent intent)
        {
            Phone.Current.StartActivity(intent);
        }

        public void SendBroadcast(Intent intent)
        {
            Phone.Current.SendBroadcast(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Current.Receivers.Add((receiver, filter));
            Phone.Current.Report("receiver: " + receiver.GetType().Name + " registered for " + filter.Action);
            return null;
        }

        // Every broadcast on this phone comes from the app itself, so a receiver that is not exported hears them all.
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags)
        {
            return RegisterReceiver(receiver, filter);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Phone.Current.Receivers.RemoveAll(r => r.receiver == receiver) == 0)
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            Phone.Current.Report("receiver: " + receiver.GetType().Name + " unregistered");
        }
    }

    public class ContentResolver
    {
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum ReceiverFlags
    {
        NotExported = 0x4,
    }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraCc = "android.intent.extra.CC";

        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        internal Type Component;
        internal string Package;
        public ActivityFlags Flags { get; private set; }

        public Bundle Extras
        {
            // Gives the intent's own bundle, so changes to it change the intent; Android returns a
            // copy.
            get { return extras; }
        }

        Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value) { return Put(name, value); }
        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, long value) { return Put(name, value); }
        public Intent PutExtra(string name, string[] value) { return Put(name, value); }
        Intent PutExtra(string name, Intent value) { return Put(name, value); }

        public Intent PutExtras(Bundle bundle)
        {
            foreach (var value in bundle.Values)
                Put(value.Key, value.Value);
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras?.Values.GetValueOrDefault(name) is bool value ? value : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return extras?.GetString(name);
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.TITLE", title).PutExtra("android.intent.extra.INTENT", target);
        }

        internal bool FilterEquals(Intent other)
        {
            return Action == other.Action && Component == other.Component && Package == other.Package && Type == other.Type && Data?.ToString() == other.Data?.ToString();
        }

        public override string ToString()
        {
            var parts = new List<string> { Action ?? Component?.Name };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (Package != null) parts.Add("package=" + Package);
            if (extras != null) parts.Add(extras.ToString());
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    // Kept as Android keeps them: shared_prefs/NAME.xml in the app's data folder.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly List<Action<XElement>> edits = new List<Action<XElement>>();

        public SharedPreferences(string file)
        {
            this.file = file;
        }

        XElement Load()
        {
            return File.Exists(file) ? XElement.Load(file) : new XElement("map");
        }

        XElement Entry(string key)
        {
            return Load().Elements().FirstOrDefault(e => (string)e.Attribute("name") == key);
        }

        /// <summary>
        /// A stored value of another type is read here without error: a boolean entry gives an
        /// empty string, and a string entry gives the default. Android throws ClassCastException in
        /// these cases.
        /// </summary>
        public string GetString(string key, string defValue) { return Entry(key)?.Value ?? defValue; }
        public bool GetBoolean(string key, bool defValue) { return (bool?)Entry(key)?.Attribute("value") ?? defValue; }
        public int GetInt(string key, int defValue) { return (int?)Entry(key)?.Attribute("value") ?? defValue; }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(file);
        }

        ISharedPreferencesEditor Put(string key, XElement entry)
        {
            entry.SetAttributeValue("name", key);
            Remove(key);
            edits.Add(map => map.Add(entry));
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, new XElement("string", value)); }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, new XElement("boolean", new XAttribute("value", value))); }
        public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, new XElement("int", new XAttribute("value", value))); }

        public ISharedPreferencesEditor Remove(string key)
        {
            edits.Add(map => map.Elements().Where(e => (string)e.Attribute("name") == key).Remove());
            return this;
        }

        public bool Commit()
        {
            var map = Load();
            edits.ForEach(edit => edit(map));
            edits.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            map.Save(file);
            // Always true; a failed write throws here instead, where Android returns false.
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Landscape = 0,
        Portrait = 1,
        User = 2,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public class ApplicationInfo
    {
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ResolveInfo
    {
    }

    public class PackageManager
    {
        /// <summary>
        /// Any package name gives this app's own version, where Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var phone = Phone.Current;
            return new PackageInfo { VersionName = phone.VersionName, VersionCode = phone.VersionCode, ApplicationInfo = new ApplicationInfo() };
        }

        public string GetApplicationLabel(ApplicationInfo info)
        {
            return Phone.Current.Label;
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!Phone.Current.OtherApps.ContainsKey(packageName))
                return null;
            // Only the action and package are set; Android's launch intent also names the launcher
            // activity and carries the launcher category and the new-task flag.
            var intent = new Intent(Intent.ActionMain);
            intent.Package = packageName;
            return intent;
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Apps are matched by the intent's data scheme alone, ignoring the action and flags,
            // and each ResolveInfo is empty, unlike Android's.
            return Phone.Current.OtherApps.Where(app => app.Value != null && app.Value == intent.Data?.Scheme).Select(app => new ResolveInfo()).ToList();
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            // A missing asset throws System.IO.FileNotFoundException here, not the Java.IO one
            // Android throws.
            return File.OpenRead(Path.Combine(Phone.Current.AppFolder, "Assets", fileName));
        }
    }
}
