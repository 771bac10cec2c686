/*
 * Keeps the last licence verdict on disk so that start-up can use it without a network call. Save
 * encrypts five lines into one file under the roaming application data folder: user, program, disk
 * id, verdict and next check time. Load decrypts them and returns the verdict only when the first
 * three lines match the caller. Failures on either side are caught: Load then returns null, and
 * Save returns without signalling.
 */
using System;
using System.Globalization;
using System.IO;
using PECore;

namespace PEAccessService
{
    public class LicenseCacheModel
    {
        public bool IsValid { get; set; }

        /// <summary>
        /// A UTC time 5 to 9 whole days after the save, read back from the fifth line.
        /// </summary>
        public DateTime NextCheckUtc { get; set; }
    }

    /// <summary>
    /// Запазва последния лицензен резултат, криптиран. Така при пускане не се чака
    /// за онлайн отговор — програмата води до кешираната присъда, докато фоновата
    /// проверка не я потвърди онлайн.
    /// </summary>
    public static class LicenseCacheService
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const int MinDaysToNextCheck = 5;
        private const int MaxDaysToNextCheck = 9;

        private static string CacheFilePath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ProjectEstimator", "license.cache");
            }
        }

        public static LicenseCacheModel Load(string username, string program, string hardDiskId)
        {
            try
            {
                if (!File.Exists(CacheFilePath))
                    return null;

                string[] lines = EncryptionHelper.Decrypt(File.ReadAllText(CacheFilePath))
                    .Replace("\r", "").Split('\n');
                // Fewer than five lines is treated the same as having no cache.
                if (lines.Length < 5)
                    return null;

                // Кеш само за същия потребител, програма и диск.
                if (lines[0] != username || lines[1] != program || lines[2] != hardDiskId)
                    return null;

                // Only the exact text "1" counts as valid. A date that does not match DateFormat
                // throws in ParseExact, and the catch returns null.
                return new LicenseCacheModel()
                {
                    IsValid = lines[3] == "1",
                    NextCheckUtc = DateTime.ParseExact(lines[4], DateFormat, CultureInfo.InvariantCulture)
                };
            }
            catch
            {
                return null;
            }
        }

        public static void Save(string username, string program, string hardDiskId, bool isValid)
        {
            try
            {
                // Random.Next excludes its upper bound, hence the +1, so the delay falls in 5..9
                // days inclusive.
                int daysToNextCheck = new Random().Next(MinDaysToNextCheck, MaxDaysToNextCheck + 1);

                string content = string.Join("\n", new string[]
                {
                    username,
                    program,
                    hardDiskId,
                    isValid ? "1" : "0",
                    DateTime.UtcNow.AddDays(daysToNextCheck).ToString(DateFormat,
                        CultureInfo.InvariantCulture),
                });

                // WriteAllText does not create folders, so the ProjectEstimator folder is created
                // first.
                string folder = Path.GetDirectoryName(CacheFilePath);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                File.WriteAllText(CacheFilePath, EncryptionHelper.Encrypt(content));
            }
            catch
            {
            }
        }
    }
}
