/*
 * Mirrors a folder tree of .xdb databases into a target folder, writing each database as an
 * encrypted .cdb file and leaving a group.info in every folder that holds databases.
 * XdbReader.Read parses each file before its bytes reach the caller's encrypt function, so a file
 * that does not parse is counted as failed and never written. One XdbPublishResult gathers counts
 * and log lines for all folders. The first database published in a folder supplies WriteGroupInfo
 * when that folder has no group.info of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VelsaVo
{
    /// <summary>Итог от подготовка за печат.</summary>
    public sealed class XdbPublishResult
    {
        public XdbPublishResult()
        {
            Messages = new List<string>();
        }

        /// <summary>Пакетирани бази анализи.</summary>
        public int Published { get; set; }

        /// <summary>Неуспешно пакетирани бази анализи.</summary>
        public int Failed { get; set; }

        /// <summary>Създадени групи.</summary>
        public int Groups { get; set; }

        /// <summary>Човеко четими редове за дневника.</summary>
        public List<string> Messages { get; private set; }
    }

    /// <summary>
    /// Подготвя базите анализи за печат: всяка база се шифрира с подадената
    /// функция, а до всяка папка се оставя group.info с името на групата.
    /// </summary>
    public static class XdbPublishService
    {
        /// <summary>Име на файла, който дефинира групата от анализи в папката.</summary>
        public const string GroupInfoFileName = "group.info";

        /// <summary>Разширение на шифрованите бази анализи.</summary>
        public const string EncryptedExtension = ".cdb";

        /// <summary>Разделител между редовете в group.info.</summary>
        public const string GroupInfoLineSeparator = "\n\r";

        /// <summary>
        /// Пакетира и шифрира базите за печат. Не пипа групите, в които няма
        /// файлове .xdb.
        /// </summary>
        public static XdbPublishResult Publish(string sourceDirectory, string targetDirectory, Func<byte[], string> encrypt)
        {
            if (encrypt == null) throw new ArgumentNullException("encrypt");

            XdbPublishResult result = new XdbPublishResult();

            // The source folder itself comes first, then every nested folder at any depth, so
            // databases lying directly in the source form a group written straight into
            // targetDirectory.
            List<string> folders = new List<string>();
            folders.Add(sourceDirectory);
            folders.AddRange(Directory.GetDirectories(sourceDirectory, "*", SearchOption.AllDirectories));

            foreach (string folder in folders)
            {
                string[] files = Directory.GetFiles(folder, "*.xdb");
                // Folders without databases get no target folder, no group count and no
                // group.info.
                if (files.Length == 0) continue;

                // Sorting fixes the processing order independently of the file system's listing
                // order, and with it the database whose dbName names the group.
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);

                // This is the path below the source with leading separators removed: source src
                // and folder src\R1\A give R1\A, and the source itself gives an empty string.
                string relative = folder.Substring(sourceDirectory.Length).TrimStart('\\', '/');
                string targetFolder = relative.Length > 0 ? Path.Combine(targetDirectory, relative) : targetDirectory;
                Directory.CreateDirectory(targetFolder);

                result.Groups++;

                XdbDocument first = null;
                foreach (string file in files)
                {
                    try
                    {
                        byte[] content = File.ReadAllBytes(file);
                        XdbDocument document = XdbReader.Read(content);

                        // The encrypt function receives the original file bytes, not a
                        // re-serialized document. Its returned string is written as UTF-8 without
                        // a byte order mark, under the same base name with the .cdb extension.
                        string encrypted = encrypt(content);
                        File.WriteAllText(
                            Path.Combine(targetFolder, Path.GetFileNameWithoutExtension(file) + EncryptedExtension),
                            encrypted,
                            new UTF8Encoding(false));
                        if (first == null) first = document;
                        result.Published++;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from reading, parsing, encrypting or writing one file is
                        // logged with its path relative to the source, and the loop goes on with
                        // the next file.
                        result.Failed++;
                        result.Messages.Add(string.Format("ГРЕШКА: {0} - {1}", Path.Combine(relative, Path.GetFileName(file)), ex.Message));
                    }
                }

                WriteGroupInfo(folder, targetFolder, first, result);
                // The count covers all .xdb files found, failed ones included. For the source
                // folder itself the label is the target folder's name.
                result.Messages.Add(string.Format("{0}: {1} бази", relative.Length > 0 ? relative : Path.GetFileName(targetFolder), files.Length));
            }

            if (result.Groups == 0) result.Messages.Add("В папката няма файлове .xdb.");
            return result;
        }

        /// <summary>
        /// Слага в папката обявата на групата. Ако файлът го има, преписва се
        /// както е. Ако го няма, сглобява се от първата база:
        /// име на групата, код, код на подгрупата и дата във вида ГГ-ММ.
        /// </summary>
        private static void WriteGroupInfo(string sourceDirectory, string targetDirectory, XdbDocument first, XdbPublishResult result)
        {
            string source = Path.Combine(sourceDirectory, GroupInfoFileName);
            string target = Path.Combine(targetDirectory, GroupInfoFileName);

            if (File.Exists(source))
            {
                // When publishing into the source folder, source and target are the same file, and
                // File.Copy onto itself would throw, so the copy is skipped.
                if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                    File.Copy(source, target, true);
                return;
            }

            if (File.Exists(target) || first == null) return;

            string name = first.Info.GetOrEmpty("dbName").Trim();
            // The code is the target folder's last segment. A group published into a folder named
            // R12 gets R12 as code and sub-group code, and also as name when dbName is blank.
            string code = Path.GetFileName(targetDirectory.TrimEnd('\\', '/'));
            if (name.Length == 0) name = code;

            string[] lines = new string[] { name, code, code, DateTime.Today.ToString("yy-MM") };

            File.WriteAllText(target, string.Join(GroupInfoLineSeparator, lines), new UTF8Encoding(false));
            result.Messages.Add(string.Format("Направен е {0} за група „{1}“ - името ѝ може да се поправи във файла.", GroupInfoFileName, name));
        }
    }
}
