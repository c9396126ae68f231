/*
 * Static holders for the main activity, its context, its icon resource and its WebView, plus the
 * in-app browser activity and its WebView, which InAppBrowserActivity sets and clears.
 */
using System;
using Android.Content;
using Android.Webkit;

namespace ElbeNo.Android
{
    public class MainActivitySettings
    {
        public static Type activityType { get; set; }
        public static Context activityContext { get; set; }
        public static int drawableIcon { get; set; }
        public static WebView web_view { get; set; }
    }

    public class InAppBrowserActivitySettings
    {
        public static global::Android.App.Activity activity { get; set; }
        public static WebView web_view { get; set; }
    }
}
