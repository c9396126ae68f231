using System;
using System.IO;
using System.Threading.Tasks;
using Android.Media;

namespace ElbeNo.Android
{
    public class OBDELIAImage
    {
        /// <summary>
        /// Decodes the base64 image, dropping a "data:...;base64," prefix, saves it in the public
        /// Pictures folder as IDENTIFIER_OFFERID.png and has the media scanner add it to the gallery.
        /// </summary>
        public static async Task SaveBase64ToPhoneAsync(string data, string identifier, string offerId)
        {
            byte[] bytes = Convert.FromBase64String(data.Substring(data.IndexOf(',') + 1));
            string folder = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures).AbsolutePath;
            string path = Path.Combine(folder, identifier + "_" + offerId + ".png");
            await File.WriteAllBytesAsync(path, bytes);
            MediaScannerConnection.ScanFile(MainActivitySettings.activityContext, new string[] { path }, null, null);
        }
    }
}
