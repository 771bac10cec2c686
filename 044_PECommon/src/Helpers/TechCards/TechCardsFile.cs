/*
 * Reads a catalogue of technical cards stored as encrypted XML. An index file in the catalogue
 * directory describes modules, sections, groups, themes and cards, and each card's content lives
 * in its own file. ReadIndex builds the navigation tree plus a flat card list; ReadCard later
 * loads one card's chapters and blocks from the index's directory and the card's File path. Every
 * file goes through ReadXml, and missing attributes read as empty strings through Attr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PECore;

namespace PECommon.Helpers.TechCards
{
    /// <summary>
    /// Чете шифрованите XML файлове с техкарти. Файловете се имат ПО ПОДРАЗБИРАНЕ в
    /// [Каталог на приложението]/Content/TechCards/.
    /// </summary>
    public static class TechCardsFile
    {
        public const string IndexFileName = "index.ctk";

        public static string DefaultDirectory
        {
            // Resolved from the application's base directory on each access, so it does not depend
            // on the current working directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "TechCards"); }
        }

        /// <summary>
        /// Проверява дали в папката има индекс <c>index.ctk</c>.
        /// </summary>
        public static bool Exists(string directory)
        {
            // Checks only the index file; card files named in it may still be absent.
            return File.Exists(Path.Combine(directory, IndexFileName));
        }

        private static XDocument ReadXml(string path)
        {
            // The whole file is read as text and passed to EncryptionHelper.Decrypt before
            // parsing. A missing file throws from File.ReadAllText, and malformed XML throws
            // XmlException from XDocument.Parse.
            return XDocument.Parse(EncryptionHelper.Decrypt(File.ReadAllText(path)));
        }

        private static string Attr(XElement element, string name)
        {
            // Returning an empty string instead of null lets callers compare values without null
            // checks.
            var attr = element.Attribute(name);
            return attr == null ? string.Empty : attr.Value;
        }

        private static string Description(XElement element)
        {
            // Reads the text of the first child element named Description, or returns an empty
            // string when there is none.
            var d = element.Element("Description");
            return d == null ? string.Empty : d.Value;
        }

        /// <summary>
        /// Връща дърво на техкартите (без съдържанието на картите) и плоския им списък — двата ползват
        /// едни и същи <see cref="TechCardInfo"/> обекти.
        /// </summary>
        public static TechCardsIndex ReadIndex(string directory)
        {
            // The root element's name is not checked; only its direct Module children are read.
            // Each section, group, theme and card gets a reference back to its parent.
            var doc = ReadXml(Path.Combine(directory, IndexFileName));
            var root = doc.Root;
            var index = new TechCardsIndex { Directory = directory, Title = Attr(root, "Title") };

            foreach (var moduleElement in root.Elements("Module"))
            {
                var module = new TechModule { Code = Attr(moduleElement, "Code"), Name = Attr(moduleElement, "Name") };
                index.Modules.Add(module);

                foreach (var sectionElement in moduleElement.Elements("Section"))
                {
                    var section = new TechSection
                    {
                        Code = Attr(sectionElement, "Code"),
                        Name = Attr(sectionElement, "Name"),
                        Description = Description(sectionElement),
                        Module = module
                    };
                    module.Sections.Add(section);

                    foreach (var groupElement in sectionElement.Elements("Group"))
                    {
                        var group = new TechGroup
                        {
                            Code = Attr(groupElement, "Code"),
                            Name = Attr(groupElement, "Name"),
                            Section = section
                        };
                        section.Groups.Add(group);

                        // Cards placed directly in a group, outside any Theme, are gathered into
                        // one unnamed theme added before the named ones. A group with no such
                        // cards gets no unnamed theme.
                        var looseCards = groupElement.Elements("Card").ToList();
                        if (looseCards.Count > 0)
                        {
                            AddTheme(index, group, null, looseCards);
                        }

                        foreach (var themeElement in groupElement.Elements("Theme"))
                        {
                            AddTheme(index, group, themeElement, themeElement.Elements("Card"));
                        }
                    }
                }
            }

            return index;
        }

        private static void AddTheme(TechCardsIndex index, TechGroup group, XElement themeElement, IEnumerable<XElement> cards)
        {
            // For loose cards themeElement is null, so Code and Name stay null and HasName is
            // false.
            var theme = new TechTheme { Group = group };
            if (themeElement != null)
            {
                theme.Code = Attr(themeElement, "Code");
                theme.Name = Attr(themeElement, "Name");
            }
            group.Themes.Add(theme);
            foreach (var cardElement in cards)
            {
                // Position is the card's index in index.Cards, taken before it is appended. If the
                // first group has two loose cards and a theme of three, the loose ones get 0 and 1
                // and the theme's cards 2 to 4. Pdf is true only for the exact lowercase text
                // "true".
                var card = new TechCardInfo
                {
                    Id = Attr(cardElement, "Id"),
                    Code = Attr(cardElement, "Code"),
                    Name = Attr(cardElement, "Name"),
                    File = Attr(cardElement, "File"),
                    IsPdf = Attr(cardElement, "Pdf") == "true",
                    Description = Description(cardElement),
                    Theme = theme,
                    Position = index.Cards.Count
                };
                theme.Cards.Add(card);
                index.Cards.Add(card);
            }
        }

        public static TechCardDocument ReadCard(TechCardsIndex index, TechCardInfo card)
        {
            // File holds '/'-separated paths relative to the index's directory; the separators are
            // converted for the platform before combining.
            var doc = ReadXml(Path.Combine(index.Directory, card.File.Replace('/', Path.DirectorySeparatorChar)));
            var root = doc.Root;
            var result = new TechCardDocument { Card = card, Source = Attr(root, "Source") };

            foreach (var chapterElement in root.Elements("Chapter"))
            {
                var chapter = new TechChapter { Number = Attr(chapterElement, "Number"), Title = Attr(chapterElement, "Title") };
                result.Chapters.Add(chapter);

                // Every child element of a chapter becomes a block in document order, whatever its
                // name.
                foreach (var blockElement in chapterElement.Elements())
                {
                    chapter.Blocks.Add(ReadBlock(blockElement));
                }
            }

            return result;
        }

        private static TechBlock ReadBlock(XElement b)
        {
            // Table and Image elements get their own kinds; any other element name falls through
            // to a text block.
            switch (b.Name.LocalName)
            {
                case "Table":
                {
                    var table = new TechBlock { Kind = TechBlockKind.Table };
                    foreach (var rowElement in b.Elements("Row"))
                    {
                        var row = new TechTableRow { IsHeader = Attr(rowElement, "Header") == "true" };
                        table.Rows.Add(row);
                        foreach (var cellElement in rowElement.Elements("Cell"))
                        {
                            int span;
                            // A cell's Text joins only its direct text nodes, so text inside child
                            // elements such as Image is left out. Span falls back to 1 when
                            // missing, unparsable or not above 1, so "3" gives 3 and "0" gives 1.
                            var cell = new TechTableCell
                            {
                                Text = string.Concat(cellElement.Nodes().OfType<XText>().Select(x => x.Value)),
                                Span = int.TryParse(Attr(cellElement, "Span"), out span) && span > 1 ? span : 1,
                                IsMerged = Attr(cellElement, "Merged") == "true"
                            };
                            foreach (var imageElement in cellElement.Elements("Image"))
                            {
                                cell.Images.Add(ReadImage(imageElement));
                            }
                            row.Cells.Add(cell);
                        }
                    }
                    return table;
                }
                case "Image":
                    return new TechBlock { Kind = TechBlockKind.Image, Image = ReadImage(b) };
                default:
                {
                    // Несъществуващ Kind (напр. „Quote") не хвърля — параграфът се показва като текст
                    int level;
                    // Text is b.Value, which joins the text of all descendants. Level is 0 when
                    // missing or unparsable, and is otherwise taken as written, including negative
                    // numbers.
                    return new TechBlock
                    {
                        Kind =
                            Attr(b, "Kind") == "Subheading" ? TechBlockKind.Subheading :
                            Attr(b, "Kind") == "List" ? TechBlockKind.ListItem :
                            TechBlockKind.Paragraph,
                        Text = b.Value,
                        Level = int.TryParse(Attr(b, "Level"), out level) ? level : 0
                    };
                }
            }
        }

        private static TechImage ReadImage(XElement i)
        {
            // The Type attribute becomes ContentType unchanged, and the element text is decoded
            // from Base64; invalid Base64 throws FormatException.
            return new TechImage { ContentType = Attr(i, "Type"), Data = Convert.FromBase64String(i.Value) };
        }
    }

    public class TechCardsIndex
    {
        public TechCardsIndex()
        {
            Modules = new List<TechModule>();
            Cards = new List<TechCardInfo>();
        }

        public string Directory { get; set; }
        public string Title { get; set; }
        public List<TechModule> Modules { get; private set; }
        /// <summary>Плоският списък на всички карти — същите обекти като в дървото.</summary>
        public List<TechCardInfo> Cards { get; private set; }
        /// <summary>
        /// Recomputed on every read by summing across modules, as are the CardCount properties,
        /// which roll up from themes through groups and sections.
        /// </summary>
        public int SectionCount { get { return Modules.Sum(m => m.Sections.Count); } }
    }

    public class TechModule
    {
        public TechModule() { Sections = new List<TechSection>(); }
        public string Code { get; set; }
        public string Name { get; set; }
        public List<TechSection> Sections { get; private set; }
        public int CardCount { get { return Sections.Sum(s => s.CardCount); } }
    }

    public class TechSection
    {
        public TechSection() { Groups = new List<TechGroup>(); }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public TechModule Module { get; set; }
        public List<TechGroup> Groups { get; private set; }
        public int CardCount { get { return Groups.Sum(g => g.CardCount); } }
    }

    public class TechGroup
    {
        public TechGroup() { Themes = new List<TechTheme>(); }
        public string Code { get; set; }
        public string Name { get; set; }
        public TechSection Section { get; set; }
        public List<TechTheme> Themes { get; private set; }
        public int CardCount { get { return Themes.Sum(t => t.Cards.Count); } }
    }

    /// <summary>
    /// Тема с Code/Name <c>null</c> събира картите, които в групата са без тема.
    /// </summary>
    public class TechTheme
    {
        public TechTheme() { Cards = new List<TechCardInfo>(); }
        public string Code { get; set; }
        public string Name { get; set; }
        public TechGroup Group { get; set; }
        public List<TechCardInfo> Cards { get; private set; }
        /// <summary>
        /// False for the loose-card theme, and also for a theme element whose Code and Name
        /// attributes are both missing or empty, because Attr returns empty strings.
        /// </summary>
        public bool HasName { get { return !string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Code); } }
    }
}
