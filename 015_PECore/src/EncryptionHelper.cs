/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and passes the ciphertext around as
 * Base64; it also hashes a file with MD5 and makes new GUID strings. Encrypt and Decrypt use the
 * same cached key and the same IV, so text from one is read back by the other. Zero bytes pad the
 * plaintext on the way in, and trailing zero characters are trimmed on the way out.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace PECore
{
    public static class EncryptionHelper
    {
        // Strings for Encryption.
        private static string PasswordHash = "PASSWORD_PLACEHOLDER";
        private static string SaltKey = "SALT_PLACEHOLDER";
        private static string VIKey = "IV_PLACEHOLDER16";

        /// <summary>
        /// Filled on the first read of DerivedKeyBytes and reused by every later call.
        /// </summary>
        private static byte[] derivedKeyBytes;
        private static byte[] DerivedKeyBytes
        {
            get
            {
                if (derivedKeyBytes == null)
                {
                    var derivedPassword = Encoding.ASCII.GetBytes(SaltKey);
                    // PBKDF2 over the password and the ASCII salt, at the library's default
                    // iteration count; 32 bytes give a 256-bit key.
                    var pdb = new Rfc2898DeriveBytes(PasswordHash, derivedPassword);

                    derivedKeyBytes = pdb.GetBytes(32);
                }
                return derivedKeyBytes;
            }
        }

        public static string Encrypt(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] keyBytes = DerivedKeyBytes;

            // Zero padding fills the last 16-byte block with zero bytes, so 5 bytes of text
            // encrypt to 16 bytes.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };

            // The IV is the ASCII bytes of VIKey, which must be 16 bytes long to match the block
            // size.
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block, so it must run before the
                    // buffer is copied out.
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string encryptedText)
        {
            var cipherTextBytes = Convert.FromBase64String(encryptedText);
            byte[] keyBytes = DerivedKeyBytes;

            // Padding is not stripped here; the zero bytes added by Encrypt stay in the output
            // until the trim below.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            var plainTextBytes = new byte[cipherTextBytes.Length];

            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            memoryStream.Close();
            cryptoStream.Close();

            // The trim removes the zero padding, along with any NUL characters the original text
            // ended with.
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }

        public static string GetHash(string path)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    var hash = md5.ComputeHash(stream);
                    // The 16 hash bytes are turned into text with the system's default code page,
                    // not hex.
                    return Encoding.Default.GetString(hash);
                }
            }
        }

        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
