using System;
using Android.Content;
using Android.Security.Keystore;
using Android.Support.V4.Hardware.Fingerprint;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace ElbeNo.Android.Libraries.TouchID
{
    /// <summary>
    /// Builds the CryptoObject that the fingerprint scan unlocks: an AES/CBC/PKCS7 cipher whose key
    /// lives in the Android keystore and is made on first use. Encrypt mode stores the cipher's IV in
    /// "RunningAssistant.preferences"; decrypt mode initialises the cipher with it.
    /// </summary>
    public class CryptoObjectHelper
    {
        static readonly string KEY_NAME = "com.obdelia.touchid.key";
        static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        static readonly string TRANSFORMATION = KeyProperties.KeyAlgorithmAes + "/" + KeyProperties.BlockModeCbc + "/" + KeyProperties.EncryptionPaddingPkcs7;

        readonly Context context;
        readonly KeyStore keystore;

        public CryptoObjectHelper(Context context)
        {
            this.context = context;
            keystore = KeyStore.GetInstance(KEYSTORE_NAME);
            keystore.Load(null);
        }

        public FingerprintManagerCompat.CryptoObject BuildCryptoObject(CipherMode mode)
        {
            Cipher cipher = Cipher.GetInstance(TRANSFORMATION);
            if (mode == CipherMode.EncryptMode)
            {
                cipher.Init(mode, GetKey());
                var editor = context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).Edit();
                editor.PutString("EncryptionIv", Convert.ToBase64String(cipher.GetIV()));
                editor.Commit();
            }
            else
            {
                cipher.Init(mode, GetKey(), new IvParameterSpec(getLastIv()));
            }
            return new FingerprintManagerCompat.CryptoObject(cipher);
        }

        /// <summary>
        /// The IV of the last encryption, or null while no password was ever stored.
        /// </summary>
        public byte[] getLastIv()
        {
            string iv = context.GetSharedPreferences("RunningAssistant.preferences", FileCreationMode.Private).GetString("EncryptionIv", null);
            return iv == null ? null : Convert.FromBase64String(iv);
        }

        IKey GetKey()
        {
            if (!keystore.ContainsAlias(KEY_NAME))
            {
                KeyGenerator keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);
                keyGenerator.Init(new KeyGenParameterSpec.Builder(KEY_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                    .SetBlockModes(KeyProperties.BlockModeCbc)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                    .SetUserAuthenticationRequired(true)
                    .Build());
                keyGenerator.GenerateKey();
            }
            return keystore.GetKey(KEY_NAME, null);
        }
    }
}
