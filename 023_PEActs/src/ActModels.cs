/*
 * Holds the act data that is read from and written to the document file with XmlSerializer. Keys
 * and short values are attributes, long values are element text, and the lists use named wrapper
 * elements. ActModel finds fields, tables and sketches by key with a linear search that returns
 * the first match. SetField keeps only non-empty values in Fields: it removes a field when its
 * value is set to empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PEActs
{
    /// <summary>
    /// Едно поле на акта: ключът е атрибут, стойността върви в елемента като текст.
    /// </summary>
    public sealed class ActValueModel
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. The empty strings keep
        /// properties non-null for entries that lack them.
        /// </summary>
        public ActValueModel()
        {
            Key = string.Empty;
            Value = string.Empty;
        }

        public ActValueModel(string key, string value)
        {
            // Null arguments are stored as empty strings.
            Key = key ?? string.Empty;
            Value = value ?? string.Empty;
        }

        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// The value is the element's own text, so it can hold line breaks, which layout turns into
        /// separate lines.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>Длъжностно лице.</summary>
    public sealed class ActPersonModel
    {
        public ActPersonModel()
        {
            Role = string.Empty;
            Name = string.Empty;
            Note = string.Empty;
        }

        [XmlAttribute]
        public string Role { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// With DefaultValue("") the serializer leaves out the attribute when Note is empty.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Note { get; set; }
    }

    /// <summary>Един ред от таблица на акта.</summary>
    public sealed class ActTableRowModel
    {
        public ActTableRowModel()
        {
            Cells = new List<string>();
        }

        /// <summary>
        /// Cells are written as repeated Cell elements straight under each Row, with no wrapper
        /// element.
        /// </summary>
        [XmlElement("Cell")]
        public List<string> Cells { get; set; }
    }

    /// <summary>Таблица на акта по ключ, с редовете ѝ.</summary>
    public sealed class ActTableModel
    {
        public ActTableModel()
        {
            Key = string.Empty;
            Rows = new List<ActTableRowModel>();
        }

        [XmlAttribute]
        public string Key { get; set; }

        [XmlElement("Row")]
        public List<ActTableRowModel> Rows { get; set; }
    }

    /// <summary>
    /// Holds only a caption, written as element text. Layout leaves out blank captions and numbers
    /// the rest in order.
    /// </summary>
    public sealed class ActAttachmentModel
    {
        public ActAttachmentModel()
        {
            Caption = string.Empty;
        }

        [XmlText]
        public string Caption { get; set; }
    }

    /// <summary>
    /// Акт: образецът, полетата, таблиците, скиците и приложенията му.
    /// </summary>
    public sealed class ActModel
    {
        public ActModel()
        {
            // Each new act gets a fresh GUID in hyphenated form. When an act is read from the
            // file, the Id attribute from the file replaces it.
            Id = Guid.NewGuid().ToString("D");
            Form = string.Empty;
            Date = string.Empty;
            Title = string.Empty;
            OnlySections = string.Empty;
            Fields = new List<ActValueModel>();
            Tables = new List<ActTableModel>();
            Sketches = new List<SketchModel>();
            Attachments = new List<ActAttachmentModel>();
            Sources = new List<string>();
        }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Form { get; set; }

        [XmlAttribute]
        public int Number { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Date { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Title { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string OnlySections { get; set; }

        /// <summary>
        /// Written as a Fields element that holds one Field element for each value.
        /// </summary>
        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<ActValueModel> Fields { get; set; }

        [XmlArray("Tables")]
        [XmlArrayItem("Table")]
        public List<ActTableModel> Tables { get; set; }

        [XmlArray("Sketches")]
        [XmlArrayItem("Sketch")]
        public List<SketchModel> Sketches { get; set; }

        [XmlArray("Attachments")]
        [XmlArrayItem("Attachment")]
        public List<ActAttachmentModel> Attachments { get; set; }

        [XmlArray("Sources")]
        [XmlArrayItem("Source")]
        public List<string> Sources { get; set; }

        /// <summary>
        /// Exact, case-sensitive match on the key. The first match wins, and a missing key or a
        /// null value gives an empty string.
        /// </summary>
        public string GetField(string key)
        {
            foreach (ActValueModel field in Fields)
            {
                if (field.Key == key)
                {
                    return field.Value ?? string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>Истина, когато нещо е променено.</summary>
        public bool SetField(string key, string value)
        {
            // Setting the same value gives false. Setting an empty value removes the field and
            // gives true. An empty value for a key that is not there gives false and adds nothing.
            value = value ?? string.Empty;
            for (int i = 0; i < Fields.Count; i++)
            {
                if (Fields[i].Key == key)
                {
                    if (Fields[i].Value == value)
                    {
                        return false;
                    }
                    if (value.Length == 0)
                    {
                        Fields.RemoveAt(i);
                    }
                    else
                    {
                        Fields[i].Value = value;
                    }
                    return true;
                }
            }
            if (value.Length == 0)
            {
                return false;
            }
            // New keys are added at the end, so Fields keeps the order in which fields were first
            // set.
            Fields.Add(new ActValueModel(key, value));
            return true;
        }

        public ActTableModel GetTable(string key)
        {
            foreach (ActTableModel table in Tables)
            {
                if (table.Key == key)
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the table with this key, or adds a new empty table with it and returns that, so
        /// callers always get a table that belongs to Tables.
        /// </summary>
        public ActTableModel EnsureTable(string key)
        {
            ActTableModel table = GetTable(key);
            if (table == null)
            {
                table = new ActTableModel { Key = key };
                Tables.Add(table);
            }
            return table;
        }

        /// <summary>
        /// Returns the first sketch whose key matches exactly, or null when none does.
        /// </summary>
        public SketchModel GetSketch(string key)
        {
            foreach (SketchModel sketch in Sketches)
            {
                if (sketch.Key == key)
                {
                    return sketch;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits OnlySections on ';' and ',' and trims each part: "A; B,,C" gives A, B, C. Null or
        /// blank text gives an empty list.
        /// </summary>
        public List<string> GetOnlySections()
        {
            var result = new List<string>();
            foreach (string part in (OnlySections ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.Trim().Length > 0)
                {
                    result.Add(part.Trim());
                }
            }
            return result;
        }
    }
}
