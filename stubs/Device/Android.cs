// Stand-in for Android's small namespaces: Android (Manifest), Android.OS (Bundle, Build, Handler, Looper,
// Environment), Android.Util (Log), Android.Media (ringtones, media scanner), Android.Net (Uri, MailTo),
// Android.Provider (Settings.Secure, CalendarContract), Android.Graphics (Color) and Android.Runtime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Device;

namespace Android
{
    public class Manifest
    {
        public class Permission
        {
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) { Values[key] = value; }
        public void PutBoolean(string key, bool value) { Values[key] = value; }

        public string GetString(string key)
        {
            return Values.GetValueOrDefault(key) as string;
        }

        public ICollection<string> KeySet()
        {
            return Values.Keys;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", Values.Select(v => v.Key + "=" + (v.Value is string[] list ? string.Join(",", list) : v.Value))) + "}";
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
    }

    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // SdkInt is fixed at P (28) in this stub, whatever the phone's Version says,
                // unlike Android, which reports the device's own API level.
                get { return BuildVersionCodes.P; }
            }
        }
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : IDisposable
    {
        /// <summary>
        /// The looper is ignored, so every Handler posts to the phone's single main queue, unlike
        /// Android, whose Handler posts to the looper it is given.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Phone.Current.Post(action);
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var folder = Path.Combine(Phone.Current.Folder, "sdcard", type);
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }
    }
}

namespace Android.Util
{
    public class Log
    {
        static void Write(string level, string tag, string msg, object[] args)
        {
            Console.WriteLine(level + "/" + tag + ": " + (args.Length == 0 ? msg : string.Format(msg, args)));
        }

        public static void Debug(string tag, string msg, params object[] args) { Write("D", tag, msg, args); }
        public static void Info(string tag, string msg, params object[] args) { Write("I", tag, msg, args); }
        public static void Error(string tag, string msg, params object[] args) { Write("E", tag, msg, args); }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            // The type is ignored in this stub, so every type gives the notification sound's URI,
            // unlike Android, which gives a ringtone or alarm URI for those types.
            return Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }

    public class MediaScannerConnection
    {
        /// <summary>
        /// The MIME types and callback are ignored and no completion callback is ever made, unlike
        /// Android, which calls the listener once each path is scanned.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, object callback)
        {
            foreach (var path in paths)
                Phone.Current.Report("media: scanned " + Path.GetFileName(path) + " (" + new FileInfo(path).Length + " bytes) in " + Path.GetFileName(Path.GetDirectoryName(path)));
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        string value;

        public static Uri Parse(string uriString)
        {
            return new Uri { value = uriString };
        }

        public string Scheme
        {
            get { int colon = value.IndexOf(':'); return colon < 0 ? null : value.Substring(0, colon); }
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class MailTo
    {
        public string To { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public string Cc { get; private set; }

        public static MailTo Parse(string url)
        {
            var parts = url.Substring("mailto:".Length).Split('?');
            var query = (parts.Length > 1 ? parts[1] : "").Split('&').Where(p => p.Contains('='))
                .ToDictionary(p => p.Split('=')[0].ToLowerInvariant(), p => System.Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));
            return new MailTo
            {
                To = System.Uri.UnescapeDataString(parts[0]),
                Subject = query.GetValueOrDefault("subject"),
                Body = query.GetValueOrDefault("body"),
                Cc = query.GetValueOrDefault("cc"),
            };
        }
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                return name == AndroidId ? Phone.Current.AndroidId : null;
            }
        }
    }

    public class CalendarContract
    {
        public class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(unchecked((int)0xff000000) | red << 16 | green << 8 | blue);
        }

        public static Color Red { get; } = Rgb(255, 0, 0);
        public static Color Blue { get; } = Rgb(0, 0, 255);
        public static Color Transparent { get; } = new Color(0);

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + argb.ToString("x8");
        }
    }
}
