/*
 * Describes one parsed template: its header values, its sections, the ordered lines to render, and
 * the fields, tables and sketches that those lines point to by key. The lookup methods scan their
 * lists in order and return the first match or null. Caption and TitleOf build the printed title
 * from Kind and Id.
 */
using System.Collections.Generic;

namespace PEActs
{
    public sealed class ActFormField
    {
        /// <summary>
        /// The parser builds Key as "section/name", or as the bare name when no section is open,
        /// while Name keeps the bare name.
        /// </summary>
        public string Key;
        public string Name;
        public string Section = string.Empty;
        public string Hint = string.Empty;
        public bool IsOptional;
        public bool IsLongText;
        /// <summary>
        /// This is the source line with this field shown as "[name]" and every other placeholder
        /// shown as "…".
        /// </summary>
        public string Context = string.Empty;
    }

    public sealed class ActFormTable
    {
        public string Key;
        public string Name;
        public string Section = string.Empty;
        public List<string> Columns = new List<string>();
    }

    public sealed class ActFormSketch
    {
        public string Key;
        public string Name;
        public string Section = string.Empty;
        public string Caption = string.Empty;
    }

    public sealed class ActFormSigner
    {
        public string Label;
        /// <summary>
        /// This is the key of the field whose value goes with this signer, or empty when the
        /// template names none or names an unknown field.
        /// </summary>
        public string Field = string.Empty;
    }

    public sealed class ActFormLine
    {
        public ActFormLineKind Kind = ActFormLineKind.Text;
        public string Text = string.Empty;
        public string Section = string.Empty;

        // ref сочи към таблица/скица, label и signers — за подписите.
        public string Ref = string.Empty;
        public string Label = string.Empty;
        public List<ActFormSigner> Signers = new List<ActFormSigner>();
    }

    public sealed class ActFormSection
    {
        public string Id;
        public string Name;
    }

    public sealed class ActForm
    {
        public string Id = string.Empty;
        public string Annex = string.Empty;
        public string Amendments = string.Empty;
        public string Kind = string.Empty;
        public string Name = string.Empty;
        public string ShortName = string.Empty;
        public string Basis = string.Empty;
        public List<ActFormSection> Sections = new List<ActFormSection>();
        public List<ActFormLine> Lines = new List<ActFormLine>();
        public List<ActFormField> Fields = new List<ActFormField>();
        public List<ActFormTable> Tables = new List<ActFormTable>();
        public List<ActFormSketch> Sketches = new List<ActFormSketch>();

        /// <summary>
        /// Matches on Key only, so a bare name finds nothing inside a section. Table and Sketch
        /// also accept the bare Name.
        /// </summary>
        public ActFormField Field(string key)
        {
            foreach (ActFormField f in Fields) { if (f.Key == key) { return f; } }
            return null;
        }

        public ActFormTable Table(string key)
        {
            // Accepting Name as well as Key lets callers omit the section. When two sections use
            // the same name, the one declared first wins.
            foreach (ActFormTable t in Tables) { if (t.Key == key || t.Name == key) { return t; } }
            return null;
        }

        public ActFormSketch Sketch(string key)
        {
            foreach (ActFormSketch s in Sketches) { if (s.Key == key || s.Name == key) { return s; } }
            return null;
        }

        public bool HasSection(string id)
        {
            foreach (ActFormSection s in Sections) { if (s.Id == id) { return true; } }
            return false;
        }

        public string KindWord
        {
            get
            {
                // Kind is compared exactly as written after @вид. Any other value, including an
                // empty one, gives the generic "Акт".
                switch (Kind)
                {
                    case "КОНСТАТИВЕН АКТ":
                        return "Констативен акт";
                    case "ПРОТОКОЛ":
                        return "Протокол";
                    case "ЗАПОВЕДНА КНИГА":
                        return "Заповедна книга";
                    default:
                        return "Акт";
                }
            }
        }

        public string Caption
        {
            get { return KindWord + " обр. " + Id; }
        }

        public string TitleOf(int number)
        {
            // For example, Kind "ПРОТОКОЛ", Id "2а" and number 5 give "Протокол обр. 2а № 5".
            return Caption + " № " + number.ToString();
        }
    }
}
