/*
 * Writes a resource-breakdown sheet that follows the structure of a quantity table. A group row
 * (CloneModel) becomes one coloured line with its number and name. A position row (RowModel)
 * becomes a coloured name-and-quantity line, then a line with its number, basis and unit, then one
 * line for each resource in its analysis. An optional ResourceType limits the listed resources to
 * one type and also changes Title and Description. As in the other sheets, a shared rowIndex
 * cursor is advanced by the helpers. SetPageSetup must run before AddFooter, because it stores the
 * model the footer reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PEModel;
using PECore;
using QualeTo;

namespace PEExport
{
    /// <summary>
    /// Експорт на КС с ресурсен анализ
    /// </summary>
    public class QuantityTableWithResourcesExcelExportModel : ExcelExportModelBase
    {
        /// <summary>
        /// Values are 1-based column numbers; RN and K sit between the unit and the quantity
        /// columns.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Name = 2,
            Dimension = 3,
            RN = 4,
            
            K = 5,
            Quantity = 6
        }

        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get
            {
                // The title and the description both depend on ResourceType, so they change
                // whenever the property is set.
                if (ResourceType == null)
                    return "Разпределение ресурси";
                else
                    return "Разпределение ресурси тип '" + ResourceTypeToDescriptionHelper.ToDescription(ResourceType.Value) + "'";
            }
        }

        public override string Description
        {
            get
            {
                if (ResourceType == null) return
                    "Експорта от тип 'Разпределени ресурс' следва структурата на количествена сметка, но под всеки ред, който има анализ са изброени ресурсите" +
                        ", които участват в него.";
                else
                    return "Експорта от тип 'Разпределени ресурс' следва структурата на количествена сметка, но под всеки ред, който има анализ са изброени ресурсите" +
                        " от тип '" + ResourceTypeToDescriptionHelper.ToDescription(ResourceType.Value) + "', които участват в него.";
            }
        }

        /// <summary>
        /// Филтрира ресурсите по зададен тип, ако има такъв
        /// </summary>
        public PECore.ResourceType? ResourceType
        {
            get;
            set;
        }

        /// <summary>
        /// Текущ индекс на ред в excel
        /// </summary>        
        int rowIndex = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        public QuantityTableWithResourcesExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            // Title is read right after this line, so with ResourceType null the sheet gets the
            // general title.
            ResourceType = null;
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public QuantityTableWithResourcesExcelExportModel(PECore.ResourceType resourceType)
        {
            excelPackage = new XlsxPackage();
            // ResourceType stays null until the sheet has been created and named, so the sheet
            // name is the unfiltered title. Only later reads of Title, in page setup and the
            // header, include the type name.
            ResourceType = null;
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
            // From this point on, Title and Description name the type, and AddRow lists only
            // resources of this type.
            ResourceType = resourceType;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel,
                Title, 0.39M,
                0.39M, 0.75M, 0.78M, 0.78M, 0.39M, XlsxOrientation.Portrait, XlsxPaperSize.A4);
        }

        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Every row starts with a blank line. A row that is neither CloneModel nor RowModel
            // writes only this blank line.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            if (row is CloneModel)
            {
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity, 1, 23);
                // Only the number and the name are written, in the first two columns.
                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, row.PathCode, row.RowName);
            }
            if (row is RowModel)
            {
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity, 1, 22);
                // The first line of a position holds the name in column 1 and the quantity in
                // column 6, with the middle columns left null.
                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, row.RowName, null, null, null, null, row.Quantity);

                // A PathCode "1.2" with an empty Code gives "Номер: 1.2"; a Code "X" gives "Номер:
                // 1.2, Основание: X".
                string helpText = string.IsNullOrEmpty(row.Code) ? "Номер: " + row.PathCode : string.Format("Номер: {0}, Основание: {1}", row.PathCode, row.Code);
                // The quantity cell of the second line holds the "за <unit>" text and is
                // right-aligned to sit under the quantity.
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, helpText, null, null, null, null, string.Format("за {0}", row.RowDimension));

                // Resources are listed only when an analysis with at least one resource exists and
                // the row has a quantity. The quantity check protects the Quantity.Value read
                // below.
                if (row.RowAnalisys != null &&
                    row.RowAnalisys.Resources != null &&
                    row.RowAnalisys.Resources.Count() > 0 &&
                    row.Quantity != null)
                {
                    IEnumerable<ResourceModel> resources;
                    // With no filter every resource is listed. Otherwise only resources whose
                    // ResourceType equals the chosen one are listed, so a filter can leave a
                    // position with no resource lines.
                    if (this.ResourceType == null)
                        resources = row.RowAnalisys.Resources;
                    else
                        resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == this.ResourceType);
                    foreach (var item in resources)
                    {
                        // The last column is the resource quantity per unit times the row
                        // quantity. For example, 0.5 per unit on a 20-unit position gives 10.
                        ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                            item.Code, item.ResourceName, item.ResourceDimension, item.Quantity, item.K, item.Quantity * row.Quantity.Value);
                    }
                }
            }
        }

        internal override void AddHeader()
        {
            // Centres the whole Dimension column, for the header and the data rows alike.
            excelWorksheet.Column((int)QuantityTableWithResourcesExcelExportModel.excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // With a filter, the longer title goes into the Name column, left-aligned. Without
            // one, it goes into the Dimension column, right-aligned.
            if (ResourceType != null)
            {
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Name].Style.Font.Bold = true;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Name].Style.Font.Size = 18;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Name].Value = this.Title.ToUpper();
            }
            else
            {
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Dimension].Style.Font.Bold = true;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Dimension].Style.Font.Size = 18;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Dimension].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
                excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Dimension].Value = this.Title.ToUpper();
            }

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The caption row is styled before AddLine writes it, because AddLine moves the cursor
            // on.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity, 1, 23);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Name, XlsxHorizontalAlignment.Left, 1);

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номер", "Описание", "м-ка", "РН", "К", "к-во");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(QuantityTableWithResourcesExcelExportModel.excelColumns));

            // Widths are given in column order, one for each of the six columns.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12D, 47D, 5D, 10D, 6D, 10D);
            // These alignments target the row at the cursor after AddColumnIndexes has moved it,
            // not the caption row.
            excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.RN].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.K].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, (int)QuantityTableWithResourcesExcelExportModel.excelColumns.Quantity].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
            // Uses the estimatingModel stored by SetPageSetup; calling this first would
            // dereference null.
            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        public override void Save(string path)
        {
            excelPackage.SaveAs(new FileInfo(path));
        }

        public override void Dispose()
        {
            excelPackage.Dispose();
        }

        public override XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }
    }
}
