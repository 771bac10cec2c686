/*
 * Holds one XDB version 2 database as read: root attributes, the Информация element, the optional
 * Параметри list and five row sections. All are kept in the order and form needed to write the
 * file back byte for byte. GetPercents and SetPercents find percent parameters by their Тип
 * attribute and read or write their Стойност attribute. CreateEmpty builds a new database that
 * XdbWriter can write without further setup.
 */
using System.Collections.Generic;

namespace VelsaVo
{
    /// <summary>База с анализи по формата XDB версия 2.</summary>
    public sealed class XdbDocument
    {
        private readonly List<XdbAttribute> _rootAttributes = new List<XdbAttribute>();
        private readonly List<XdbElement> _parameters = new List<XdbElement>();

        public XdbDocument()
        {
            // The section names given here are the XML element names XdbWriter writes.
            Info = new XdbElement();
            Cmp = new XdbSection("СМР");
            Work = new XdbSection("Труд");
            Materials = new XdbSection("Материали");
            Mechanization = new XdbSection("Механизация");
            Services = new XdbSection("Услуги");
        }

        /// <summary>Атрибутите на корена, съхранявани както са получени.</summary>
        public List<XdbAttribute> RootAttributes { get { return _rootAttributes; } }

        /// <summary>Секцията „Информация“.</summary>
        public XdbElement Info { get; private set; }

        /// <summary>Дали секцията „Параметри“ я има.</summary>
        public bool HasParameters { get; set; }

        /// <summary>Параметрите на базата.</summary>
        public List<XdbElement> Parameters { get { return _parameters; } }

        public XdbSection Cmp { get; private set; }
        public XdbSection Work { get; private set; }
        public XdbSection Materials { get; private set; }
        public XdbSection Mechanization { get; private set; }
        public XdbSection Services { get; private set; }

        public XdbSection[] Sections
        {
            // A new array is built on every call, in the order XdbWriter writes the sections;
            // replacing an element of the array does not change the document.
            get { return new XdbSection[] { Cmp, Work, Materials, Mechanization, Services }; }
        }

        public XdbSection CatalogFor(XdbResourceKind kind)
        {
            // Cmp has no resource kind and is never returned; Unknown and any other value give
            // null.
            switch (kind)
            {
                case XdbResourceKind.Work: return Work;
                case XdbResourceKind.Material: return Materials;
                case XdbResourceKind.Mechanization: return Mechanization;
                case XdbResourceKind.Service: return Services;
                default: return null;
            }
        }

        /// <summary>Процентите допълнителни разходи за всеки вид ресурс.</summary>
        public XdbPercents GetPercents()
        {
            // A missing parameter, or one whose Стойност does not parse, reads as 0.
            return new XdbPercents(
                GetPercent("dop-trd"),
                GetPercent("dop-mtr"),
                GetPercent("dop-mhn"),
                GetPercent("dop-usl"));
        }

        /// <summary>
        /// Записва процентите допълнителни разходи, без да изхвърля другите
        /// параметри.
        /// </summary>
        public void SetPercents(XdbPercents percents)
        {
            // Null leaves the parameters unchanged. Otherwise SetPercent writes each percent only
            // if it is missing or different.
            if (percents == null) return;

            SetPercent("dop-trd", percents.Work);
            SetPercent("dop-mtr", percents.Materials);
            SetPercent("dop-mhn", percents.Mechanization);
            SetPercent("dop-usl", percents.Services);
        }

        /// <summary>
        /// Нова празна база версия 2 с проценти 80/10/25/0 и самозатворени секции.
        /// </summary>
        public static XdbDocument CreateEmpty(string name, string code, string description, string author, string revision)
        {
            XdbDocument document = new XdbDocument();

            // XdbReader requires this version attribute, so the result can be read back.
            document.RootAttributes.Add(new XdbAttribute("версия", "2"));

            document.Info.Set("dbName", name ?? string.Empty);
            document.Info.Set("Code", code ?? string.Empty);
            document.Info.Set("Description", description ?? string.Empty);
            document.Info.Set("Author", author ?? string.Empty);
            document.Info.Set("Revison", revision ?? string.Empty);
            // An empty CDATA note makes Информация come out as an empty CDATA block rather than a
            // self-closed element.
            document.Info.NoteForm = XdbNoteForm.CData;
            document.Info.Note = string.Empty;

            document.HasParameters = true;
            // FormatPercent writes 80 as "80", and the four parameters are appended in the order
            // dop-trd, dop-mtr, dop-mhn, dop-usl.
            document.SetPercents(new XdbPercents(80, 10, 25, 0));

            foreach (XdbSection section in document.Sections)
                section.Form = XdbSectionForm.SelfClosed;

            return document;
        }

