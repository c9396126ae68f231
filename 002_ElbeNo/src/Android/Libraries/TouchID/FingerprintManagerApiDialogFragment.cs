using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ElbeNo.Android.Libraries.TouchID
{
    /// <summary>
    /// The dialog shown while the fingerprint sensor listens. Its fingerprint_status text reports a
    /// failed scan; its cancel button marks the scan as cancelled by the user and closes it.
    /// </summary>
    public class FingerprintManagerApiDialogFragment : DialogFragment
    {
        public bool ScanForFingerprintsInOnResume { get; private set; } = true;
        public bool UserCancelledScan { get; private set; }

        public static FingerprintManagerApiDialogFragment NewInstance()
        {
            return new FingerprintManagerApiDialogFragment();
        }

        public void Init(DiagMode mode, bool startScanning)
        {
            ScanForFingerprintsInOnResume = startScanning;
            UserCancelledScan = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fingerprint_dialog_content, container, false);
            Button cancelButton = v.FindViewById<Button>(Resource.Id.cancel_button);
            cancelButton.Click += (sender, e) =>
            {
                UserCancelledScan = true;
                Dismiss();
            };
            return v;
        }
    }
}
