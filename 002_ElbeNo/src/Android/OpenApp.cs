/*
 * Opens another app by package id. Depending on whether the app is installed and which URLs are
 * given, it uses a deep link, the app's launch intent, its store page through a market URI, or an
 * in-app browser page.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
namespace ElbeNo.Android
{
    /// <summary>
    /// OpenApp
    /// </summary>
    public class OpenApp
    {
        /// <summary>
        /// Googles the package.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="app_url">The application URL.</param>
        /// <param name="web_url">The web URL.</param>
        public static void GooglePackage(string packageId, string app_url = "", string web_url = "")
        {
            Context context = MainActivitySettings.activityContext;
            // Null means the package is not installed or has no launchable activity.
            Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageId);
            if (intent == null)
            {
                // Not installed: a given web_url wins over the store page, which is used only when
                // web_url is empty.
                if (string.IsNullOrEmpty(web_url))
                {
                    intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + packageId));
                }
                else
                {
                    OBDELIAWebView.ShowInAppBrowser(web_url);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(app_url))
            {
                intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(app_url));
                // When no activity handles app_url, fall back to web_url if given, else to the
                // plain launch intent. Example: the app is installed, app_url is set but has no
                // handler, and web_url is empty, so the app opens normally.
                if (context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count <= 0)
                {
                    if (string.IsNullOrEmpty(web_url))
                    {
                        intent = context.PackageManager.GetLaunchIntentForPackage(packageId);
                    }
                    else
                    {
                        OBDELIAWebView.ShowInAppBrowser(web_url);
                        return;
                    }
                }
            }
            // Reached with the launch intent, a handled app_url or the market URI; the browser
            // paths return earlier.
            context.StartActivity(intent);
        }
    }
}
