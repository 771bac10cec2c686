/*
 * Holds one named section's rows and remembers how the section appeared when loaded. Writing uses
 * that memory to choose between an open element, a self-closed one, or leaving the section out.
 */
using System.Collections.Generic;

namespace VelsaVo
{
    public sealed class XdbSection
    {
        public XdbSection(string name)
        {
            Name = name;
            Form = XdbSectionForm.Missing;
        }

        public string Name { get; private set; }

        /// <summary>Вид при зареждане. При Open/SelfClosed е само информация;
        /// записването е по <see cref="FormForWriting"/>.</summary>
        public XdbSectionForm Form { get; set; }

        public List<XdbRow> Rows { get { return _rows; } }

        /// <summary>Каква форма има секцията при записване - по броя на редовете и вида при зареждане.</summary>
        public XdbSectionForm FormForWriting
        {
            // Rows take priority over the loaded form. A section loaded self-closed but given rows
            // is written open, and an emptied section that did exist is written self-closed rather
            // than dropped. Only an empty section that was never present stays missing.
            get
            {
                if (_rows.Count > 0) return XdbSectionForm.Open;
                if (Form != XdbSectionForm.Missing) return XdbSectionForm.SelfClosed;
                return XdbSectionForm.Missing;
            }
        }

        private readonly List<XdbRow> _rows = new List<XdbRow>();
    }
}
