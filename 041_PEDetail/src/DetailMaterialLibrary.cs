/*
 * Keeps the user's own materials next to a per-instance copy of the built-in catalog and merges
 * the two by id. An own material with a built-in id replaces that entry wherever the library is
 * listed, searched or looked up. Other own materials follow after the built-ins. Own materials
 * enter through Store, which clones its input, and leave through RemoveOwn or through Read, which
 * replaces the whole list. They are saved as an XML document whose root carries a format-version
 * attribute and repeated Material elements; ToBytes and Save write it, and Read and Load read it
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PEDetail
{
    // Файлът със собствените материали на потребителя (XML).
    [XmlRoot("DetailMaterials")]
    public sealed class DetailMaterialFile
    {
        public const int CurrentFormatVersion = 1;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. It also gives a file built
        /// for writing a non-null Materials list, which ToBytes relies on when it calls AddRange.
        /// </summary>
        public DetailMaterialFile()
        {
            FormatVersion = CurrentFormatVersion;
            Materials = new List<DetailMaterial>();
        }

        [XmlAttribute]
        public int FormatVersion { get; set; }

        /// <summary>
        /// Items are written as repeated Material elements directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement("Material")]
        public List<DetailMaterial> Materials { get; set; }
    }

    public sealed class DetailMaterialLibrary
    {
        // Собствените материали без категория падат в тази.
        public const string OwnCategory = "Мои материали";

        /// <summary>
        /// One serializer is shared by every instance for both reading and writing, so reads and
        /// writes use the same XML layout.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DetailMaterialFile));
        /// <summary>
        /// Filled once per instance with catalog clones. Find and All return these stored objects
        /// themselves, not copies.
        /// </summary>
        private readonly List<DetailMaterial> _builtIn;
        /// <summary>
        /// Holds own materials in insertion order with unique ids. Store replaces entries in place
        /// and Read rebuilds the list, which keeps the ids unique.
        /// </summary>
        private readonly List<DetailMaterial> _own = new List<DetailMaterial>();

        public DetailMaterialLibrary()
        {
            _builtIn = DetailMaterialCatalog.All();
        }

        // Само за четене: промените минават единствено през RemoveOwn/Store/Read.
        public System.Collections.Generic.IList<DetailMaterial> Own { get { return _own.AsReadOnly(); } }

        // Пълен списък за показване: вграденият каталог (с евентуално преопределените от "Свой"),
        // а после материалите, които не са вградени – в реда, в който са добавени.
        public List<DetailMaterial> All()
        {
            // Example: with own materials "xps" and "my-wall", the own "xps" sits at the catalog's
            // xps position and "my-wall" comes after the last built-in.
            var list = new List<DetailMaterial>();
            var seen = new HashSet<string>();
            foreach (var builtIn in _builtIn)
            {
                var preference = FindOwn(builtIn.Id);
                list.Add(preference ?? builtIn);
                // seen holds only built-in ids, so the second loop skips exactly the own entries
                // already placed as overrides.
                seen.Add(builtIn.Id);
            }
            foreach (var own in _own)
            {
                if (!seen.Contains(own.Id))
                {
                    list.Add(own);
                }
            }
            return list;
        }

        // Вградените категории (в реда на каталога) + категориите на собствените материали – накрая.
        public List<string> Categories()
        {
            // Starts from a copy of the catalog's read-only list, so the caller may change the
            // result.
            var result = new List<string>(DetailMaterialCatalog.Categories);
            foreach (var material in _own)
            {
                // Because CategoryOf trims, " Метали " matches the built-in "Метали" and adds
                // nothing. Contains is case-sensitive, so a category that differs only in case is
                // added separately.
                var category = CategoryOf(material);
                if (!result.Contains(category))
                {
                    result.Add(category);
                }
            }
            return result;
        }

        public static string CategoryOf(DetailMaterial material)
        {
            return string.IsNullOrWhiteSpace(material.Category) ? OwnCategory : material.Category.Trim();
        }

        private DetailMaterial FindOwn(string id)
        {
            foreach (var material in _own)
            {
                if (material.Id == id)
                {
                    return material;
                }
            }
            return null;
        }

        public bool IsOwn(string id)
        {
            return FindOwn(id) != null;
        }

        public bool IsBuiltIn(string id)
        {
            foreach (var material in _builtIn)
            {
                if (material.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Own materials are checked first, so an override shadows the built-in with the same id. A
        /// null or empty id returns null before any search.
        /// </summary>
        public DetailMaterial Find(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            var own = FindOwn(id);
            if (own != null)
            {
                return own;
            }
            foreach (var material in _builtIn)
            {
                if (material.Id == id)
                {
                    return material;
                }
            }
            return null;
        }

        // Търсене за диалога: всяка дума от търсения текст трябва да се среща в името, описанието,
        // категорията или името на шаблона. Празна категория не филтрира.
        public List<DetailMaterial> Search(string text, string category)
        {
            // Splits on plain spaces only and drops empty pieces. An empty or null text gives no
            // words, the match below stays true, and every material in the chosen category is
            // returned.
            var words = (text ?? string.Empty).Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<DetailMaterial>();
            foreach (var material in All())
            {
                // Compares with the trimmed name from CategoryOf using ordinal equality, so
                // callers should pass names as returned by Categories().
                if (!string.IsNullOrEmpty(category) && CategoryOf(material) != category)
                {
                    continue;
                }
                // Both the text and the words are lowercased with the invariant culture, so
                // matching ignores case; a null Description adds nothing. Example: "битум мемб"
                // matches "Битумна мембрана (СБС)" because each word is a substring of it.
                var searched = (material.Name + " " + material.Description + " " + CategoryOf(material) + " " + DetailPatterns.NameOf(material.Pattern)).ToLowerInvariant();
                var match = true;
                foreach (var word in words)
                {
                    match &= searched.Contains(word);
                }
                if (match)
                {
                    result.Add(material);
                }
            }
            return result;
        }

        // Добавя материала в "Свой" (при нужда – с нов идентификатор) и връща копието.
        public DetailMaterial Store(DetailMaterial material)
        {
            // The caller's object itself is never stored, so later edits to it reach the library
            // only through another Store call.
            var copy = material.Clone();
            copy.Number = 0;
            if (string.IsNullOrEmpty(copy.Id))
            {
                copy.Id = DetailRules.NewId();
            }
            if (string.IsNullOrWhiteSpace(copy.Category))
            {
                // A blank category is taken from whatever is registered under this id, own first,
                // then built-in. For example, an edited "xps" with its category cleared gets
                // "Топлоизолации". A brand-new id finds nothing and falls back to OwnCategory.
                copy.Category = CategoryOf(Find(copy.Id) ?? copy);
            }
            // An existing id is replaced in place, so the entry keeps its position in All and
            // Starter.
            var index = _own.FindIndex(existing => existing.Id == copy.Id);
            if (index >= 0)
            {
                _own[index] = copy;
            }
            else
            {
                _own.Add(copy);
            }
            return copy;
        }

        public bool RemoveOwn(string id)
        {
            // Removes every entry with this id and reports whether any existed. Built-ins are
            // never removed, so once an override is removed, the built-in entry with that id shows
            // again.
            return _own.RemoveAll(material => material.Id == id) > 0;
        }

        // Различава ли се материалът от вградения или "Свой" с този id.
        public bool Differs(DetailMaterial material)
        {
            // Compares against the own override if there is one, otherwise the built-in; an
            // unknown or null id counts as different. Description, Category, Id and Number are not
            // compared. The doubles use a 1e-9 tolerance so that tiny floating-point differences
            // do not count as a change.
            var reference = Find(material.Id);
            return reference == null
                || reference.Name != material.Name || reference.Fill != material.Fill || reference.Pattern != material.Pattern
                || reference.PatternColor != material.PatternColor || Math.Abs(reference.PatternScale - material.PatternScale) > 1e-9
                || reference.Stroke != material.Stroke
                || Math.Abs(reference.Weight - material.Weight) > 1e-9 || Math.Abs(reference.Thickness - material.Thickness) > 1e-9;
        }

        // Копие на материала за документа, без номер.
        public static DetailMaterial ForDocument(DetailMaterial material)
        {
            var result = material.Clone();
            result.Number = 0;
            return result;
        }

        // Стартовият списък (вградени стартови + свои), без номера – за нов документ.
        public List<DetailMaterial> Starter()
        {
            var result = new List<DetailMaterial>();
            var added = new HashSet<string>();
            // Find gives own overrides precedence, so a user-edited "xps" takes the built-in's
            // starter slot.
            foreach (var id in DetailMaterialCatalog.StarterIds)
            {
                var material = Find(id);
                if (material != null)
                {
                    result.Add(ForDocument(material));
                    added.Add(id);
                }
            }
            foreach (var own in _own)
            {
                // HashSet.Add returns false for an id already added, so an override listed in
                // StarterIds is not added twice. The remaining own materials follow in stored
                // order.
                if (added.Add(own.Id))
                {
                    result.Add(ForDocument(own));
                }
            }
            return result;
        }

        // Празна библиотека при липсващ или нечетим файл.
        public static DetailMaterialLibrary Load(string path)
        {
            var library = new DetailMaterialLibrary();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return library;
            }
            try
            {
                // Only I/O, access and corrupt-content errors are swallowed, and any other
                // exception still reaches the caller. Read clears nothing until parsing succeeds,
                // so a failed load returns a library with no own materials.
                library.Read(File.ReadAllBytes(path));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (InvalidDataException)
            {
            }
            return library;
        }

        public void Read(byte[] bytes)
        {
            DetailMaterialFile file;
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    file = Serializer.Deserialize(stream) as DetailMaterialFile;
                }
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException. Rethrowing it
                // as InvalidDataException lets Load treat the file as unreadable.
                throw new InvalidDataException("Файлът с материали е повреден.", ex);
            }
            // The list is cleared only after deserialization succeeds, so a corrupt file leaves
            // the current own materials untouched.
            _own.Clear();
            if (file == null || file.Materials == null)
            {
                return;
            }
            // Записи без Id и повторени Id се прескачат.
            var ids = new HashSet<string>();
            foreach (var material in file.Materials)
            {
                // The first entry with a given id wins; later duplicates and entries without an id
                // are dropped.
                if (material == null || string.IsNullOrEmpty(material.Id) || !ids.Add(material.Id))
                {
                    continue;
                }
                // Fills in missing fields so that Search, Differs and the display can compare and
                // concatenate them without null checks.
                material.Number = 0;
                material.Name = material.Name ?? string.Empty;
                material.Description = material.Description ?? string.Empty;
                material.Category = material.Category ?? string.Empty;
                material.Fill = material.Fill ?? string.Empty;
                material.PatternColor = material.PatternColor ?? string.Empty;
                material.Stroke = string.IsNullOrEmpty(material.Stroke) ? "#111111" : material.Stroke;
                // The negated comparison also catches NaN, so NaN, zero and negative scales all
                // become 1.
                if (!(material.PatternScale > 0))
                {
                    material.PatternScale = 1;
                }
                // The deserialized object itself is kept, not a clone.
                _own.Add(material);
            }
        }

        public byte[] ToBytes()
        {
            var file = new DetailMaterialFile();
            // Own materials are written in list order, so a save and reload keeps their order.
            file.Materials.AddRange(_own);
            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(true) writes a byte-order mark first. Entitize writes line breaks
                // inside values as character references, so they come back unchanged when the file
                // is read.
                var settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(true),
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = "\r\n",
                    NewLineHandling = NewLineHandling.Entitize,
                };
                var namespaces = new XmlSerializerNamespaces();
                // An empty prefix and namespace pair keeps XmlSerializer from adding the xsi and
                // xsd namespace declarations to the root.
                namespaces.Add(string.Empty, string.Empty);
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    Serializer.Serialize(writer, file, namespaces);
                }
                // Disposing the writer at the end of the inner using flushes its buffered output
                // into the stream, which is why the array is read only after that block.
                return stream.ToArray();
            }
        }

        // Запис през временен файл; съществуващият файл се изтрива преди Move.
        public void Save(string path)
        {
            // For a bare file name the directory part is empty, so nothing is created and the
            // relative path is used.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var tempPath = path + ".tmp";
            // The content is written to path + ".tmp" first, so a failure while writing leaves the
            // existing file as it was; a leftover .tmp file is overwritten.
            File.WriteAllBytes(tempPath, ToBytes());
            if (File.Exists(path))
            {
                // File.Move on .NET Framework throws when the destination already exists, so the
                // old file is deleted first.
                File.Delete(path);
            }
            File.Move(tempPath, path);
        }
    }
}
