// Stand-in for the Android Support library (v4): NotificationCompat and NotificationManagerCompat (the phone's
// notification shade), ContextCompat (permissions granted from the manifest), and FingerprintManagerCompat (the
// phone's fingerprint sensor: the launcher's `finger ok|fail` reads a finger for the scan that is listening).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Device;

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// Ignored here, as are colour, vibration, sound and lights; Android rejects a
            /// notification posted without a valid small icon, which this stub never checks.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetColor(int argb) { return this; }
            public Builder SetVibrate(long[] pattern) { return this; }
            public Builder SetSound(Android.Net.Uri sound) { return this; }
            public Builder SetLights(int argb, int onMs, int offMs) { return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            Phone.Current.Notify(id, notification);
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Phone.Current.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Android.Support.V4.OS
{
    public class CancellationSignal
    {
    }
}

namespace Android.Support.V4.Hardware.Fingerprint
{
    public class FingerprintManagerCompat
    {
        public static FingerprintManagerCompat From(Context context)
        {
            return new FingerprintManagerCompat();
        }

        public bool IsHardwareDetected
        {
            get { return Phone.Current.FingerprintHardware; }
        }

        public bool HasEnrolledFingerprints
        {
            get { return Phone.Current.FingerEnrolled; }
        }

        /// <summary>
        /// The flags, handler and cancellation signal are ignored, so cancelling does not stop this
        /// scan, and no error or lockout is ever reported, unlike Android.
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, Android.Support.V4.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            Phone.Current.Report("finger: sensor listening");
            Phone.Current.Finger = match =>
            {
                if (!match)
                {
                    callback.OnAuthenticationFailed();
                    return;
                }
                Phone.Current.Finger = null;
                callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto));
            };
        }

        public class CryptoObject
        {
            public CryptoObject(Javax.Crypto.Cipher cipher)
            {
                Cipher = cipher;
            }

            public Javax.Crypto.Cipher Cipher { get; }
        }

        public class AuthenticationResult
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString) { }
            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString) { }
        }
    }
}
