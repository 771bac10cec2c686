/*
 * Writes one resource report to a single-sheet Excel workbook, driven by a builder that calls
 * SetPageSetup, AddHeader, AddResource once per resource and AddFooter, in that order. All writing
 * goes through the ExcelStyleHelper extensions, which move the shared rowIndex cursor forward by
 * reference, so each call continues where the previous one stopped. The sheet name, the right-hand
 * print header and the large title all come from Title. Title depends on ResourceType and, for the
 * custom types, on CustomResourceModel. The finished package is written out by Save and released
 * by Dispose.
 */
using PECore;
using PEModel;
using QualeTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace PEExport
{
    public class ResourceReportExcelExport : ResourceReportExportModelBase
    {
        /// <summary>
        /// Created in the constructor, written out by Save and released by Dispose.
        /// </summary>
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;

        private IEnumerable<ResourceReportModel> _report;
        private InfoModel _infoModel;

        /// <summary>
        /// Next row to write, starting at 1. The helper methods take it by ref and advance it, so
        /// it always points just past the last written or skipped row.
        /// </summary>
        private int rowIndex = 1;

        /// <summary>
        /// Values start at 1, so each member doubles as its 1-based sheet column index. AddHeader
        /// also uses the member count to number six columns, [1] to [6].
        /// </summary>
        private enum excelColumns
        {
            Code = 1,
            Name,
            Dimension,
            Quantity,
            Price,
            Direct
        }

        public ResourceType ResourceType { get; set; }
        public CustomResourcesModel CustomResourceModel { get; set; }

        /// <summary>
        /// For the five custom types, the user-defined name from CustomResourceModel is used when
        /// it is non-empty, and the enum description otherwise. For example, Custom2 with an empty
        /// CustomType02 gives the text from GetDescription. Any other value yields an empty string,
        /// and CustomResourceModel is read only for the custom types.
        /// </summary>
        public override string Title
        {
            get
            {
                switch (ResourceType)
                {
                    case ResourceType.Work:
                        return "Справка Труд";
                    case ResourceType.Material:
                        return "Справка Материали";
                    case ResourceType.Mechanization:
                        return "Справка Механизация";
                    case ResourceType.Other:
                        return "Справка Други";
                    case ResourceType.CustomType01:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType01))
                        {
                            return $"Справка {CustomResourceModel.CustomType01}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType02:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType02))
                        {
                            return $"Справка {CustomResourceModel.CustomType02}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType03:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType03))
                        {
                            return $"Справка {CustomResourceModel.CustomType03}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType04:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType04))
                        {
                            return $"Справка {CustomResourceModel.CustomType04}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType05:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType05))
                        {
                            return $"Справка {CustomResourceModel.CustomType05}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns exactly the same text as Title for every ResourceType.
        /// </summary>
        public override string Description
        {
            get
            {
                switch (ResourceType)
                {
                    case ResourceType.Work:
                        return "Справка Труд";
                    case ResourceType.Material:
                        return "Справка Материали";
                    case ResourceType.Mechanization:
                        return "Справка Механизация";
                    case ResourceType.Other:
                        return "Справка Други";
                    case ResourceType.CustomType01:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType01))
                        {
                            return $"Справка {CustomResourceModel.CustomType01}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType02:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType02))
                        {
                            return $"Справка {CustomResourceModel.CustomType02}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType03:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType03))
                        {
                            return $"Справка {CustomResourceModel.CustomType03}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType04:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType04))
                        {
                            return $"Справка {CustomResourceModel.CustomType04}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    case ResourceType.CustomType05:
                        if (!string.IsNullOrEmpty(CustomResourceModel.CustomType05))
                        {
                            return $"Справка {CustomResourceModel.CustomType05}";
                        }

                        return $"Справка {ResourceType.GetDescription()}";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Title is read here before any property can be assigned through an initializer, so the
        /// sheet gets its final name later, in SetPageSetup.
        /// </summary>
        public ResourceReportExcelExport()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        /// <summary>
        /// Must run before AddFooter, which reads the _infoModel stored here.
        /// </summary>
        internal override void SetPageSetup(EstimatingModel estimatingModel)
        {
            _infoModel = estimatingModel.InfoModel;

            // Renames the sheet now that ResourceType and CustomResourceModel are known. The same
            // Title also goes into the right-hand print header.
            excelWorksheet.Name = Title;
            excelWorksheet.SetPageSetup(infoModel: _infoModel, exportTitle: Title, headerMargin: 0.39M, footerMargin: 0.39M, topMargin: 0.75M, bottomMargin: 0.78M, leftMargin: 0.78M, rightMargin: 0.39M,
                paperOrientation: XlsxOrientation.Landscape, paperSize: XlsxPaperSize.A4 );
        }

        /// <summary>
        /// With rowIndex starting at 1, the title lands on row 2, the column labels on row 4, the
        /// [1]..[6] numbers on row 5 and the first resource on row 7.
        /// </summary>
        internal override void AddHeader()
        {
            // Centres the whole unit column, so the header and every data row share this
            // alignment.
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            excelWorksheet.AddEmptyLine(ref rowIndex);
            // Labour and Other put the title in the wide Name column, while Material and Machinery
            // put it in the Dimension column. The custom types get no title text, only the blank
            // rows.
            if (ResourceType == ResourceType.Work || ResourceType == ResourceType.Other)
            {
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Bold = true;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Size = 18;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = Title.ToUpper();
            }

            if (ResourceType == ResourceType.Material || ResourceType == ResourceType.Mechanization)
            {
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Style.Font.Bold = true;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Style.Font.Size = 18;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Value = Title.ToUpper();
            }

            excelWorksheet.AddEmptyLine(ref rowIndex);
            excelWorksheet.AddEmptyLine(ref rowIndex);

            // The header band spans all six columns: bold and filled across columns 1 to 6,
            // left-aligned for Code and Name, and with the unit label centred like the rest of its
            // column.
            excelWorksheet.SetBoldToRow(rowIndex, 6);
            excelWorksheet.SetRowColor(rowIndex, 6);
            excelWorksheet.SetAligmentToRow(rowIndex, 2, XlsxHorizontalAlignment.Left);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.AddLine(ref rowIndex, "Код", "Име на ресурс", "м-ка", "к-во", "Цена", "Преки");
            excelWorksheet.AddColumnIndexes(ref rowIndex, typeof(excelColumns));
            // Widths go to columns 1 to 6 in enum order, with Name the widest.
            excelWorksheet.SetColumnsWidth(7, 47, 5, 10, 9, 12);
            excelWorksheet.AddEmptyLine(ref rowIndex);
        }

        /// <summary>
        /// AddLine writes only non-empty strings and double or non-null double? values. The
        /// argument order must therefore follow excelColumns, and any other value type leaves its
        /// cell blank.
        /// </summary>
        internal override void AddResource(ResourceReportModel row)
        {
            excelWorksheet.AddLine(ref rowIndex, row.Code, row.ResourceName, row.ResourceDimension, row.Quantity, row.UnitPrice, row.Price);
        }

        /// <summary>
        /// Depends on SetPageSetup having stored _infoModel.
        /// </summary>
        internal override void AddFooter()
        {
            excelWorksheet.AddStandardFooter(ref rowIndex, _infoModel);
        }

        public override void Save(string path)
        {
            excelPackage.SaveAs(new FileInfo(path));
        }

        public override void Dispose()
        {
            excelPackage.Dispose();
        }

        /// <summary>
        /// Exposes the same sheet this exporter writes to, so changes made through it end up in the
        /// saved file.
        /// </summary>
        public XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }
    }
}
