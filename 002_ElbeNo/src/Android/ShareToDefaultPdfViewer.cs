using Android.Content;
using Android.Net;

namespace ElbeNo.Android
{
    public class ShareToDefaultPdfViewer
    {
        public ShareToDefaultPdfViewer()
        {
        }

        public static void Open(string url)
        {
            Uri uri;
            Intent browserIntent;
            uri = Uri.Parse(url);
            browserIntent = new Intent(Intent.ActionView);
            browserIntent.SetDataAndType(uri, "application/pdf");

            MainActivitySettings.activityContext.StartActivity(browserIntent);
        }
    }
}
