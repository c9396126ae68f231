// Stand-in for the Java side that Xamarin binds: Java.Lang, Java.Interop, Java.IO, Java.Util, Java.Text
// (SimpleDateFormat parses with .NET's date parsing in the phone's time zone), and the keystore and ciphers
// (Java.Security, Javax.Crypto, Android.Security.Keystore) doing AES with .NET's System.Security.Cryptography,
// keys kept in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using Device;

namespace Java.Lang
{
    public class Object
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    public interface ICharSequence
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Date
    {
        public long Time { get; set; }
    }
}

namespace Java.Text
{
    public abstract class DateFormat
    {
        public abstract Java.Util.Date Parse(string source);
    }

    public class SimpleDateFormat : DateFormat
    {
        readonly string pattern;

        public SimpleDateFormat(string pattern)
        {
            this.pattern = pattern;
        }

        public override Java.Util.Date Parse(string source)
        {
            // The pattern goes straight to .NET's ParseExact, so Java-only pattern letters do not
            // mean what they do in Java, and a mismatch throws FormatException rather than Java's
            // ParseException.
            var local = DateTime.ParseExact(source, pattern, CultureInfo.InvariantCulture);
            var utc = TimeZoneInfo.ConvertTimeToUtc(local, Phone.Current.TimeZone);
            return new Java.Util.Date { Time = new DateTimeOffset(utc).ToUnixTimeMilliseconds() };
        }
    }
}

namespace Java.Security
{
    public interface IKey
    {
    }

    // The "AndroidKeyStore" provider: one file a key in the app's data folder.
    public class KeyStore
    {
        public static KeyStore GetInstance(string type)
        {
            return new KeyStore();
        }

        internal static string KeyFile(string alias)
        {
            return Path.Combine(Phone.Current.DataDir, "keystore", alias);
        }

        public void Load(object param)
        {
        }

        public bool ContainsAlias(string alias)
        {
            return System.IO.File.Exists(KeyFile(alias));
        }

        public IKey GetKey(string alias, char[] password)
        {
            return ContainsAlias(alias) ? new Javax.Crypto.SecretKey(System.IO.File.ReadAllBytes(KeyFile(alias))) : null;
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2,
    }

    public class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public class KeyGenParameterSpec
    {
        internal string Alias;

        public class Builder
        {
            readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

            /// <summary>
            /// The purposes, and below them the block modes, paddings and user-authentication flag,
            /// are ignored in this stub, unlike Android, which refuses any use of the key that they
            /// do not allow.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                spec.Alias = keystoreAlias;
            }

            public Builder SetBlockModes(params string[] blockModes) { return this; }
            public Builder SetEncryptionPaddings(params string[] paddings) { return this; }
            public Builder SetUserAuthenticationRequired(bool required) { return this; }

            public KeyGenParameterSpec Build()
            {
                return spec;
            }
        }
    }
}

namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
    }

    public class BadPaddingException : Java.Lang.Throwable
    {
        public BadPaddingException(string message) : base(message)
        {
        }
    }

    public class IllegalBlockSizeException : Java.Lang.Throwable
    {
        public IllegalBlockSizeException(string message) : base(message)
        {
        }
    }

    public class SecretKey : Java.Security.IKey
    {
        internal readonly byte[] Bytes;

        internal SecretKey(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public class KeyGenerator
    {
        Android.Security.Keystore.KeyGenParameterSpec spec;

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            return new KeyGenerator();
        }

        public void Init(Android.Security.Keystore.KeyGenParameterSpec spec)
        {
            this.spec = spec;
        }

        public SecretKey GenerateKey()
        {
            var file = Java.Security.KeyStore.KeyFile(spec.Alias);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var key = new SecretKey(RandomNumberGenerator.GetBytes(32));
            System.IO.File.WriteAllBytes(file, key.Bytes);
            return key;
        }
    }

    // AES/CBC/PKCS7Padding; the keystore makes a fresh IV for each encryption, as Android's does.
    public class Cipher
    {
        CipherMode mode;
        byte[] key, iv;

        public static Cipher GetInstance(string transformation)
        {
            if (transformation != "AES/CBC/PKCS7Padding")
                throw new Java.Lang.IllegalArgumentException("Unsupported transformation: " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode opmode, Java.Security.IKey key)
        {
            // A fresh IV is made in decrypt mode too, unlike Android's keystore, which throws when
            // decrypting without an IV.
            Init(opmode, key, new Spec.IvParameterSpec(RandomNumberGenerator.GetBytes(16)));
        }

        public void Init(CipherMode opmode, Java.Security.IKey key, Spec.IvParameterSpec spec)
        {
            mode = opmode;
            this.key = ((SecretKey)key).Bytes;
            iv = spec.IV;
        }

        public byte[] GetIV()
        {
            return iv;
        }

        internal byte[] DoFinal(byte[] input)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                if (mode == CipherMode.EncryptMode)
                    return aes.EncryptCbc(input, iv);
                if (input.Length % 16 != 0)
                    throw new IllegalBlockSizeException("Input length not multiple of 16 bytes");
                try { return aes.DecryptCbc(input, iv); }
                catch (CryptographicException e) { throw new BadPaddingException(e.Message); }
            }
        }
    }

    public class CipherOutputStream
    {
        readonly Stream output;
        readonly Cipher cipher;
        readonly MemoryStream input = new MemoryStream();

        public CipherOutputStream(Stream os, Cipher c)
        {
            output = os;
            cipher = c;
        }

        public void Write(byte[] b) { input.Write(b, 0, b.Length); }
        public void Flush() { }

        /// <summary>
        /// All input is encrypted only here and the wrapped stream is not closed, unlike Java,
        /// whose CipherOutputStream encrypts as it writes and closes the wrapped stream on Close.
        /// </summary>
        public void Close()
        {
            var result = cipher.DoFinal(input.ToArray());
            output.Write(result, 0, result.Length);
        }
    }

    public class CipherInputStream
    {
        readonly Stream input;
        readonly Cipher cipher;
        Queue<byte> plain;

        public CipherInputStream(Stream @is, Cipher c)
        {
            input = @is;
            cipher = c;
        }

        public int Read()
        {
            // The whole wrapped stream is read and decrypted on the first Read, not block by block
            // as Java's CipherInputStream does.
            if (plain == null)
            {
                var encrypted = new MemoryStream();
                input.CopyTo(encrypted);
                plain = new Queue<byte>(cipher.DoFinal(encrypted.ToArray()));
            }
            return plain.Count == 0 ? -1 : plain.Dequeue();
        }

        public void Close() { }
    }
}

namespace Javax.Crypto.Spec
{
    public class IvParameterSpec
    {
        public IvParameterSpec(byte[] iv)
        {
            IV = iv;
        }

        internal byte[] IV { get; }
    }
}
