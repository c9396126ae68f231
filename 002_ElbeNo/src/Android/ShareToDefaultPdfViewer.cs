/*
 * Opens a URL with a view intent typed application/pdf. It goes straight to a PDF-capable app, and
 * if none is installed it catches ActivityNotFoundException and shows a message instead.
 */
using Android.Content;
using Android.Net;
using ElbeNo.Shared;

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

            try
            {
                MainActivitySettings.activityContext.StartActivity(browserIntent);
            }
            catch (ActivityNotFoundException)
            {
                NativeMsgBox.Show("No app on this phone can open PDF files.");
            }
        }
    }
}
