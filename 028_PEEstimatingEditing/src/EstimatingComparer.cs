/*
 * Compares the positions of the open estimate with those of another estimate file. Positions are
 * matched by code, description and unit, trimmed and ignoring case; positions with the same key pair
 * off first with first. A pair is Same when quantity and unit price agree and Changed otherwise; a
 * position of the open estimate left without a twin is New, one of the other file is Removed.
 */
using PEModel;
using System;
using System.Collections.Generic;

namespace PEEstimatingEditing
{
    /// <summary>Ред от сравнението на две сметки.</summary>
    public class ComparisonLine
    {
        public ComparisonStatus Status { get; set; }
        public string PathCode { get; set; }
        public string Code { get; set; }
        public string RowName { get; set; }
        public string RowDimension { get; set; }
        public double? Quantity { get; set; }
        public double? OtherQuantity { get; set; }
        public double? UnitPrice { get; set; }
        public double? OtherUnitPrice { get; set; }
    }

    public static class EstimatingComparer
    {
        public static List<ComparisonLine> Compare(EstimatingModel current, EstimatingModel other)
        {
            List<RowBase> otherPositions = Positions(other);
            var otherByKey = new Dictionary<string, Queue<RowBase>>(StringComparer.CurrentCultureIgnoreCase);
            foreach (RowBase row in otherPositions)
            {
                if (!otherByKey.TryGetValue(Key(row), out Queue<RowBase> queue))
                    otherByKey.Add(Key(row), queue = new Queue<RowBase>());
                queue.Enqueue(row);
            }

            var lines = new List<ComparisonLine>();
            foreach (RowBase row in Positions(current))
            {
                RowBase twin = otherByKey.TryGetValue(Key(row), out Queue<RowBase> queue) && queue.Count > 0 ? queue.Dequeue() : null;
                ComparisonLine line = Line(row, twin == null ? ComparisonStatus.New : ComparisonStatus.Same);
                if (twin != null)
                {
                    line.OtherQuantity = twin.Quantity;
                    line.OtherUnitPrice = twin.UnitPrice;
                    if (line.Quantity != line.OtherQuantity || line.UnitPrice != line.OtherUnitPrice)
                        line.Status = ComparisonStatus.Changed;
                }
                lines.Add(line);
            }

            // The twins no position of the open estimate took are there only in the other file.
            foreach (RowBase row in otherPositions)
            {
                if (otherByKey.TryGetValue(Key(row), out Queue<RowBase> queue) && queue.Contains(row))
                {
                    ComparisonLine line = Line(row, ComparisonStatus.Removed);
                    line.OtherQuantity = row.Quantity;
                    line.OtherUnitPrice = row.UnitPrice;
                    line.Quantity = null;
                    line.UnitPrice = null;
                    lines.Add(line);
                }
            }

            return lines;
        }

        /// <summary>Позициите (редове с анализ и плоски редове) в реда на дървото.</summary>
        private static List<RowBase> Positions(EstimatingModel model)
        {
            var rows = new List<RowBase>();
            EstimatingIteratorHelper.Iterate(model, (RowBase row) =>
            {
                if (row is RowModel || row is FlatRowModel)
                    rows.Add(row);
            });
            return rows;
        }

        private static string Key(RowBase row)
        {
            return (row.Code ?? string.Empty).Trim() + "\n" + (row.RowName ?? string.Empty).Trim() + "\n" + (row.RowDimension ?? string.Empty).Trim();
        }

        private static ComparisonLine Line(RowBase row, ComparisonStatus status)
        {
            return new ComparisonLine
            {
                Status = status,
                PathCode = row.PathCode,
                Code = row.Code,
                RowName = row.RowName,
                RowDimension = row.RowDimension,
                Quantity = row.Quantity,
                UnitPrice = row.UnitPrice
            };
        }
    }
}
