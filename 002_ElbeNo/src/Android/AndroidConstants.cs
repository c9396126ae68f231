/*
 * Holds two compile-time string constants for the Android side, plus an empty constructor.
 */
namespace ElbeNo.Android
{
    public class AndroidConstants
    {
        public const string gcmSenderId = "YOUR_GCM_SENDER_ID";
        public const string intentBackgroundServiceName = "com.service.obdelia.GarraBex";

        public AndroidConstants()
        {
        }
    }
}
