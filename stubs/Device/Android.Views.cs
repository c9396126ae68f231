// Stand-in for Android's Android.Views, Android.Widget and Android.Webkit: views inflated from the app's
// Resources/layout/NAME.xml with their ids and android:visibility, toasts, and a web view that keeps its
// settings, clients, JS interfaces and history. It renders nothing and runs no JavaScript.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Widget;
using Device;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
        }
    }

    public enum SoftInput
    {
        AdjustPan = 0x20,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public enum FocusSearchDirection
    {
        Down = 0x82,
    }

    public enum LayerType
    {
        Hardware = 2,
    }

    public class WindowManagerLayoutParams
    {
        public float ScreenBrightness { get; set; } = -1;

        public void CopyFrom(WindowManagerLayoutParams o)
        {
            ScreenBrightness = o.ScreenBrightness;
        }
    }

    public class Window
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        public WindowManagerLayoutParams Attributes
        {
            get { return attributes; }
            set { attributes = value; Phone.Current.Report("brightness: " + value.ScreenBrightness); }
        }
    }

    public class View
    {
        ViewStates visibility;
        internal string IdName;
        internal ViewGroup Parent;

        public int Id { get; internal set; }
        public bool Enabled { get; set; } = true;
        public event EventHandler Click;

        public ViewStates Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value && IdName != null)
                    Phone.Current.Report("view: " + IdName + " " + value);
                visibility = value;
            }
        }

        internal bool Shown
        {
            get { return visibility == ViewStates.Visible && (Parent == null || Parent.Shown); }
        }

        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        internal virtual IEnumerable<View> All()
        {
            yield return this;
        }

        internal View Find(string idName)
        {
            return All().FirstOrDefault(v => v.IdName == idName);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return All().FirstOrDefault(v => v.Id == id) as T;
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public bool RequestFocus(FocusSearchDirection direction)
        {
            // Always true, with no focus moved; Android returns false when the view cannot take
            // focus.
            return true;
        }

        public void SetLayerType(LayerType layerType, object paint)
        {
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal override IEnumerable<View> All()
        {
            return base.All().Concat(Children.SelectMany(c => c.All()));
        }
    }

    public class LayoutInflater
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>
        /// Root and attachToRoot are ignored, so the new view is never added to root; Android adds
        /// it and returns root when attachToRoot is true.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var phone = Phone.Current;
            return Create(XElement.Load(Path.Combine(phone.AppFolder, "Resources", "layout", phone.ResourceName(resource) + ".xml")));
        }

        View Create(XElement element)
        {
            // Any tag not listed becomes a LinearLayout, where Android's inflater throws for a
            // view class it cannot find.
            View view = element.Name.LocalName switch
            {
                "WebView" => new WebView(context),
                "Button" => new Button(),
                "TextView" => new TextView(),
                _ => new LinearLayout(),
            };
            view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(Phone.AndroidNs + "visibility") ?? "visible", true);
            var id = (string)element.Attribute(Phone.AndroidNs + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = Phone.Current.ResourceId("Id", view.IdName);
            }
            if (view is TextView text)
                text.Text = (string)element.Attribute(Phone.AndroidNs + "text");
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                {
                    var childView = Create(child);
                    childView.Parent = group;
                    group.Children.Add(childView);
                }
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public string Text { get; set; }

        public void SetText(int resid)
        {
            Text = Phone.Current.GetString(resid);
            Phone.Current.Report("text: " + IdName + " " + Text);
        }

        public void SetTextColor(Color color)
        {
        }
    }

    public class Button : TextView
    {
    }

    public class LinearLayout : ViewGroup
    {
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        string text;

        /// <summary>
        /// The duration is ignored; Show reports the text at once.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast { text = Phone.Current.GetString(resId) };
        }

        public void Show()
        {
            Phone.Current.Report("toast: " + text);
        }
    }
}

namespace Android.Webkit
{
    using Android.Views;

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public enum CacheModes
    {
        Default = -1,
        NoCache = 2,
    }

    public class CookieManager
    {
        public static void SetAcceptFileSchemeCookies(bool accept)
        {
        }
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public bool SupportZoom { get; private set; }

        public void SetAppCacheEnabled(bool flag) { AppCacheEnabled = flag; }
        public void SetSupportZoom(bool support) { SupportZoom = support; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebChromeClient
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }
    }

    public class WebView : View
    {
        WebViewClient client = new WebViewClient();
        WebChromeClient chromeClient = new WebChromeClient();
        readonly List<string> history = new List<string>();
        int current = -1;
        internal readonly Dictionary<string, object> Interfaces = new Dictionary<string, object>();

        public WebView(Context context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        public void SetWebChromeClient(WebChromeClient client) { chromeClient = client; }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            Interfaces[interfaceName] = obj;
        }

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // The base URL goes into history, where Android uses historyUrl for the history entry.
            Open(baseUrl, data.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("ENV:")) ?? baseUrl);
        }

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
                Phone.Current.Report("web: " + url);
            else
                Open(url, url);
        }

        void Open(string url, string shown)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current++;
            Loaded(shown);
        }

        // The page loads after the call returns, as on Android.
        void Loaded(string shown)
        {
            string url = history[current];
            Phone.Current.Post(() =>
            {
                Phone.Current.Report("web: " + shown);
                client.OnPageFinished(this, url);
                // Progress is reported once, at 100; Android may also report values before it.
                chromeClient.OnProgressChanged(this, 100);
            });
        }

        internal void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        public bool CanGoBack() { return current > 0; }
        public bool CanGoForward() { return current < history.Count - 1; }

        /// <summary>
        /// There is no CanGoBack check: at the first entry, current drops to -1 and
        /// history[current] throws, where Android's GoBack does nothing.
        /// </summary>
        public void GoBack()
        {
            current--;
            Loaded("back to " + history[current]);
        }

        public void Destroy()
        {
            history.Clear();
            current = -1;
        }
    }
}
