/*
 * Holds mutable drawing defaults for new sketch shapes: stroke colour text, line weight, dash,
 * hatch, fill, bold text, text size and arrowheads.
 */
using PEActs;

namespace PEActsView
{
    /// <summary>Настройки на чертане за новите фигури в скицата.</summary>
    public sealed class SketchStyle
    {
        public string Stroke = "#000000";
        public double Weight = 0.35;
        public SketchDash Dash;
        public SketchHatch Hatch;
        public string Fill = string.Empty;
        public bool Bold;
        public double Size = 2.5;
        public bool StartArrow;
        public bool EndArrow;
    }
}
