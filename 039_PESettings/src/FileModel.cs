/*
 * Represents one file-history entry: a full path and a last-used date string, plus a shortened
 * path and a file name derived from the path on each read. Setting FullPath also raises
 * FullPathShortVersion, and Equals compares paths with case-sensitive string equality.
 */
using PECore;
using System;
using System.IO;

namespace PESettings
{
    [Serializable]
    public class FileModel : ModelBase
    {
        private string fullPath;

        public string FullPath
        {
            get
            {
                return fullPath;
            }
            set
            {
                SetProperty(ref fullPath, value, () => OnPropertyChanged(nameof(FullPathShortVersion)), nameof(FullPath));
            }
        }

        public string FullPathShortVersion
        {
            get
            {
                // Computed from FullPath on every read; its change notification comes from the
                // FullPath setter.
                return ParsingHelper.GetShortFilePath(this.FullPath, 55, 40);
            }
        }

        private string lastUsed;

        public string LastUsed
        {
            get
            {
                return lastUsed;
            }
            set
            {
                SetProperty(ref lastUsed, value, nameof(LastUsed));
            }
        }

        public string FileName
        {
            get
            {
                return Path.GetFileName(FullPath);
            }
        }

        public FileModel() { }

        public override object Clone()
        {
            return new FileModel()
            {
                FullPath = this.FullPath,
                LastUsed = this.LastUsed,
            };
        }

        public override bool Equals(object model)
        {
            if (!(model is FileModel)) return false;
            var file = (FileModel)model;

            return this.FullPath == file.FullPath;
        }

        public override string ToString()
        {
            // The text has two lines, file name then full path, with Bulgarian labels.
            return $"Име на файл: {this.FileName}\nПът до файла: {this.FullPath}";
        }
    }
}
