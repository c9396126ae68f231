/*
 * Gives the app its WebView plumbing: opening URLs in a separate in-app browser activity, pushing
 * events into the main page by running JavaScript, and configuring WebViews. Configured views get
 * clients that send phone, mail, store and PDF links to other apps and hide the loading layout
 * once a page finishes loading. A view created with a JSBridge is treated as the main app view and
 * loads without caching. A view created without one is a general browser with normal caching.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ElbeNo.Shared;

namespace ElbeNo.Android
{
    public class OBDELIAWebView
    {
        public static void ShowInAppBrowser(string url)
        {
            // The URL travels in the "website" extra that InAppBrowserActivity.OnCreate reads.
            Intent intent = new Intent(MainActivitySettings.activityContext, typeof(InAppBrowserActivity));
            Bundle bundle = new Bundle();
            bundle.PutString("website", url);
            intent.PutExtras(bundle);
            MainActivitySettings.activityContext.StartActivity(intent);

            // Unlike JSBridge's tracking methods, this logs the page view without checking
            // connectivity first.
            Preferences.trackPageAnalytics(url);
        }

        public static void FireEvent(string EventName, object Data)
        {
            // Posting to the main looper lets this be called from any thread, since WebView calls
            // must run on the UI thread.
            using (var h = new Handler(Looper.MainLooper))
            {
                h.Post(() =>
                {
                    // Data's ToString is inserted raw, so callers pass JavaScript literals: 1
                    // produces "fireEvent('Name', 1);", and a string must already carry quotes or
                    // come from ToJson.
                    MainActivitySettings.web_view.LoadUrl("javascript:MtDroid.App.fireEvent('" + EventName + "', " + Data?.ToString() + ");");
                });
            }
        }

        public enum BrowserType
        {
            Main,
            InApp
        }

        public static WebView CreateClient(string url, bool isLocal, WebView web_view, BrowserType browserType, JSBridge jsbridge = null, LinearLayout animationLayout = null, Button backBtn = null, Button forwardBtn = null)
        {
            web_view.SetWebViewClient(new LocalWebViewClient(backBtn, forwardBtn)
            {
                animationLayout = animationLayout,
                browserType = browserType
            });
            web_view.SetWebChromeClient(new LocalWebChromeClient()
            {
                animationLayout = animationLayout,
                browserType = browserType
            });
            web_view.Settings.JavaScriptEnabled = true;
            web_view.Settings.DomStorageEnabled = true;

            // The bridge is exposed to page scripts as window.AppCommunication.
            if (jsbridge != null)
            {
                web_view.AddJavascriptInterface(jsbridge, "AppCommunication");
            }

            // A bridge marks the main app view, which clears its cache and never caches. Without
            // one, the view caches normally and may use file access, the app cache and file-scheme
            // cookies.
            if (jsbridge != null)
            {
                web_view.ClearCache(true);
                web_view.Settings.CacheMode = CacheModes.NoCache;
            }
            else
            {
                web_view.Settings.CacheMode = CacheModes.Default;
                web_view.Settings.AllowFileAccess = true;
                web_view.Settings.SetAppCacheEnabled(true);
                global::Android.Webkit.CookieManager.SetAcceptFileSchemeCookies(true);
            }

            web_view.RequestFocus(global::Android.Views.FocusSearchDirection.Down);
            web_view.SetLayerType(global::Android.Views.LayerType.Hardware, null);
            web_view.Settings.LoadWithOverviewMode = true;
            web_view.Settings.UseWideViewPort = true;
            web_view.Settings.SetSupportZoom(true);
            web_view.Settings.BuiltInZoomControls = true;
            web_view.Settings.DisplayZoomControls = false;
            // Universal access from file URLs is granted only to locally loaded content.
            web_view.Settings.AllowUniversalAccessFromFileURLs = isLocal;
            web_view.SetBackgroundColor(Color.Transparent);

            if (isLocal)
            {
                string content = WebViewHtml.GetIndexHtmlAsString(url);
                // The base URL makes relative paths in the generated HTML resolve inside the app's
                // assets/ng folder.
                web_view.LoadDataWithBaseURL("file:///android_asset/ng/", content, "text/html","UTF-8", null);
            }
            else
            {
                web_view.LoadUrl(url);
            }

            return web_view;
        }
    }

    public class LocalWebChromeClient : WebChromeClient
    {
        public LinearLayout animationLayout;
        public OBDELIAWebView.BrowserType browserType;
        public override void OnProgressChanged(WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);

            // At 100 percent the loading layout is hidden. The in-app browser reveals itself here,
            // while the main view waits for JSBridge.ApplicationIsReady.
            if (newProgress == 100)
            {
                if (animationLayout != null)
                {
                    animationLayout.Visibility = ViewStates.Gone;
                }

                if (browserType == OBDELIAWebView.BrowserType.InApp)
                {
                    view.Visibility = ViewStates.Visible;
                }
            }
        }
    }

    public class LocalWebViewClient : WebViewClient
    {
        public LinearLayout animationLayout;
        public OBDELIAWebView.BrowserType browserType;
        private readonly Button _backBtn;
        private readonly Button _forwardBtn;

        public LocalWebViewClient(Button backBtn, Button forwardBtn)
        {
            _backBtn = backBtn;
            _forwardBtn = forwardBtn;
        }

        /// <summary>
        /// Returning true means another app handled the link and the WebView stays on its page;
        /// anything unmatched falls through to normal loading. Tests run in order on the
        /// lower-cased URL.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (url.ToLower().StartsWith("tel:"))
            {
                global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(url);
                Intent intent = new Intent(Intent.ActionDial, uri);
                MainActivitySettings.activityContext.StartActivity(intent);
                return true;
            }
            else if (url.ToLower().StartsWith("mailto:"))
            {
                MailTo MT = MailTo.Parse(url);
                Intent intent = new Intent(Intent.ActionSend);
                // Email recipient and CC extras must be string arrays, so each parsed value is
                // wrapped in a one-element array.
                intent.PutExtra(Intent.ExtraEmail, new string[] { MT.To });
                intent.PutExtra(Intent.ExtraText, MT.Body);
                intent.PutExtra(Intent.ExtraSubject, MT.Subject);
                intent.PutExtra(Intent.ExtraCc, new string[] { MT.Cc });
                // The message/rfc822 type limits the targets to apps that handle email.
                intent.SetType("message/rfc822");
                MainActivitySettings.activityContext.StartActivity(intent);
                return true;
            }
            else if (url.ToLower().IndexOf("play.google.com") > -1 || url.ToLower().IndexOf("market://") > -1)
            {
                Intent i = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                MainActivitySettings.activityContext.StartActivity(i);
                return true;
            } else if (url.ToLower().IndexOf(".pdf") > -1 && browserType == OBDELIAWebView.BrowserType.InApp)
            {
                Intent i = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                MainActivitySettings.activityContext.StartActivity(i);
                InAppBrowserActivitySettings.activity.Finish();
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }

        public override void OnPageFinished(WebView webView, string url)
        {
            base.OnPageFinished(webView, url);
            // The buttons are passed as a pair, so the back button's presence gates both updates.
            if (_backBtn != null)
            {
                _backBtn.Enabled = webView.CanGoBack();
                _forwardBtn.Enabled = webView.CanGoForward();
            }
        }
    }

    [Activity(
        Label = "InAppBrowserActivity",
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation,
		HardwareAccelerated = true
		)]
    public class InAppBrowserActivity : Activity
    {
        WebView web_view;
        Button btnCloseBrowser;
        LinearLayout layoutAnimation;
        protected override void OnCreate(Bundle bundle)
        {
            // Window features must be requested before the content view is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            string url = Intent.GetStringExtra("website");
            SetContentView(Resource.Layout.CustomBrowser);
            btnCloseBrowser = FindViewById<Button>(Resource.Id.btnCloseBrowser);
            layoutAnimation = FindViewById<LinearLayout>(Resource.Id.layoutAnimation);
            web_view = new WebView(ApplicationContext);
            // The view returned is the layout's wvBrowser, set up as a remote, non-local in-app
            // browser with no bridge and no navigation buttons.
            web_view = OBDELIAWebView.CreateClient(url, false, FindViewById<WebView>(Resource.Id.wvBrowser), OBDELIAWebView.BrowserType.InApp, null, FindViewById<LinearLayout>(Resource.Id.layoutAnimation), null, null);

            web_view.SetBackgroundColor(MasterColors.GetMasterBackgroundColor());
            btnCloseBrowser.SetBackgroundColor(MasterColors.GetMasterBackgroundColor());
            layoutAnimation.SetBackgroundColor(MasterColors.GetMasterBackgroundColor());

            btnCloseBrowser.Click += delegate {
                Finish();
            };
            // Stored statically so LocalWebViewClient can close this activity when a PDF link
            // opens elsewhere.
            InAppBrowserActivitySettings.activity = this;
            InAppBrowserActivitySettings.web_view = web_view;
        }
        public override bool OnKeyDown([global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back moves through the page history first and leaves the activity only when there is
            // nothing to go back to.
            if (keyCode == Keycode.Back && web_view.CanGoBack())
            {
                web_view.GoBack();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The WebView is destroyed and the static references are cleared, so nothing keeps
            // pointing at a finished activity.
            web_view.Destroy();
            InAppBrowserActivitySettings.activity = null;
            InAppBrowserActivitySettings.web_view = null;
        }
    }
}
