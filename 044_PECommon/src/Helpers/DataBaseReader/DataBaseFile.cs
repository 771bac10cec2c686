/*
 * The database files of a group folder: .xdb is the open XML of VelsaVo, .cdb the same text
 * encrypted with EncryptionHelper (as XdbPublishService writes it).
 */
using System;
using System.IO;
using System.Text;
using PECore;
using VelsaVo;

namespace PECommon.Helpers.DataBaseReader
{
    public static class DataBaseFile
    {
        public const string OpenExtension = ".xdb";

        public static bool IsDataBase(string path)
        {
            string extension = Path.GetExtension(path);
            return string.Equals(extension, OpenExtension, StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, XdbPublishService.EncryptedExtension, StringComparison.OrdinalIgnoreCase);
        }

        public static XdbDocument Read(string path)
        {
            if (string.Equals(Path.GetExtension(path), XdbPublishService.EncryptedExtension, StringComparison.OrdinalIgnoreCase))
                return XdbReader.Read(Encoding.UTF8.GetBytes(EncryptionHelper.Decrypt(File.ReadAllText(path))));

            return XdbReader.ReadFile(path);
        }
    }
}
