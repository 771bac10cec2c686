/*
 * One entry in a list of differences: its kind, the code, name and unit it concerns, optional old
 * and new prices, details, and the related row.
 */
using System;

namespace VelsaVo.Editing
{
    public sealed class XdbDifference
    {
        public XdbDifferenceKind Kind { get; internal set; }
        public string Code { get; internal set; }
        public string Name { get; internal set; }
        public string Unit { get; internal set; }
        public double? OldPrice { get; internal set; }
        public double? NewPrice { get; internal set; }
        public string Details { get; internal set; }
        public XdbEditorRow Row { get; internal set; }

        public string KindName
        {
            get
            {
                switch (Kind)
                {
                    case XdbDifferenceKind.Added: return "Нова";
                    case XdbDifferenceKind.Removed: return "Махната";
                    // Any kind other than Added or Removed is shown as changed.
                    default: return "Променена";
                }
            }
        }

        public double? PriceChange
        {
            get
            {
                // A change is given only when both prices exist, and it is rounded to 2 decimals:
                // old 10.00 and new 12.456 give 2.46. If either price is missing, the result is
                // null.
                if (OldPrice.HasValue && NewPrice.HasValue)
                    return Math.Round(NewPrice.Value - OldPrice.Value, 2);
                return null;
            }
        }
    }
}
