// Stand-in for the phone itself: the host that installs the app from its output folder (manifest, resources,
// assets and the components' attributes), runs its main looper and lifecycle, keeps the phone's state and
// reports what a person would see, one line each, on the phone's log (standard output).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace Device
{
    public class Phone
    {
        public static Phone Current { get; private set; }
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public readonly List<string> Log = new List<string>();
        public bool Network = true, Gps = true, PlayServices = true, FingerprintHardware = true, KeyguardSecure = true, FingerEnrolled = true, PdfViewer = true;
        public TimeZoneInfo TimeZone = TimeZoneInfo.Local;
        public string Model = "Pixel", Version = "9";

        internal readonly string Folder;
        internal string AppFolder, Package, VersionName, Label, DataDir, Token;
        internal int VersionCode;
        internal readonly List<string> Permissions = new List<string>();
        internal readonly Dictionary<string, string> OtherApps = new Dictionary<string, string>();
        internal Application Application;
        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        internal readonly Dictionary<int, Notification> Shade = new Dictionary<int, Notification>();
        internal readonly List<PendingIntent> PendingIntents = new List<PendingIntent>();
        internal DialogFragment Dialog;
        internal Action<bool> Finger;
        internal readonly Plugin.Geolocator.Geolocator Geolocator = new Plugin.Geolocator.Geolocator();
        public readonly Xamarin.InAppBilling.PlayStore Store = new Xamarin.InAppBilling.PlayStore();

        readonly List<Type> components = new List<Type>();
        readonly Dictionary<int, string> resourceNames = new Dictionary<int, string>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread main;
        int busy;
        static int requests;

        static Phone()
        {
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        /// <summary>A phone whose storage lives in folder; the main looper starts with it.</summary>
        public Phone(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            Current = this;
            main = new Thread(Loop) { IsBackground = true, Name = "main" };
            main.Start();
        }

        /// <summary>Points the phone's HTTP proxy at the given address, as an emulator's proxy setting does.</summary>
        public string Proxy
        {
            set { HttpClient.DefaultProxy = new WebProxy(value); }
        }

        internal string AndroidId
        {
            get
            {
                // The ID is shared by every app installed on this phone, unlike Android 8 and
                // later, where it differs for each app signing key and user.
                var file = Path.Combine(Folder, "android_id");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file);
            }
        }

        /// <summary>Installs the app found in folder, whose components live in the given assemblies.</summary>
        public void Install(string folder, params Assembly[] assemblies)
        {
            AppFolder = folder;
            var manifest = XElement.Load(Path.Combine(folder, "Properties", "AndroidManifest.xml"));
            Package = (string)manifest.Attribute("package");
            VersionCode = (int)manifest.Attribute(AndroidNs + "versionCode");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            Label = (string)manifest.Element("application").Attribute(AndroidNs + "label");
            Permissions.AddRange(manifest.Elements("uses-permission").Select(p => (string)p.Attribute(AndroidNs + "name")));
            DataDir = Path.Combine(Folder, "data", Package);
            Directory.CreateDirectory(DataDir);
            foreach (var assembly in assemblies)
            {
                components.AddRange(assembly.GetTypes().Where(t => t.IsDefined(typeof(ActivityAttribute)) || t.IsDefined(typeof(ServiceAttribute)) || t.IsDefined(typeof(ApplicationAttribute))));
                foreach (var kind in assembly.GetTypes().Where(t => t.DeclaringType?.Name == "Resource"))
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                        resourceNames[(int)field.GetValue(null)] = kind.Name + "/" + field.Name;
            }
            // Strings come only from Resources/values, so no folder for a locale is chosen, unlike
            // Android, which picks strings by the device's language.
            foreach (var values in Directory.GetFiles(Path.Combine(folder, "Resources", "values"), "*.xml"))
                foreach (var s in XElement.Load(values).Elements("string"))
                    strings[(string)s.Attribute("name")] = s.Value;
            Report("installed: " + Package + " " + VersionName + " (" + VersionCode + ")");
        }

        /// <summary>Creates the app's Application, then starts its launcher activity.</summary>
        public void Start()
        {
            RunOnMain(() =>
            {
                var type = components.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)));
                Application = type == null ? new Application() : (Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                Launch();
            });
            WaitIdle();
        }

        public void Report(string line)
        {
            lock (Log)
                Log.Add(line);
            Console.WriteLine(line);
        }

        internal string ResourceName(int id)
        {
            return resourceNames[id].Split('/')[1];
        }

        internal int ResourceId(string kind, string name)
        {
            return resourceNames.First(r => r.Value == kind + "/" + name).Key;
        }

        internal string GetString(int id)
        {
            return strings[ResourceName(id)];
        }

        internal Activity Top
        {
            get { return Stack.LastOrDefault(); }
        }

        // The main looper: lifecycle, broadcasts, posted work and the continuations of the app's awaits run here.
        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // A crash is only reported and the looper goes on with the next action, unlike
                // Android, where an uncaught exception ends the app's process.
                try { action(); }
                catch (Exception e) { Report("crash: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }

        internal bool OnMainThread
        {
            get { return Thread.CurrentThread == main; }
        }

        internal void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        void RunOnMain(Action action)
        {
            var done = new ManualResetEventSlim();
            Post(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }

        // Work that Android runs off the main thread: the page's calls into its JS interfaces and Firebase's services.
        void RunOnWorker(Action action)
        {
            try { Task.Run(action).Wait(); }
            catch (AggregateException e) { Report("crash: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message); }
        }

        /// <summary>Waits until the main looper is empty and no request of the app is on the network.</summary>
        public void WaitIdle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            for (int quiet = 0; quiet < 4 && DateTime.UtcNow < deadline; )
            {
                Thread.Sleep(25);
                quiet = Volatile.Read(ref busy) == 0 && Volatile.Read(ref requests) == 0 ? quiet + 1 : 0;
            }
        }

        /// <summary>Runs one of the launcher's commands and returns the lines it put on the log.</summary>
        public List<string> Run(string command)
        {
            int from;
            lock (Log)
                from = Log.Count;
            var words = Split(command);
            var arg = words.Count > 1 ? words[1] : null;
            switch (words.FirstOrDefault())
            {
                case "js": RunOnWorker(() => CallPage(arg, words.Skip(2).ToArray())); break;
                case "tap": RunOnMain(() => Tap(arg)); break;
                case "link": RunOnMain(() => TopWebView().FollowLink(arg)); break;
                case "launch": RunOnMain(Launch); break;
                case "back": RunOnMain(() => Top?.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back))); break;
                case "pause": RunOnMain(() => { Top?.PerformPause(); Top?.PerformStop(); Report("screen: home"); }); break;
                case "resume": RunOnMain(Launch); break;
                case "network": Network = arg == "on"; Report("network: " + arg); break;
                case "broadcast": RunOnMain(() => Application.SendBroadcast(new Intent(GarraBexAction).PutExtra(arg, true))); break;
                case "push": RunOnWorker(() => Push(words.Skip(1))); break;
                case "token": RunOnWorker(NewToken); break;
                case "notifications": foreach (var n in Shade) Report("notification " + n.Key.ToString("x8") + ": " + n.Value); break;
                case "open-notification": RunOnMain(() => OpenNotification(Convert.ToInt32(arg, 16))); break;
                case "location": RunOnMain(() => Geolocator.Move(double.Parse(arg, CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture))); break;
                case "finger": RunOnMain(() => { if (Finger == null) Report("finger: nothing is listening"); else Finger(arg == "ok"); }); break;
                case "install": OtherApps[arg] = words.Count > 2 ? words[2] : null; Report("installed: " + arg); break;
                case "prefs": ShowPreferences(); break;
                default: Report("unknown command: " + command); break;
            }
            WaitIdle();
            lock (Log)
                return Log.GetRange(from, Log.Count - from);
        }

        const string GarraBexAction = "com.service.obdelia.GarraBex";

        static List<string> Split(string command)
        {
            var words = new List<string>();
            for (int i = 0; i < command.Length; i++)
            {
                if (char.IsWhiteSpace(command[i]))
                    continue;
                int end = command[i] == '"' ? command.IndexOf('"', i + 1) : command.IndexOfAny(new[] { ' ', '\t' }, i);
                if (end < 0)
                    end = command.Length;
                words.Add(command[i] == '"' ? command.Substring(i + 1, end - i - 1) : command.Substring(i, end - i));
                i = end;
            }
            return words;
        }

        void CallPage(string name, string[] args)
        {
            var bridge = Enumerable.Reverse(Stack).SelectMany(a => a.Views<WebView>()).Select(w => w.Interfaces.GetValueOrDefault("AppCommunication")).FirstOrDefault(b => b != null);
            var method = bridge?.GetType().GetMethods().FirstOrDefault(m => (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == name && m.IsDefined(typeof(Java.Interop.ExportAttribute)));
            if (method == null)
            {
                Report("js: AppCommunication." + name + " is not a function");
                return;
            }
            // Arguments reach the method only as strings, or as bools for bool parameters, unlike
            // Android's JavaScript bridge, which converts JavaScript numbers for numeric
            // parameters.
            var values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(bool) ? (object)(args[i] == "true") : args[i]).ToArray();
            var result = method.Invoke(bridge, values);
            if (method.ReturnType != typeof(void))
                Report("js: " + name + " returned " + (result is bool b ? (b ? "true" : "false") : result));
        }

        void Tap(string idName)
        {
            var view = (Dialog?.View?.Find(idName)) ?? Top?.Views<View>().FirstOrDefault(v => v.IdName == idName);
            if (view == null || !view.Shown)
                Report("tap: " + idName + " is not on the screen");
            else
                view.PerformClick();
        }

        WebView TopWebView()
        {
            return Top.Views<WebView>().First();
        }

        internal void StartActivity(Intent intent)
        {
            var type = components.FirstOrDefault(t => t == intent.Component && typeof(Activity).IsAssignableFrom(t));
            if (type == null && intent.Type == "application/pdf" && !PdfViewer)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            // An intent for no component of the app is only reported, and only a PDF with
            // PdfViewer off throws ActivityNotFoundException, unlike Android, which throws
            // whenever no app handles an intent.
            if (type == null)
                Report("intent: " + intent);
            else
                Post(() => Create(type, intent));
        }

        void Create(Type type, Intent intent)
        {
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
                while (Stack.Any(a => a.GetType() == type))
                    Destroy(Top);
            var below = Top;
            below?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Stack.Add(activity);
            Report("screen: " + type.Name);
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            below?.PerformStop();
        }

        // The user taps the app's icon: back to its screens, or its launcher activity anew once they are closed.
        void Launch()
        {
            // Bringing the top activity back runs start and resume but no restart callback, unlike
            // Android, which calls OnRestart before OnStart after a stop.
            if (Top != null)
            {
                Report("screen: " + Top.GetType().Name);
                Top.PerformStart();
                Top.PerformResume();
                return;
            }
            Create(components.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true), new Intent());
        }

        void Destroy(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            Stack.Remove(activity);
        }

        internal void Finish(Activity activity)
        {
            if (!Stack.Contains(activity))
                return;
            bool top = activity == Top;
            Destroy(activity);
            if (top)
            {
                if (Top == null)
                    Report("screen: home");
                else
                    Launch();
            }
        }

        internal void SendBroadcast(Intent intent)
        {
            // Implicit broadcasts reach only the receivers registered at run time, as on Android 8 and later.
            Post(() =>
            {
                foreach (var receiver in Receivers.Where(r => r.filter.Action == intent.Action).Select(r => r.receiver).Distinct().ToList())
                    receiver.OnReceive(Application, intent);
            });
        }

        internal Android.App.Service CreateService(string action)
        {
            // A new instance is made on every call and no OnCreate runs, unlike Android, which
            // calls OnCreate on a service before it gets any work.
            var type = components.First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return (Android.App.Service)Activator.CreateInstance(type);
        }

        void NewToken()
        {
            Token = Guid.NewGuid().ToString("N");
            Report("firebase: new token " + Token);
            ((Firebase.Iid.FirebaseInstanceIdService)CreateService("com.google.firebase.INSTANCE_ID_EVENT")).OnTokenRefresh();
        }

        void Push(IEnumerable<string> pairs)
        {
            var data = pairs.ToDictionary(p => p.Split('=')[0], p => p.Substring(p.IndexOf('=') + 1));
            Report("firebase: message " + string.Join(", ", data.Select(d => d.Key + "=" + d.Value)));
            ((Firebase.Messaging.FirebaseMessagingService)CreateService("com.google.firebase.MESSAGING_EVENT")).OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
        }

        internal void Notify(int id, Notification notification)
        {
            Shade[id] = notification;
            Report("notification " + id.ToString("x8") + ": " + notification);
        }

        internal void Cancel(int id)
        {
            if (Shade.Remove(id))
                Report("notification " + id.ToString("x8") + " cancelled");
        }

        void OpenNotification(int id)
        {
            if (!Shade.TryGetValue(id, out var notification))
            {
                Report("notification " + id.ToString("x8") + " is not in the shade");
                return;
            }
            if (notification.AutoCancel)
                Shade.Remove(id);
            notification.ContentIntent.Send();
        }

        void ShowPreferences()
        {
            var folder = Path.Combine(DataDir, "shared_prefs");
            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder).OrderBy(f => f))
                    foreach (var entry in XElement.Load(file).Elements())
                        Report("prefs: " + Path.GetFileNameWithoutExtension(file) + " " + entry.Attribute("name").Value + "=" + ((string)entry.Attribute("value") ?? entry.Value));
        }

        class LooperContext : SynchronizationContext
        {
            readonly Phone phone;

            public LooperContext(Phone phone)
            {
                this.phone = phone;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                phone.Post(() => d(state));
            }

            // An async void method of the app (a receiver's OnReceive) keeps the phone busy until it has finished.
            public override void OperationStarted()
            {
                Interlocked.Increment(ref phone.busy);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref phone.busy);
            }
        }

        // Counts the app's HTTP requests that are on the network, so that WaitIdle waits for their answers.
        class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(System.Diagnostics.DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref requests);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
