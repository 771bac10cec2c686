/*
 * Carries a page's index, size and rotation along with two PageBoxMapper instances; Mapper
 * converts between model and PDF coordinates.
 */
using System;

namespace EldaDor.Pdf
{
    public sealed class PdfPageInfo
    {
        public int Index { get; internal set; }
        public double Width { get; internal set; }
        public double Height { get; internal set; }
        public int Rotation { get; internal set; }
        public PageBoxMapper Mapper { get; internal set; }
        public PageBoxMapper MediaMapper { get; internal set; }
    }
}
