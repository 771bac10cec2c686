/*
 * Defines column sets for PDF tables. Each PdfColumn pairs a header, a width and an alignment with
 * a function that turns a row into its cell text. PdfExportColumns offers three ready sets, the
 * priced bill of quantities, quantities only and unit prices, and all three format their numeric
 * cells through the shared Number helper.
 */
using System.Collections.Generic;
using System.Windows;
using PECore;
using PEModel;

namespace PEExport
{
    /// <summary>Колона за PDF таблица.</summary>
    public class PdfColumn
    {
        /// <summary>Изписваното заглавие.</summary>
        public string Header { get; set; }
        /// <summary>Ширина на колоната.</summary>
        public double Width { get; set; }
        /// <summary>Подравняване.</summary>
        public TextAlignment Alignment { get; set; }
        /// <summary>Извлича текстовата стойност на колоната за даден ред.</summary>
        public System.Func<RowBase, string> Value { get; set; }

        public PdfColumn()
        {
            // These defaults apply when an initializer sets no width or alignment; the text
            // columns in the preset sets rely on the left default.
            Width = 80;
            Alignment = TextAlignment.Left;
        }
    }

    /// <summary>Предефинирани наборове колони за PDF.</summary>
    public static class PdfExportColumns
    {
        private static string Number(double? value)
        {
            // Null gives an empty cell; otherwise the "N" format with MathHelper.RoundingIndex
            // decimals is used. With an index of 2, 1234.5 becomes 1,234.50 under a culture with
            // comma grouping and dot decimals, since ToString uses the current culture.
            return value == null ? string.Empty : value.Value.ToString("N" + MathHelper.RoundingIndex);
        }

        /// <summary>Стандартна количествено-стойностна сметка.</summary>
        public static IList<PdfColumn> PriceTable
        {
            get
            {
                // A new list is built on every get, so a caller may change or reorder the columns
                // without affecting later callers; the widths here add up to 565.
                return new List<PdfColumn>
                {
                    new PdfColumn { Header = "Поз.", Width = 45, Value = r => r.PathCode },
                    new PdfColumn { Header = "Основание", Width = 80, Value = r => r.Code },
                    new PdfColumn { Header = "Описание", Width = 200, Value = r => r.RowName },
                    new PdfColumn { Header = "Мярка", Width = 50, Value = r => r.RowDimension },
                    new PdfColumn { Header = "К-во", Width = 55, Alignment = TextAlignment.Right, Value = r => Number(r.Quantity) },
                    new PdfColumn { Header = "Ед. цена", Width = 65, Alignment = TextAlignment.Right, Value = r => Number(r.UnitPriceWithProfitRate) },
                    new PdfColumn { Header = "Общо", Width = 70, Alignment = TextAlignment.Right, Value = r => Number(r.TotalPriceWithProfit) }
                };
            }
        }

        /// <summary>Таблица само с количества.</summary>
        public static IList<PdfColumn> QuantityTable
        {
            get
            {
                // Five columns adding up to 500; the description widens to 250, taking room that
                // the price columns use in PriceTable.
                return new List<PdfColumn>
                {
                    new PdfColumn { Header = "Поз.", Width = 45, Value = r => r.PathCode },
                    new PdfColumn { Header = "Основание", Width = 90, Value = r => r.Code },
                    new PdfColumn { Header = "Описание", Width = 250, Value = r => r.RowName },
                    new PdfColumn { Header = "Мярка", Width = 55, Value = r => r.RowDimension },
                    new PdfColumn { Header = "К-во", Width = 60, Alignment = TextAlignment.Right, Value = r => Number(r.Quantity) }
                };
            }
        }

        /// <summary>Единични цени.</summary>
        public static IList<PdfColumn> UnitPrices
        {
            get
            {
                // Also 500 wide in total; only the unit price with profit is shown, right-aligned
                // like every numeric column.
                return new List<PdfColumn>
                {
                    new PdfColumn { Header = "Поз.", Width = 45, Value = r => r.PathCode },
                    new PdfColumn { Header = "Основание", Width = 90, Value = r => r.Code },
                    new PdfColumn { Header = "Описание", Width = 240, Value = r => r.RowName },
                    new PdfColumn { Header = "Мярка", Width = 55, Value = r => r.RowDimension },
                    new PdfColumn { Header = "Ед. цена", Width = 70, Alignment = TextAlignment.Right, Value = r => Number(r.UnitPriceWithProfitRate) }
                };
            }
        }
    }
}
