/*
 * Derives a machine serial number from an identifying string by hashing it. It also reads an older
 * serial number, kept as the first line of a cache file under the roaming application data folder.
 * Generation is deterministic: the same input, ignoring colons, dashes and letter case, gives the
 * same serial.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace PECore.Helpers
{
    public static class SerialNumberHelper
    {
        private static readonly string CacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SerialNumberGenerator");
        private static readonly string CacheFilePath = Path.Combine(CacheDirectory, "serialNumber1.cache");

        public static string ReadLegacySerialNumber()
        {
            try
            {
                // A missing file, or any error while reading, gives an empty string instead of an
                // exception.
                if (!File.Exists(CacheFilePath)) return string.Empty;
                var lines = File.ReadAllLines(CacheFilePath);
                return lines.Length > 0 ? lines[0].Trim() : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GenerateSerialNumber(string rawValue)
        {
            if (string.IsNullOrEmpty(rawValue)) throw new Exception("Не е намерен отличителен белег на машината.");

            // Stripping separators and upper-casing lets "aa:bb" and "AA-BB" give the same serial.
            var trimmedRawValue = rawValue.Replace(":", "").Replace("-", "").ToUpper();
            var hashBytes = ComputeSha256HashBytes(trimmedRawValue);
            // Ten of the 32 SHA-256 bytes become 20 hex digits, later grouped as
            // XXXX-XXXX-XXXX-XXXX-XXXX.
            var serialNumberBytes = hashBytes.Take(10).ToArray();
            var serialNumber = BitConverter.ToString(serialNumberBytes).Replace("-", "");

            return InsertDashEveryNCharacters(serialNumber, 4);
        }

        private static string InsertDashEveryNCharacters(string input, int interval)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;

            var result = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                // With an interval of 4, a dash goes before positions 4, 8, 12 and 16 of a
                // 20-character input, and never before the first character.
                if (i > 0 && i % interval == 0)
                {
                    result.Append('-');
                }
                result.Append(input[i]);
            }

            return result.ToString();
        }

        private static byte[] ComputeSha256HashBytes(string rawData)
        {
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                return bytes;
            }
        }
    }
}
