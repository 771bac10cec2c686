/*
 * Gives typed read access to one section row, which is stored as a generic XdbElement with named
 * attributes, and builds empty rows with the attribute set each section expects. Attribute names
 * come from XdbSchema. The analysis text is decoded through XdbAnalysisCodec on each call to
 * GetResources.
 */
using System;
using System.Collections.Generic;

namespace VelsaVo
{
    /// <summary>
    /// Ред от секции СМР, Труд, Материали, Механизация и Услуги.
    /// </summary>
    public class XdbRow : XdbElement
    {
        public string Code { get { return GetOrEmpty(XdbSchema.Code); } }
        public string Name { get { return GetOrEmpty(XdbSchema.Name); } }
        public string Unit { get { return GetOrEmpty(XdbSchema.Unit); } }
        public string Path { get { return GetOrEmpty(XdbSchema.Path); } }
        /// <summary>
        /// A row counts as a branch only when its type attribute equals TypeBranch; a missing or
        /// different value means a plain row.
        /// </summary>
        public bool IsBranch { get { return Get(XdbSchema.Type) == XdbSchema.TypeBranch; } }
        public int Depth { get { return XdbPath.Depth(Path); } }
        public string Analysis { get { return GetOrEmpty(XdbSchema.Analysis); } }

        /// <summary>Разбор на анализа.</summary>
        public List<XdbResourceRecord> GetResources() { return XdbAnalysisCodec.Parse(Analysis); }

        /// <summary>Името заедно със степента.</summary>
        public string LabourName { get { return XdbNames.ComposeLabourName(Name, GetOrEmpty(XdbSchema.Grade)); } }

        /// <summary>Нов ред за избраната секция.
        /// Слагат се всички атрибути на секцията, а за СМР и cdata.</summary>
        public static XdbRow CreateFor(string sectionName, bool isBranch)
        {
            XdbRow row = new XdbRow();
            // The defaults cover the services section, so any section name not matched below,
            // including an unknown one, gets the priced attribute set and the service element.
            string[] attributes = XdbSchema.PricedRowAttributes;
            string element = XdbSchema.ElementService;

            if (sectionName == XdbSchema.Cmp)
            {
                attributes = XdbSchema.CmpRowAttributes;
                element = XdbSchema.ElementCmp;
            }
            else if (sectionName == XdbSchema.Work)
            {
                attributes = XdbSchema.WorkRowAttributes;
                element = XdbSchema.ElementWork;
            }
            else if (sectionName == XdbSchema.Materials)
            {
                attributes = XdbSchema.MaterialRowAttributes;
                element = XdbSchema.ElementMaterial;
            }
            else if (sectionName == XdbSchema.Mechanization)
            {
                // Mechanization keeps the priced attribute set and changes only the element name.
                element = XdbSchema.ElementMechanization;
            }

            // Every attribute of the section is added with an empty value, in schema order, before
            // the element and type are set.
            foreach (string name in attributes)
                row.Attributes.Add(new XdbAttribute(name, string.Empty));

            row.Set(XdbSchema.Element, element);
            row.Set(XdbSchema.Type, isBranch ? XdbSchema.TypeBranch : XdbSchema.TypeRow);

            // Only rows of the work-item section get a note, and it starts empty in CDATA form.
            if (sectionName == XdbSchema.Cmp)
            {
                row.NoteForm = XdbNoteForm.CData;
                row.Note = string.Empty;
            }

            return row;
        }
    }
}
