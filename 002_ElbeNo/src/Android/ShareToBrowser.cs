/*
 * Opens a URL through an "Open with" chooser, so the user picks the handling app each time, and
 * then records the URL as a page view.
 */
using Android.Content;
using Android.Net;
using Android.App;
using ElbeNo.Shared;

namespace ElbeNo.Android
{
    public class ShareToBrowser
    {
        public ShareToBrowser()
        {
        }
        public static void Open(string url)
        {
            Uri uri;
            Intent browserIntent;
            Intent chooserIntent;
            uri = Uri.Parse(url);
            browserIntent = new Intent(Intent.ActionView);
            browserIntent.SetData(uri);
            chooserIntent = Intent.CreateChooser(browserIntent, "Open with");
            MainActivitySettings.activityContext.StartActivity(chooserIntent);

            Preferences.trackPageAnalytics(url);
        }
    }
}
