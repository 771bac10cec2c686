/*
 * Compares the leaf rows of two documents and lists added, changed and removed positions. Rows are
 * matched by a key made from the trimmed code, or from the trimmed name when the code is blank.
 * The other document's leaf rows are first queued per key in tree order, so rows with the same key
 * pair off first with first. Each current row then takes the next twin from its queue: it is
 * reported as added when none is left, or as changed when Describe finds a difference. A last pass
 * over the other document reports the twins that no current row took as removed.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelsaVo.Editing
{
    /// <summary>Сравнява две тарифи по код и по състав и връща списък с разлики.</summary>
    public static class XdbCompareService
    {
        public static List<XdbDifference> Compare(XdbEditorDocument current, XdbEditorDocument other)
        {
            List<XdbDifference> result = new List<XdbDifference>();
            // A null document on either side gives an empty list, not a list where every row
            // counts as added or removed.
            if (current == null || other == null)
            {
                return result;
            }
            // The ordinal comparer makes keys case-sensitive, so codes that differ only in letter
            // case do not match.
            Dictionary<string, Queue<XdbEditorRow>> otherByKey = new Dictionary<string, Queue<XdbEditorRow>>(StringComparer.Ordinal);
            foreach (XdbEditorRow row in other.AllRows())
            {
                if (row.IsBranch)
                {
                    continue;
                }
                Queue<XdbEditorRow> queue = null;
                if (!otherByKey.TryGetValue(Key(row), out queue))
                {
                    queue = new Queue<XdbEditorRow>();
                    otherByKey.Add(Key(row), queue);
                }
                queue.Enqueue(row);
            }
            foreach (XdbEditorRow row in current.AllRows())
            {
                if (row.IsBranch)
                {
                    continue;
                }
                Queue<XdbEditorRow> queue = null;
                if (!otherByKey.TryGetValue(Key(row), out queue) || queue.Count == 0)
                {
                    result.Add(Create(XdbDifferenceKind.Added, row, null, row.Price, "Позицията я няма в другата база."));
                    continue;
                }
                // Dequeuing pairs duplicates in order: with two current rows and one other row
                // under the same key, the first pairs up and the second is reported as added.
                XdbEditorRow twin = queue.Dequeue();
                string details = Describe(row, twin);
                // An empty description means the pair is identical, and identical pairs produce no
                // entry.
                if (details.Length > 0)
                {
                    // The old price comes from the other document and the new price from the
                    // current one.
                    result.Add(Create(XdbDifferenceKind.Changed, row, twin.Price, row.Price, details));
                }
            }
            foreach (XdbEditorRow row in other.AllRows())
            {
                if (row.IsBranch)
                {
                    continue;
                }
                Queue<XdbEditorRow> queue = null;
                // Leftover twins stay in each queue in the other document's traversal order, so
                // walking that document again finds each leftover exactly when it is at the head
                // of its queue. Rows that were already taken never match Peek and are skipped.
                if (otherByKey.TryGetValue(Key(row), out queue) && queue.Count > 0 && object.ReferenceEquals(queue.Peek(), row))
                {
                    queue.Dequeue();
                    result.Add(Create(XdbDifferenceKind.Removed, row, row.Price, null, "Позицията я няма в отворената база."));
                }
            }
            return result;
        }

        private static string Key(XdbEditorRow row)
        {
            // The two prefixes keep a code key from colliding with a name key. A code of " 12 "
            // and a blank code whose name is "12" give different keys.
            string code = row.Code.Trim();
            return code.Length > 0 ? "основание:" + code : "описание:" + row.Name.Trim();
        }

        /// <summary>
        /// Returns the differing fields joined by "; ", or an empty string when nothing differs.
        /// Name and unit are compared untrimmed and exactly, even though the key uses trimmed text.
        /// Price and labour hours are compared as exact doubles and shown as other → current.
        /// </summary>
        private static string Describe(XdbEditorRow current, XdbEditorRow other)
        {
            StringBuilder sb = new StringBuilder();
            if (current.Name != other.Name)
            {
                Append(sb, "описание");
            }
            if (current.Unit != other.Unit)
            {
                Append(sb, "мярка");
            }
            if (current.Price != other.Price)
            {
                Append(sb, string.Format("цена {0:0.00} → {1:0.00}", other.Price, current.Price));
            }
            if (current.LabourHours != other.LabourHours)
            {
                Append(sb, string.Format("Нвр {0:0.0000} → {1:0.0000}", other.LabourHours, current.LabourHours));
            }
            if (HasDifferentComposition(current, other))
            {
                Append(sb, "състав на анализа");
            }
            return sb.ToString();
        }

        private static bool HasDifferentComposition(XdbEditorRow current, XdbEditorRow other)
        {
            // Resources are compared position by position, so the same resources in a different
            // order count as a different composition.
            if (current.Resources.Count != other.Resources.Count)
            {
                return true;
            }
            for (int i = 0; i < current.Resources.Count; i++)
            {
                XdbEditorResource one = current.Resources[i];
                XdbEditorResource two = other.Resources[i];
                if (one.Kind != two.Kind || one.Name != two.Name || one.Unit != two.Unit || one.Norm != two.Norm || one.Coefficient != two.Coefficient)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Append(StringBuilder details, string text)
        {
            // The separator goes only between items, never before the first one.
            if (details.Length > 0)
            {
                details.Append("; ");
            }
            details.Append(text);
        }

        private static XdbDifference Create(XdbDifferenceKind kind, XdbEditorRow row, double? oldPrice, double? newPrice, string details)
        {
            // A removed row belongs to the other document, so Row is null for it. Added and
            // changed entries point at the current document's row.
            return new XdbDifference
            {
                Kind = kind,
                Code = row.Code,
                Name = row.Name,
                Unit = row.Unit,
                OldPrice = oldPrice,
                NewPrice = newPrice,
                Details = details,
                Row = kind == XdbDifferenceKind.Removed ? null : row
            };
        }
    }
}
