/*
 * Decides whether a newer program build is on the update server and checks downloaded files.
 * CheckForUpdate fetches a text manifest, ParseManifest takes the version, file name, hash and
 * notes from it, and IsNewer compares that version with the running one. A missing piece, or an
 * equal, older or unparsable version, ends in null. VerifyFile hashes a saved file so it can be
 * matched against UpdateInfo.Sha256.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using PECore;

namespace PEAccessService
{
    /// <summary>
    /// Информация за налична актуализация: версия, линк за сваляне и SHA256 на файла.
    /// </summary>
    public class UpdateInfo
    {
        public string Version { get; set; }

        /// <summary>
        /// The full download address: the manifest's file name appended directly to
        /// DownloadBaseUrl, with no separator added.
        /// </summary>
        public string Url { get; set; }

        public string Sha256 { get; set; }

        public string Notes { get; set; }
    }

    /// <summary>
    /// Проверка за актуализация. Манифестът е обикновен ключ=стойност файл;
    /// редовете след „notes:“ са бележките към версията.
    /// </summary>
    public class UpdateService
    {
        private static string ManifestUrl =>
            RequestService.ServerBaseUrl + "updates/pe7/manifest.txt";
        private static string DownloadBaseUrl =>
            RequestService.ServerBaseUrl + "updates/pe7/";

        static UpdateService()
        {
            // Виж RequestService: .NET 4.8 без тази заявка може да не говори TLS 1.2,
            // а сървърът го иска.
            TryExecute.ThisCode(() =>
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }, ".cctor");
        }

        /// <summary>
        /// Файловата версия на стартиращата програма.
        /// </summary>
        public static string CurrentVersion
        {
            // Uses the entry assembly's file version and falls back to this library's assembly
            // when there is no entry assembly, for example when called from unmanaged code. The
            // result stays empty if the lookup does not complete and is null when the file has no
            // version resource; CheckForUpdate returns null for both.
            get
            {
                string version = string.Empty;
                TryExecute.ThisCode(() =>
                {
                    Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    version = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location)
                        .FileVersion;
                }, "CurrentVersion");
                return version;
            }
        }

        /// <summary>
        /// Връща информация за актуализацията, ако има такава. При недостъпен сървър,
        /// грешка или идентична/по-стара версия връща null.
        /// </summary>
        public UpdateInfo CheckForUpdate(string currentVersion)
        {
            if (string.IsNullOrEmpty(currentVersion))
                return null;

            // GetRespond returns an empty string when the transport fails, so an unreachable
            // server and an empty manifest both stop here.
            string manifest = RequestService.GetRespond(ManifestUrl);
            if (string.IsNullOrEmpty(manifest))
                return null;

            UpdateInfo updateInfo = ParseManifest(manifest);
            if (updateInfo == null)
                return null;

            if (!IsNewer(updateInfo.Version, currentVersion))
                return null;

            return updateInfo;
        }

        private UpdateInfo ParseManifest(string manifest)
        {
            UpdateInfo updateInfo = new UpdateInfo();
            StringBuilder notes = new StringBuilder();
            bool insideNotes = false;

            // The byte order mark is removed so that a first line saved with one still yields the
            // key "version". CRLF becomes LF before splitting.
            string[] lines = manifest.Replace("\uFEFF", string.Empty).Replace("\r\n", "\n").Split('\n');
            foreach (string rawLine in lines)
            {
                // Every line after "notes:" is kept verbatim and untrimmed, including blank lines
                // and lines containing "=". The lines are joined with the platform newline.
                if (insideNotes)
                {
                    if (notes.Length > 0)
                        notes.Append(Environment.NewLine);
                    notes.Append(rawLine);
                    continue;
                }

                string line = rawLine.Trim();
                if (line == "notes:")
                {
                    insideNotes = true;
                    continue;
                }

                int separatorIndex = line.IndexOf('=');
                // Lines with no "=", or starting with it, are skipped, as are unknown keys below.
                // A repeated key overwrites the earlier value.
                if (separatorIndex <= 0)
                    continue;

                string key = line.Substring(0, separatorIndex).Trim();
                string value = line.Substring(separatorIndex + 1).Trim();

                if (key == "version")
                    updateInfo.Version = value;
                else if (key == "file")
                    updateInfo.Url = DownloadBaseUrl + value;
                else if (key == "sha256")
                    updateInfo.Sha256 = value;
            }

            // Trim removes blank lines at the start and end of the notes.
            updateInfo.Notes = notes.ToString().Trim();

            // For example, a manifest with version and file but no sha256 is rejected.
            if (string.IsNullOrEmpty(updateInfo.Version) || string.IsNullOrEmpty(updateInfo.Url)
                || string.IsNullOrEmpty(updateInfo.Sha256))
                return null;

            return updateInfo;
        }

        private static bool IsNewer(string serverVersion, string currentVersion)
        {
            bool isNewer = false;
            TryExecute.ThisCode(() =>
            {
                // System.Version compares part by part as numbers, so "7.10.0" is newer than
                // "7.9.5". A string that is not a valid version throws, so isNewer is set only
                // when both strings parse.
                isNewer = new Version(serverVersion) > new Version(currentVersion);
            }, "IsNewer");
            return isNewer;
        }

        /// <summary>
        /// Проверява SHA256 на сваления файл срещу стойността от манифеста.
        /// </summary>
        public static bool VerifyFile(string filePath, string expectedSha256)
        {
            bool isValid = false;
            TryExecute.ThisCode(() =>
            {
                using (FileStream stream = File.OpenRead(filePath))
                using (SHA256 sha256 = SHA256.Create())
                {
                    // BitConverter gives uppercase hex pairs joined by dashes. Dropping the dashes
                    // and comparing without regard to case lets the manifest use either case.
                    string actual = BitConverter.ToString(sha256.ComputeHash(stream))
                        .Replace("-", string.Empty);
                    isValid = string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase);
                }
            }, "VerifyFile");
            return isValid;
        }
    }
}
