/*
 * Groups quantity rows by where they came from, queues those groups for an estimate, and persists
 * the queue to one XML file. EstimateTransfer holds the rows of one source; FromScript builds one
 * from script requests and cleans their text. EstimateTransferQueue keeps transfers in add order,
 * and adding a Quantities transfer drops any queued one read from the same path. Load and Save
 * round-trip the queue with invariant-culture numbers and dates, while RowsText, WhenText and
 * FromText produce Bulgarian display text.
 */
namespace SysaRio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    public sealed class EstimateTransferRow
    {
        /// <summary>
        /// Text fields start empty rather than null, and Quantity starts at 0.
        /// </summary>
        public EstimateTransferRow()
        {
            Code = String.Empty;
            Name = String.Empty;
            Unit = String.Empty;
            Note = String.Empty;
            Section = String.Empty;
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public double Quantity { get; set; }
        public string Note { get; set; }
        public string Section { get; set; }
    }

    public enum EstimateTransferKind { Quantities, Plugin }

    public sealed class EstimateTransfer
    {
        /// <summary>
        /// Created defaults to the local time of construction; Load overwrites it with the stored
        /// value.
        /// </summary>
        public EstimateTransfer()
        {
            Source = String.Empty;
            SourcePath = String.Empty;
            Created = DateTime.Now;
            Rows = new List<EstimateTransferRow>();
        }

        public EstimateTransferKind Kind { get; set; }
        public string Source { get; set; }
        public string SourcePath { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// The setter is private but the list itself is shared, so rows are added straight into it.
        /// </summary>
        public List<EstimateTransferRow> Rows { get; private set; }

        static readonly System.Globalization.CultureInfo Bulgarian = System.Globalization.CultureInfo.GetCultureInfo("bg-BG");

        /// <summary>
        /// A blank or whitespace Source becomes a fixed placeholder name. Plugin transfers get the
        /// phrasing that names a script, and every other kind gets the short phrasing.
        /// </summary>
        public string FromText
        {
            get
            {
                string name = String.IsNullOrWhiteSpace(Source) ? "без име" : Source.Trim();
                return Kind != EstimateTransferKind.Plugin ? "от „" + name + "“" : "от скрипта „" + name + "“";
            }
        }

        public IList<string> Sections
        {
            get
            {
                // Null sections count as empty, and empty ones are skipped. Duplicates are removed
                // with current-culture comparison.
                return Rows.Select(x => x.Section ?? String.Empty)
                           .Where(x => x.Length > 0)
                           .Distinct(StringComparer.CurrentCulture)
                           .ToList();
            }
        }

        public bool IsSameQuantitiesSource(EstimateTransfer other)
        {
            // True only when both transfers are Quantities transfers and this one's SourcePath is
            // non-empty and equals the other's, ignoring case. Plugin transfers therefore never
            // match and never replace each other.
            return other != null && Kind == EstimateTransferKind.Quantities
                && other.Kind == EstimateTransferKind.Quantities
                && SourcePath.Length > 0
                && String.Equals(SourcePath, other.SourcePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null requests and null items are skipped. Code, Name and Unit go through Clean, while
        /// Note is only trimmed, so a note keeps its inner line breaks. Section is left empty.
        /// </summary>
        public static EstimateTransfer FromScript(string pluginName, string pluginPath, IEnumerable<EstimateRowRequest> requests)
        {
            EstimateTransfer transfer = new EstimateTransfer()
            {
                Kind = EstimateTransferKind.Plugin,
                Source = pluginName ?? String.Empty,
                SourcePath = pluginPath ?? String.Empty
            };
            if (requests != null)
                foreach (EstimateRowRequest row in requests)
                    if (row != null)
                        transfer.Rows.Add(new EstimateTransferRow()
                        {
                            Code = Clean(row.Code),
                            Name = Clean(row.Name),
                            Unit = Clean(row.Unit),
                            Quantity = row.Quantity,
                            Note = row.Note == null ? String.Empty : row.Note.Trim()
                        });
            return transfer;
        }

        /// <summary>
        /// Splits on CR, LF and tab, trims each piece and joins with single spaces. For example,
        /// "a\r\n b\tc" becomes "a b c". Runs of ordinary spaces inside a piece are kept. Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string Clean(string text)
        {
            if (String.IsNullOrEmpty(text)) return String.Empty;
            return String.Join(" ", text.Split(new[] { '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(x => x.Trim())
                                        .Where(x => x.Length > 0));
        }

        public static string RowsText(int count)
        {
            // Only exactly 1 takes the singular form. Every other count, 0 included, takes the
            // plural form and is formatted with bg-BG digit grouping.
            return count == 1 ? "1 ред" : count.ToString("N0", Bulgarian) + " реда";
        }

        /// <summary>
        /// Compares calendar dates only. The same date as now gives the today form, the date before
        /// gives the yesterday form, and anything else, future dates included, gives a dd.MM.yyyy
        /// date. HH:mm is always appended.
        /// </summary>
        public static string WhenText(DateTime when, DateTime now)
        {
            string time = when.ToString("HH:mm", Bulgarian);
            if (when.Date == now.Date) return "днес " + time;
            if (when.Date == now.Date.AddDays(-1)) return "вчера " + time;
            return when.ToString("dd.MM.yyyy", Bulgarian) + " " + time;
        }
    }

    public sealed class EstimateTransferQueue
    {
        /// <summary>
        /// Kept in add order, so a transfer that replaces another moves to the end.
        /// </summary>
        readonly List<EstimateTransfer> _transfers = new List<EstimateTransfer>();

        /// <summary>
        /// A fixed file name inside a PE folder under the user's roaming application data.
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                string application = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(application, "PE", "Чакащи за сметката.xml");
            }
        }

        /// <summary>
        /// A read-only wrapper over the live list, so later Add or Clear calls show through it.
        /// </summary>
        public IList<EstimateTransfer> Transfers { get { return _transfers.AsReadOnly(); } }
        public int RowCount { get { return _transfers.Sum(x => x.Rows.Count); } }
        /// <summary>
        /// Counts rows, not transfers, so a queue whose transfers have all had their rows cleared
        /// reports empty.
        /// </summary>
        public bool IsEmpty { get { return RowCount == 0; } }

        public EstimateTransfer FindReplaced(EstimateTransfer transfer)
        {
            // Lets a caller see beforehand which queued transfer Add would drop. It returns only
            // the first match, while Add removes every match.
            return _transfers.FirstOrDefault(x => x.IsSameQuantitiesSource(transfer));
        }

        public bool Add(EstimateTransfer transfer)
        {
            // Null or empty transfers are refused, and the result is false, the same as for a
            // plain add without replacement.
            if (transfer == null || transfer.Rows.Count == 0) return false;
            // Removal happens before the append, so a transfer never matches and removes itself.
            bool replaced = _transfers.RemoveAll(x => x.IsSameQuantitiesSource(transfer)) > 0;
            _transfers.Add(transfer);
            return replaced;
        }

        public void Clear()
        {
            _transfers.Clear();
        }

        public string Describe()
        {
            string rows = EstimateTransfer.RowsText(RowCount);
            // Only transfers that still have rows count as sources. With one source its FromText
            // is used; otherwise the count is used. For example, 5 rows across 2 transfers give
            // RowsText(5), then " от 2 източника".
            var sources = _transfers.Where(x => x.Rows.Count > 0).ToList();
            if (sources.Count == 1) return rows + " " + sources[0].FromText;
            return rows + " от " + sources.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " източника";
        }

        public static EstimateTransferQueue Load(string path)
        {
            EstimateTransferQueue queue = new EstimateTransferQueue();
            try
            {
                // A missing path, a missing file or a document without a root all give an empty
                // queue.
                if (String.IsNullOrEmpty(path) || !File.Exists(path)) return queue;
                XElement root = XDocument.Load(path).Root;
                if (root == null) return queue;
                foreach (XElement node in root.Elements("Transfer"))
                {
                    EstimateTransferKind kind;
                    EstimateTransfer transfer = new EstimateTransfer()
                    {
                        Kind = Enum.TryParse((string)node.Attribute("Kind") ?? String.Empty, out kind) ? kind : EstimateTransferKind.Plugin,
                        Source = (string)node.Attribute("Source") ?? String.Empty,
                        SourcePath = (string)node.Attribute("SourcePath") ?? String.Empty,
                        Created = ParseDate((string)node.Attribute("Created"))
                    };
                    foreach (XElement row in node.Elements("Row"))
                        transfer.Rows.Add(new EstimateTransferRow()
                        {
                            Code = (string)row.Attribute("Code") ?? String.Empty,
                            Name = (string)row.Attribute("Name") ?? String.Empty,
                            Unit = (string)row.Attribute("Unit") ?? String.Empty,
                            Quantity = ParseNumber((string)row.Attribute("Quantity")),
                            Note = (string)row.Attribute("Note") ?? String.Empty,
                            Section = (string)row.Attribute("Section") ?? String.Empty
                        });
                    // Transfers with no Row elements are dropped, matching Add's refusal of empty
                    // transfers.
                    if (transfer.Rows.Count > 0) queue._transfers.Add(transfer);
                }
            }
            catch (Exception)
            {
                // Any failure discards everything read so far, so a damaged file loads as an empty
                // queue rather than a partial one.
                queue._transfers.Clear();
            }
            return queue;
        }

        public void Save(string path)
        {
            // An empty queue deletes the file instead of writing one, so the next Load starts
            // empty.
            if (IsEmpty)
            {
                if (File.Exists(path)) File.Delete(path);
                return;
            }
            XElement root = new XElement("EstimateTransfers",
                _transfers.Where(x => x.Rows.Count > 0).Select(transfer => new XElement("Transfer",
                    new XAttribute("Kind", transfer.Kind.ToString()),
                    new XAttribute("Source", transfer.Source ?? String.Empty),
                    new XAttribute("SourcePath", transfer.SourcePath ?? String.Empty),
                    new XAttribute("Created", transfer.Created.ToString("o", System.Globalization.CultureInfo.InvariantCulture)),
                    transfer.Rows.Select(row => new XElement("Row",
                        new XAttribute("Code", row.Code ?? String.Empty),
                        new XAttribute("Name", row.Name ?? String.Empty),
                        new XAttribute("Unit", row.Unit ?? String.Empty),
                        new XAttribute("Quantity", row.Quantity.ToString("R", System.Globalization.CultureInfo.InvariantCulture)),
                        new XAttribute("Note", row.Note ?? String.Empty),
                        new XAttribute("Section", row.Section ?? String.Empty))))));

            string directory = Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            // The document goes to path.tmp first, and the real file is swapped only after the
            // writer is closed, so an existing file is not left half-written.
            string temporary = path + ".tmp";
            // UTF8Encoding(true) writes a byte-order mark before the declaration.
            using (StreamWriter writer = new StreamWriter(temporary, false, new UTF8Encoding(true)))
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(writer);
            // File.Replace needs an existing destination, so a first save moves the temporary file
            // into place instead.
            if (File.Exists(path)) File.Replace(temporary, path, null);
            else File.Move(temporary, path);
        }

        static DateTime ParseDate(string text)
        {
            DateTime when;
            // Null or unreadable text yields the current local time instead of failing the load.
            return DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                                     System.Globalization.DateTimeStyles.RoundtripKind, out when)
                 ? when : DateTime.Now;
        }

        static double ParseNumber(string text)
        {
            double number;
            // Null or unreadable quantities load as 0.
            return double.TryParse(text, System.Globalization.NumberStyles.Float,
                                   System.Globalization.CultureInfo.InvariantCulture, out number)
                 ? number : 0d;
        }
    }
}
