/*
 * TelephonyId returns the device's Settings.Secure ANDROID_ID, which JSBridge uses for its
 * installation call. TelephonyName joins the platform, model and version with spaces and
 * upper-cases the result.
 */
using System;
using System.Text;
using Android.Content;
using Android.Provider;
using Plugin.DeviceInfo;

namespace ElbeNo.Android
{
    public class Telephony
    {
        public static string TelephonyId(Context context)
        {
            return Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
        }

        public static string TelephonyName()
        {
            return (CrossDeviceInfo.Current.Platform + " " + CrossDeviceInfo.Current.Model + " " + CrossDeviceInfo.Current.Version).ToUpper();
        }
    }
}
