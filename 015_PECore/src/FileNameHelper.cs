/*
 * Normalises file-name extensions against caller-supplied lists and strips characters that Windows
 * does not allow in file names. Extensions are compared with Path.GetExtension output, so list
 * entries must include the leading dot. All matching ignores case, and a matched path gets the
 * casing from the caller's list.
 */
using System;
using System.IO;

namespace PECore
{
    /// <summary>
    /// Подпомага работата с имена и разширения на файлове:
    /// - налага разширение според списък с допустими разширения;
    /// - санитизира имената на файлове.
    /// </summary>
    public static class FileNameHelper
    {
        /// <summary>
        /// Налага разширение според списък с допустими разширения.
        /// - Без разширение или с разширение извън списъка -&gt; добавя defaultExtension накрая.
        /// - Разширение от списъка -&gt; остава, с регистъра, зададен в списъка.
        /// Сравнението е case-insensitive.
        /// </summary>
        public static string EnsureExtension(string path, string[] allowedExtensions, string defaultExtension)
        {
            // Null or empty paths come back unchanged.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // With no allowed list there is nothing to check against, so the path is returned
            // unchanged.
            if (allowedExtensions == null || allowedExtensions.Length == 0)
            {
                return path;
            }

            string currentExtension = Path.GetExtension(path); // "" ако няма, иначе с точка

            // With allowed {".pe"} and default ".pe": "a.PE" becomes "a.pe", "a" becomes "a.pe",
            // and "a.txt" becomes "a.txt.pe" because unknown extensions are kept and the default
            // is appended after them.
            foreach (string allowed in allowedExtensions)
            {
                if (string.Equals(currentExtension, allowed, StringComparison.OrdinalIgnoreCase))
                {
                    // само уеднаквяване на регистъра - без добавяне
                    return Path.ChangeExtension(path, allowed);
                }
            }

            // без разширение или неизвестно ("program.backup" при .backup) -> добавяме препоръчаното накрая
            return path + defaultExtension;
        }

        /// <summary>
        /// Налага целевото разширение targetExtension.
        /// - Разширението е targetExtension или някое от knownExtensions (case-insensitive)
        ///   -&gt; сменя се с targetExtension.
        /// - Иначе targetExtension се добавя накрая на пътя.
        /// </summary>
        public static string ForceExtension(string path, string[] knownExtensions, string targetExtension)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // With target ".backup" and known {".pe"}: "x.BACKUP" becomes "x.backup", "x.pe"
            // becomes "x.backup", and "x.txt" becomes "x.txt.backup".
            string currentExtension = Path.GetExtension(path);

            // Вече е с целевото разширение, просто смяна на регистъра (PROJECT.BACKUP -> PROJECT.backup)
            if (string.Equals(currentExtension, targetExtension, StringComparison.OrdinalIgnoreCase))
            {
                return Path.ChangeExtension(path, targetExtension);
            }

            // Известно разширение - сменя се с targetExtension
            if (knownExtensions != null)
            {
                // A null knownExtensions list is allowed, and in that case only the target itself
                // is replaced.
                foreach (string known in knownExtensions)
                {
                    if (string.Equals(currentExtension, known, StringComparison.OrdinalIgnoreCase))
                    {
                        return Path.ChangeExtension(path, targetExtension);
                    }
                }
            }

            // Неизвестно разширение - запазва се цялото име и targetExtension се добавя накрая
            return path + targetExtension;
        }

        /// <summary>
        /// Премахва недопустимите за име на файл знаци и ограничава дължината до 100 знака.
        /// Ако името е празно или не остане нищо, се връща fallback.
        /// </summary>
        public static string SanitizeFileName(string name, string fallback)
        {
            // Null or empty input returns fallback without any checks.
            if (string.IsNullOrEmpty(name))
            {
                return fallback;
            }

            // Invalid characters are dropped rather than replaced, so "a/b" becomes "ab".
            char[] invalid = Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder();
            foreach (char c in name)
            {
                bool bad = false;
                foreach (char i in invalid)
                {
                    if (c == i)
                    {
                        bad = true;
                        break;
                    }
                }

                if (!bad)
                {
                    sb.Append(c);
                }
            }

            // Trimmed first so that a name made only of spaces counts as empty.
            string clean = sb.ToString().Trim();
            // ограничаване на дължината до 100 знака
            if (clean.Length > 100)
            {
                // Trimmed again because the cut at 100 characters can leave trailing spaces.
                clean = clean.Substring(0, 100).Trim();
            }

            // Also returns fallback when every character was invalid.
            return string.IsNullOrEmpty(clean) ? fallback : clean;
        }
    }
}
