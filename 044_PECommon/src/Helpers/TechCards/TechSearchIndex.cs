/*
 * One inverted index of search.ctk (an Index element): the document keys in Doc elements, then
 * one F element per word form (a stem made by TechSearch.Tokens) with its postings:
 *
 *   <Index Kind="Cards|Analyses">
 *     <Doc Id="card id | set.number"/>
 *     <F T="бетонира"><P D="0" M="1" I="65535"/></F>
 *   </Index>
 *
 * D is the position of the document in the Doc list, M the mask of the parts the form stands in
 * (bit 0: the name) and I its weight in the document, 0..65535.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PECommon.Helpers.TechCards
{
    public class TechSearchIndex
    {
        // Формите, подредени по Ordinal, за да се намират префиксите с двоично търсене.
        private string[] _forms;
        private int[][] _postings;   // per form: doc, mask, impact, doc, mask, impact...

        public IList<string> Docs { get; private set; }

        public int N { get { return Docs.Count; } }

        // Една намерена форма: в колко документа е и дали съвпада точно с думата.
        public class Form
        {
            internal int[] Postings;
            public int Df { get { return Postings.Length / 3; } }
            public bool Exact { get; set; }
        }

        public static TechSearchIndex Read(XElement element)
        {
            TechSearchIndex index = new TechSearchIndex
            {
                Docs = element.Elements("Doc").Select(d => (string)d.Attribute("Id") ?? String.Empty).ToList()
            };

            List<XElement> forms = element.Elements("F").OrderBy(f => (string)f.Attribute("T"), StringComparer.Ordinal).ToList();
            index._forms = forms.Select(f => (string)f.Attribute("T")).ToArray();
            index._postings = forms.Select(f => f.Elements("P").SelectMany(p => new int[] { (int)p.Attribute("D"), (int?)p.Attribute("M") ?? 0, (int?)p.Attribute("I") ?? 65535 }).ToArray()).ToArray();

            return index;
        }

        // Формите на думата: точната, а за префиксна дума и всички, които започват с нея.
        public List<Form> Lookup(TechQueryTerm term)
        {
            List<Form> result = new List<Form>();
            int k = Array.BinarySearch(_forms, term.Stem, StringComparer.Ordinal);
            if (k < 0)
                k = ~k;

            for (; k < _forms.Length && _forms[k].StartsWith(term.Stem, StringComparison.Ordinal); k++)
            {
                bool exact = _forms[k].Length == term.Stem.Length;
                if (exact || term.Prefix)
                    result.Add(new Form { Postings = _postings[k], Exact = exact });
            }

            return result;
        }

        public int Doc(Form form, int k)
        {
            return form.Postings[k * 3];
        }

        public int Mask(Form form, int k)
        {
            return form.Postings[k * 3 + 1];
        }

        public int Impact(Form form, int k)
        {
            return form.Postings[k * 3 + 2];
        }
    }
}
