/*
 * Holds one acts document as plain lists that XmlSerializer reads and writes: site fields as
 * key/value pairs, signatories, and acts. A site value is looked up first among the fields and
 * then among the persons by role. Acts are numbered per form by scanning the existing ones, and
 * they are found by Id with a linear search. All lookups use exact, case-sensitive string
 * comparison.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PEActs
{
    /// <summary>
    /// Документ с актове и протоколи: общи данни за обекта и списък с
    /// подписали, които всички актове ползват.
    /// </summary>
    [XmlRoot("ActsDocument")]
    public sealed class ActsDocumentModel
    {
        public const int CurrentFormatVersion = 1;

        public ActsDocumentModel()
        {
            // XmlSerializer runs this constructor before it reads the attributes, so a file
            // without FormatVersion loads as the current version.
            FormatVersion = CurrentFormatVersion;
            Title = string.Empty;
            Site = new List<ActValueModel>();
            Persons = new List<ActPersonModel>();
            Acts = new List<ActModel>();
        }

        [XmlAttribute]
        public int FormatVersion { get; set; }

        /// <summary>
        /// Because of DefaultValue, an empty Title is left out of the saved XML, and the
        /// constructor gives it back as empty on load.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string Title { get; set; }

        /// <summary>Общи данни за обекта</summary>
        [XmlArray("Site"), XmlArrayItem("Field")]
        public List<ActValueModel> Site { get; set; }

        [XmlArray("Persons"), XmlArrayItem("Person")]
        public List<ActPersonModel> Persons { get; set; }

        [XmlArray("Acts"), XmlArrayItem("Act")]
        public List<ActModel> Acts { get; set; }

        /// <summary>
        /// Стойност на поле от обекта; ако липсва, името на лицето със
        /// същата роля.
        /// </summary>
        public string SiteValue(string name)
        {
            // The first field with this key and a non-blank value wins. A blank field falls
            // through to the persons: a "Строител" field holding "" returns the Name of the first
            // person whose Role is "Строител".
            foreach (ActValueModel value in Site)
            {
                if (value.Key == name && !string.IsNullOrWhiteSpace(value.Value))
                {
                    return value.Value;
                }
            }

            foreach (ActPersonModel person in Persons)
            {
                if (person.Role == name && !string.IsNullOrWhiteSpace(person.Name))
                {
                    return person.Name;
                }
            }

            return string.Empty;
        }

        public bool SetSiteValue(string name, string value)
        {
            // A null value is treated as empty, so the comparisons below never see null.
            value = value ?? string.Empty;
            for (int i = 0; i < Site.Count; i++)
            {
                // Only the first entry with this key is updated. The method returns true only when
                // the list actually changed.
                if (Site[i].Key == name)
                {
                    if (Site[i].Value == value)
                    {
                        return false;
                    }

                    Site[i].Value = value;
                    return true;
                }
            }

            // Clearing a key that exists keeps its entry with an empty value, while an empty value
            // for a missing key adds nothing.
            if (value.Length == 0)
            {
                return false;
            }

            Site.Add(new ActValueModel(name, value));
            return true;
        }

        /// <summary>Следващият пореден № за бланка (най-големият зает + 1, от 1)</summary>
        public int NextNumber(string formId)
        {
            // Gaps are not reused: if this form has acts numbered 1 and 3, the result is 4. A form
            // with no acts starts at 1.
            int next = 1;
            foreach (ActModel act in Acts)
            {
                if (act.Form == formId && act.Number >= next)
                {
                    next = act.Number + 1;
                }
            }

            return next;
        }

        public ActModel FindAct(string id)
        {
            // Returns the first act with an equal Id, or null if there is none.
            foreach (ActModel act in Acts)
            {
                if (act.Id == id)
                {
                    return act;
                }
            }

            return null;
        }

        public static readonly string[] KnownSiteFields =
        {
            "Строеж", "Местонахождение", "Категория",
            "Възложител", "Строител", "Проектант", "Консултант (строителен надзор)",
            "Технически ръководител", "Технически контрол за част \"Конструктивна\"",
            "Изпълнител на монтажни работи",
            "Разрешение за строеж №", "Разрешение за строеж от дата", "Разрешение за строеж издадено от"
        };
    }
}
