/*
 * Stores a password encrypted under a fingerprint-unlocked cipher and later decrypts it to log the
 * user in. TouchIDAuthentication checks the hardware, lock screen, enrolled fingerprints and
 * UseFingerprint permission. It then shows the dialog fragment and starts a
 * FingerprintManagerCompat scan with a CryptoObject from CryptoObjectHelper. On success the
 * encrypt callback writes the ciphertext as spaced hex to shared preferences. The decrypt callback
 * reads it back, decodes and deciphers it, and fires BiometricLoginSuccess through OBDELIAWebView.
 * Their shared base dismisses the fragment on success and turns its status text red on failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime;

using Android;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Hardware.Fingerprint;
using Android.App;
using Android.Util;
using Plugin.CurrentActivity;
using System.IO;
using System.Security.Cryptography;
using Android.Support.V4.OS;
using Android.Graphics;
using Android.Widget;
using Javax.Crypto;
using Java.Lang;

namespace ElbeNo.Android.Libraries.TouchID
{
    /// <summary>
    /// Selects how the dialog fragment is initialised: Authenticate passes decrypt and SavePassword
    /// passes encrypt.
    /// </summary>
    public enum DiagMode
    {
        encrypt,
        decrypt,
    }

    /// <summary>
    /// Base scan callback that turns errors, help messages and rejected fingers into a red status
    /// line on the fragment's fingerprint_status view, and dismisses the fragment on success.
    /// </summary>
    internal class FingerPrintAuthenticationCallback : FingerprintManagerCompat.AuthenticationCallback
    {
        /// <summary>
        /// Built from the base type's name, so both derived callbacks log under this same tag.
        /// </summary>
        protected static readonly string TAG = "X:" + typeof(FingerPrintAuthenticationCallback).Name;

        protected readonly FingerprintManagerApiDialogFragment _fragment;

        protected static readonly byte[] SECRET_BYTES = { 0, 0, 0, 0, 0, 0, 0, 0, 0 };

        public FingerPrintAuthenticationCallback(FingerprintManagerApiDialogFragment frag)
        {
            _fragment = frag;
        }

        /// <summary>
        /// Only defers to the base; the derived classes override this to use the unlocked cipher.
        /// </summary>
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            base.OnAuthenticationSucceeded(result);
        }

        /// <summary>
        /// Closing the dialog is the only success signal given here; derived callbacks do their own
        /// work around this call.
        /// </summary>
        protected void ReportSuccess()
        {
            _fragment.Dismiss();
        }

        /// <summary>
        /// An id of -1 means show nothing, so a user-cancelled scan leaves the status text
        /// unchanged. Any other id shows the generic authentication_failed string, not
        /// errorMessage.
        /// </summary>
        protected void ReportScanFailure(int errMsgId, string errorMessage)
        {
            if (errMsgId != -1)
            {
                TextView v = _fragment.View.FindViewById<TextView>(Resource.Id.fingerprint_status);
                v.SetText(Resource.String.authentication_failed);
                v.SetTextColor(Color.Red);
            }
        }

        /// <summary>
        /// Does nothing when no fragment was supplied; otherwise it shows the same red failure text
        /// as a scan failure.
        /// </summary>
        protected void ReportAuthenticationFailed()
        {
            if (_fragment != null)
            {
                TextView v = _fragment.View.FindViewById<TextView>(Resource.Id.fingerprint_status);
                v.SetText(Resource.String.authentication_failed);
                v.SetTextColor(Color.Red);
            }
        }

        public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
        {
            // Error code 5 is ignored only when the fragment is not set to scan in OnResume. Every
            // other code is shown, and so is code 5 while that flag is set.
            bool ignoreError = errMsgId == 5 && !_fragment.ScanForFingerprintsInOnResume;
            var fullErrorMsg = string.Format("OnAuthenticationError: {0}:`{1}`.", errMsgId, errString);
            // A user cancellation takes precedence over the ignore check and, through the -1 id,
            // changes nothing on screen. Example: errMsgId 7 with UserCancelledScan true leads to
            // ReportScanFailure(-1), so the UI does not change and the log line gets no suffix.
            if (_fragment.UserCancelledScan)
            {
                var cancelMessage = "Scan cancelled by user";
                ReportScanFailure(-1, cancelMessage);
            }
            else if (!ignoreError)
            {
                ReportScanFailure(errMsgId, errString.ToString());
                fullErrorMsg += " Reporting the error.";
            }
            else { fullErrorMsg += " Ignoring the error."; }

            Log.Debug(TAG, fullErrorMsg);
        }

        /// <summary>
        /// The framework calls this for a fingerprint that was read but not recognised; the failure
        /// is only logged and shown.
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            Log.Info(TAG, "Authentication failed.");
            ReportAuthenticationFailed();
        }

        public override void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
        {
            Log.Debug(TAG, "OnAuthenticationHelp: {0}:`{1}`", helpMsgId, helpString);
            // Any help id other than -1 shows the same failure text as a rejected finger.
            ReportScanFailure(helpMsgId, helpString.ToString());
        }
    }

    /// <summary>
    /// Encrypt-mode callback that holds the password to protect until the scan unlocks the cipher.
    /// </summary>
    internal class FingerPrintEncryptPasswordCallback : FingerPrintAuthenticationCallback
    {
        Context context;
        string password;

        public FingerPrintEncryptPasswordCallback(FingerprintManagerApiDialogFragment frag, Context context, string password) : base(frag)
        {
            this.context = context;
            this.password = password;
        }

        /// <summary>
        /// Turns bytes into lowercase two-digit hex separated by spaces; for example {0x0A, 0xFF}
        /// becomes "0a ff". decodeBytes in the decrypt callback reverses this format.
        /// </summary>
        public string encodeBytes(byte[] data)
        {
            return string.Join(" ", data.Select((byte b) => b.ToString("x2")).ToArray());
        }


        /// <summary>
        /// Writes under the same preferences file and key that getSaveEncryptedPassword reads,
        /// replacing any earlier value; Commit writes synchronously.
        /// </summary>
        private void saveEncryptedPassword(string encryptedPassword)
        {
            var prefs = context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();
            prefs.PutString("EncryptedPassword", encryptedPassword);
            prefs.Commit();
        }

        /// <summary>
        /// Returns false without saving for a null or empty password, a null cipher, or any Java
        /// Throwable raised during encryption. It returns true only after the hex ciphertext is
        /// stored.
        /// </summary>
        public bool EncryptPassword(string password, Cipher cipher)
        {
            try
            {
                if (password == null || password.Length == 0)
                {
                    Log.Debug("FINGERPRINT_ENCRYPT", "Password is empty");
                    return false;
                }

                if (cipher == null)
                {
                    Log.Debug("FINGERPRINT_ENCRYPT", "Could not create cipher");
                    return false;
                }

                MemoryStream encoded = new MemoryStream();
                // Plaintext written to this stream is encrypted with the authenticated cipher and
                // collected in the memory buffer.
                CipherOutputStream cos = new CipherOutputStream(encoded, cipher);

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(password);

                cos.Write(bytes);
                cos.Flush();
                // Close finishes the cipher and writes its final block into the buffer, so the
                // bytes must only be read after this call.
                cos.Close();
                // The stored text is the spaced hex form produced by encodeBytes.
                string base64encodedPassword = encodeBytes(encoded.ToArray());
                saveEncryptedPassword(base64encodedPassword);
            }
            catch (Throwable e)
            {
                Log.Debug("FINGERPRINT_ENCRYPT", "Encryption failed " + e.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// With a cipher, the dialog closes only if the password was encrypted and saved. Without a
        /// cipher the scan counts as plain success and nothing is stored.
        /// </summary>
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            Log.Debug(TAG, "OnAuthenticationSucceeded");

            if (result.CryptoObject.Cipher != null)
            {
                try
                {
                    // Encrypts the password given to the constructor, not a value read from the
                    // dialog.
                    if (EncryptPassword(password, result.CryptoObject.Cipher))
                        ReportSuccess();
                    else
                        ReportAuthenticationFailed();
                }
                catch (BadPaddingException e)
                {
                    Log.Error(TAG, "Failed to encrypt the data with the generated key." + e?.ToString());
                    ReportAuthenticationFailed();
                }
                catch (IllegalBlockSizeException e)
                {
                    Log.Error(TAG, "Failed to encrypt the data with the generated key." + e?.ToString());
                    ReportAuthenticationFailed();
                }
            }
            else
            {
                Log.Debug(TAG, "Fingerprint authentication succeeded.");
                ReportSuccess();
            }
        }
    }

    /// <summary>
    /// Decrypt-mode callback that recovers the stored password once the scan unlocks the cipher.
    /// </summary>
    internal class FingerPrintDecryptPasswordCallback : FingerPrintAuthenticationCallback
    {
        Context context;

        public FingerPrintDecryptPasswordCallback(FingerprintManagerApiDialogFragment frag, Context context) : base(frag)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns null when nothing has been saved under EncryptedPassword, and decipher then
        /// skips decryption.
        /// </summary>
        private string getSaveEncryptedPassword()
        {
            var prefs = context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private);
            if (prefs != null)
                return prefs.GetString("EncryptedPassword", null);
            return null;
        }

        /// <summary>
        /// Maps one hex digit of either case to 0–15, for example 'c' or 'C' to 12, and any other
        /// character to -1.
        /// </summary>
        private static int hexToBin(char ch)
        {
            if ('0' <= ch && ch <= '9') return ch - '0';
            if ('A' <= ch && ch <= 'F') return ch - 'A' + 10;
            if ('a' <= ch && ch <= 'f') return ch - 'a' + 10;
            return -1;
        }
        /// <summary>
        /// Parses encodeBytes output by removing spaces and turning each pair of digits into one
        /// byte. Example: "0a ff" becomes "0aff", whose pairs (0,10) and (15,15) give {10, 255}. An
        /// odd digit count or a non-hex character throws IllegalArgumentException.
        /// </summary>
        private byte[] decodeBytes(string s)
        {
            s = s.Replace(" ", "");
            int len = s.Length;
            if (len % 2 != 0)
                throw new Java.Lang.IllegalArgumentException("hexBinary needs to be even-length: " + s);
            byte[] output = new byte[len / 2];
            for (int i = 0; i < len; i += 2)
            {
                int h = hexToBin(s[i]);
                int l = hexToBin(s[i + 1]);
                if (h == -1 || l == -1)
                    throw new Java.Lang.IllegalArgumentException("contains illegal character for hexBinary: " + s);

                output[i / 2] = (byte)(h * 16 + l);
            }

            return output;
        }


        /// <summary>
        /// Returns null when no password was saved; otherwise it decodes the stored hex and runs it
        /// through the cipher.
        /// </summary>
        private string decipher(Cipher cipher)
        {

            string resultPassword = null;
            string base64encodedPassword = getSaveEncryptedPassword();
            if (base64encodedPassword != null)
            {
                CipherInputStream cis = new CipherInputStream(new MemoryStream(decodeBytes(base64encodedPassword)), cipher);

                System.Collections.ArrayList bytes = new System.Collections.ArrayList();
                int d = -1;
                // Reads one decrypted byte at a time until the stream returns -1 at the end.
                while ((d = cis.Read()) != -1)
                {
                    bytes.Add((byte)d);
                }
                cis.Close();

                var decipheredBytes = new byte[bytes.Count];
                for (var i = 0; i < bytes.Count; i++)
                {
                    decipheredBytes[i] = (byte)bytes[i];
                }

                // Decodes as UTF-8, matching how EncryptPassword turned the password into bytes.
                resultPassword = System.Text.Encoding.UTF8.GetString(decipheredBytes);
            }
            return resultPassword;
        }


        /// <summary>
        /// The dialog is dismissed before the event fires; when no password was stored, the event
        /// carries null.
        /// </summary>
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            Log.Debug(TAG, "OnAuthenticationSucceeded");

            if (result.CryptoObject.Cipher != null)
            {
                try
                {
                    string password = decipher(result.CryptoObject.Cipher);
                    ReportSuccess();
                    // Hands the recovered password to the web view as the BiometricLoginSuccess
                    // event.
                    OBDELIAWebView.FireEvent("BiometricLoginSuccess", password);
                }
                catch (BadPaddingException e)
                {
                    Log.Error(TAG, "Failed to encrypt the data with the generated key." + e?.ToString());
                    ReportAuthenticationFailed();
                }
                catch (IllegalBlockSizeException e)
                {
                    Log.Error(TAG, "Failed to encrypt the data with the generated key." + e?.ToString());
                    ReportAuthenticationFailed();
                }
            }
            else
            {
                Log.Debug(TAG, "Fingerprint authentication succeeded.");
                ReportSuccess();
            }
        }
    }



    /// <summary>
    /// Each public call checks eligibility first and starts a scan only when the device qualifies
    /// and the UseFingerprint permission is granted; otherwise it returns silently.
    /// </summary>
    public class TouchIDAuthentication
    {
        private static readonly string DIALOG_FRAGMENT_TAG = "fingerprint_auth_fragment";
        private static readonly string TAG = "X:OBDELIATouchID";


        private CryptoObjectHelper CryptObjectHelper { get; set; }

        /// <summary>
        /// Set only by CheckFingerprintEligibility and read right after each call to it.
        /// </summary>
        private bool canScan;

        private Context context;
        private KeyguardManager keyguardManager;
        private FingerprintManagerCompat fingerPrintManager;
        private FingerprintManagerApiDialogFragment _dialogFrag;
        private CancellationSignal _cancellationSignal;

        /// <summary>
        /// The dialog fragment and crypto helper are created once here and reused by every
        /// Authenticate and SavePassword call.
        /// </summary>
        public TouchIDAuthentication(Context context)
        {
            canScan = false;

            this.context = context;
            fingerPrintManager = FingerprintManagerCompat.From(context);
            keyguardManager = this.context.GetSystemService(Context.KeyguardService) as KeyguardManager;

            _dialogFrag = FingerprintManagerApiDialogFragment.NewInstance();
            CryptObjectHelper = new CryptoObjectHelper(context);
        }

        public void Authenticate()
        {
            // Does nothing at all when getLastIv returns null.
            if (CryptObjectHelper.getLastIv() != null)
            {
                CheckFingerprintEligibility();
                if (canScan)
                {
                    if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseFingerprint) == Permission.Granted)
                    {
                        _dialogFrag.Init(ElbeNo.Android.Libraries.TouchID.DiagMode.decrypt, true);
                        // The fragment is shown on whichever activity CrossCurrentActivity holds,
                        // which MainApplication keeps set to the latest created, started or
                        // resumed activity.
                        _dialogFrag.Show(CrossCurrentActivity.Current.Activity.FragmentManager, DIALOG_FRAGMENT_TAG);

                        fingerPrintManager = FingerprintManagerCompat.From(context);
                        _cancellationSignal = new CancellationSignal();
                        // The cipher is built in decrypt mode, pairing with the encrypt-mode
                        // cipher used by SavePassword. The scan result goes to a new decrypt
                        // callback bound to the shared fragment.
                        fingerPrintManager.Authenticate(CryptObjectHelper.BuildCryptoObject(Javax.Crypto.CipherMode.DecryptMode), 0, _cancellationSignal, new FingerPrintDecryptPasswordCallback(_dialogFrag, context), null);
                    }
                }
            }
        }

        /// <summary>
        /// The password is encrypted and stored only later, in the callback, after a successful
        /// fingerprint scan.
        /// </summary>
        public void SavePassword(string password)
        {
            CheckFingerprintEligibility();
            if (canScan)
            {
                if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseFingerprint) == Permission.Granted)
                {
                    _dialogFrag.Init(ElbeNo.Android.Libraries.TouchID.DiagMode.encrypt, true);
                    _dialogFrag.Show(CrossCurrentActivity.Current.Activity.FragmentManager, DIALOG_FRAGMENT_TAG);

                    fingerPrintManager = FingerprintManagerCompat.From(context);
                    _cancellationSignal = new CancellationSignal();
                    fingerPrintManager.Authenticate(CryptObjectHelper.BuildCryptoObject(Javax.Crypto.CipherMode.EncryptMode), 0, _cancellationSignal, new FingerPrintEncryptPasswordCallback(_dialogFrag, context, password), null);
                }
            }
        }

        /// <summary>
        /// Checks the hardware, then a secure lock screen, then enrolled fingerprints, and stops at
        /// the first failure with its message; an empty string means eligible. canScan is reset to
        /// true on entry, so each call reflects the current device state.
        /// </summary>
        public string CheckFingerprintEligibility()
        {
            canScan = true;
            if (!fingerPrintManager.IsHardwareDetected)
            {
                canScan = false;
                return "Fingerprint Scanner unavailable";
            }
            if (!keyguardManager.IsKeyguardSecure)
            {
                canScan = false;
                return "Keyguard Disabled";
            }
            if (!fingerPrintManager.HasEnrolledFingerprints)
            {
                canScan = false;
                return "No Fingerprints Enrolled";
            }
            return string.Empty;
        }


        /// <summary>
        /// Has an event-handler signature and re-runs the eligibility check. It creates a fresh
        /// dialog fragment when the device is eligible and sets it to null otherwise, writing the
        /// reason to the console.
        /// </summary>
        private void RecheckEligibility(object sender, EventArgs eventArgs)
        {
            string fingerprintScanEligibilityResult = CheckFingerprintEligibility();
            if (canScan)
            {
                _dialogFrag = FingerprintManagerApiDialogFragment.NewInstance();
            }
            else
            {
                Log.Debug(TAG, "This device is still ineligiblity for fingerprint authentication. ");
                _dialogFrag = null;
                System.Console.WriteLine("Can't use this device for the sample. " + fingerprintScanEligibilityResult);
            }
        }
    }
}
