/*
 * Represents a laid-out page as a flat list of positioned items. Each item carries its kind,
 * coordinates, text styling and, for filled content, the key it refers to.
 */
using System.Collections.Generic;

namespace PEActs
{
    public sealed class ActPageItem
    {
        public ActItemKind Kind;
        public double X, Y, Width, Height, X2, Y2;
        public string Text;
        public double Size;
        public bool Bold;
        public ActTextStyle Style;
        public string Target;     // ключ на поле/таблица/скица
        public SketchModel Sketch;
        public double Weight = 0.5;
    }

    public sealed class ActPage
    {
        public readonly List<ActPageItem> Items = new List<ActPageItem>();
    }
}
