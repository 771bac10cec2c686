/*
 * Serves as the XML root of a standalone schedule document with the pegantt extension, holding a
 * format version attribute and the scheduling data.
 */
using System;
using System.Xml.Serialization;

namespace PEModel
{
    /// <summary>
    /// Самостоятелен графичен График (.pegantt) — версия само за срочен план.
    /// </summary>
    [Serializable]
    [XmlRoot("ScheduleDocument")]
    public class ScheduleDocumentModel
    {
        public const string Extension = "pegantt";
        public const int CurrentFormatVersion = 1;

        /// <summary>
        /// A file without the attribute reads back as CurrentFormatVersion, because the field
        /// starts there.
        /// </summary>
        private int formatVersion = CurrentFormatVersion;
        [XmlAttribute]
        public int FormatVersion { get => formatVersion; set => formatVersion = value; }

        public SchedulingModel Scheduling { get; set; }
    }
}