        private double GetPercent(string type)
        {
            XdbElement parameter = FindParameter(type);
            return parameter == null ? 0 : parameter.GetNumber("Стойност");
        }

        private void SetPercent(string type, double value)
        {
            XdbElement parameter = FindParameter(type);
            // A missing percent is appended as a new parameter with Тип first and Стойност second.
            // HasParameters is set so the writer emits the section even if the file had none.
            if (parameter == null)
            {
                parameter = new XdbElement();
                parameter.Set("Тип", type);
                parameter.Set("Стойност", XdbNumber.FormatPercent(value));
                _parameters.Add(parameter);
                HasParameters = true;
                return;
            }

            // When the stored value already parses to the same number, its text is left alone. So
            // "80.0" stays "80.0" instead of becoming "80", and the file still round-trips.
            if (parameter.Has("Стойност") && parameter.GetNumber("Стойност") == value) return;
            parameter.Set("Стойност", XdbNumber.FormatPercent(value));
        }

        private XdbElement FindParameter(string type)
        {
            // The first parameter whose Тип matches exactly wins; later duplicates are never read
            // or changed.
            foreach (XdbElement parameter in _parameters)
                if (parameter.Get("Тип") == type) return parameter;
            return null;
        }
    }

    /// <summary>Атрибут: име и стойност.</summary>
    public sealed class XdbAttribute
    {
        public XdbAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name cannot change after construction while Value can, which is how XdbElement.Set
        /// updates an attribute in place.
        /// </summary>
        public string Name { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>Елемент от формата: атрибути и текст.</summary>
    public class XdbElement
    {
        private readonly System.Collections.Generic.List<XdbAttribute> _attributes = new System.Collections.Generic.List<XdbAttribute>();

        /// <summary>Атрибутите, в реда, в който са получени и се пишат.</summary>
        public System.Collections.Generic.List<XdbAttribute> Attributes { get { return _attributes; } }

        /// <summary>CDATA или обикновен текст от елемента; null, ако няма такъв.</summary>
        public string Note { get; set; }

        public XdbNoteForm NoteForm { get; set; }

        public bool Has(string name) { return Find(name) != null; }

        public string Get(string name)
        {
            XdbAttribute attribute = Find(name);
            return attribute == null ? null : attribute.Value;
        }

        public string GetOrEmpty(string name)
        {
            return Get(name) ?? string.Empty;
        }

        /// <summary>
        /// An existing attribute keeps its position and only its value changes. A new one is
        /// appended after all others, so the written attribute order stays stable.
        /// </summary>
        public void Set(string name, string value)
        {
            XdbAttribute attribute = Find(name);
            if (attribute != null) { attribute.Value = value; return; }
            _attributes.Add(new XdbAttribute(name, value));
        }

        public double GetNumber(string name)
        {
            // A missing attribute and text that does not parse both give 0.
            return XdbNumber.ParseOrZero(Get(name));
        }

        private XdbAttribute Find(string name)
        {
            // Names compare ordinally and case-sensitively, and the first match is returned.
            for (int i = 0; i < _attributes.Count; i++)
                if (_attributes[i].Name == name) return _attributes[i];
            return null;
        }
    }

    /// <summary>Процентите допълнителни разходи по видове ресурси.</summary>
    public sealed class XdbPercents
    {
        public XdbPercents() { }

        public XdbPercents(double work, double materials, double mechanization, double services)
        {
            Work = work; Materials = materials; Mechanization = mechanization; Services = services;
        }

        public double Work { get; set; }
        public double Materials { get; set; }
        public double Mechanization { get; set; }
        public double Services { get; set; }

        public double For(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work: return Work;
                case XdbResourceKind.Material: return Materials;
                case XdbResourceKind.Mechanization: return Mechanization;
                case XdbResourceKind.Service: return Services;
                // Unknown and any other kind get no additional percent.
                default: return 0;
            }
        }
    }
}
