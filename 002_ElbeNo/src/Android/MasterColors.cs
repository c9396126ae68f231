using Android.Graphics;

namespace ElbeNo.Android
{
    /// <summary>
    /// The customer's colours: the background of the in-app browser and the accent of push
    /// notifications.
    /// </summary>
    public class MasterColors
    {
        static Color masterBackgroundColor;
        static Color masterNotificationBackgroundColor;

        public static void SetMasterBackgroundColor(int r, int g, int b)
        {
            masterBackgroundColor = Color.Rgb(r, g, b);
        }

        public static Color GetMasterBackgroundColor()
        {
            return masterBackgroundColor;
        }

        public static void SetMasterNotificationBackgroundColor(int r, int g, int b)
        {
            masterNotificationBackgroundColor = Color.Rgb(r, g, b);
        }

        public static Color GetMasterNotificationBackgroundColor()
        {
            return masterNotificationBackgroundColor;
        }
    }
}
