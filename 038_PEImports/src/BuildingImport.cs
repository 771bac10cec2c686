/*
 * Parses a tab-separated export into an estimate tree. CanDeserialize reads the header into the
 * column map and runs the version check, which also sets Config's column names. Deserializer
 * relies on those names, so it should follow CanDeserialize on the same text. Iterate then routes
 * each line by its type cell, or for the 2010 layout by which cells are filled, and the Add
 * methods attach clones by level, rows under the latest clone and resources under the latest row.
 */
using System.Collections.Generic;

using PECore;
using PEModel;

namespace PEImports
{
    public class BuildingImport : ImportBase
    {
        private EstimatingModel _estimatingModel = new EstimatingModel();
        /// <summary>
        /// Maps header cell text to column index; both public methods refill it from the first
        /// line.
        /// </summary>
        private Dictionary<string, int> _columnsDefiniton = new Dictionary<string, int>();
        /// <summary>
        /// Holds the latest clone seen at each level; a new clone at level n is attached under the
        /// entry for n - 1.
        /// </summary>
        private Dictionary<int, CloneModel> _lavels = new Dictionary<int, CloneModel>();

        /// <summary>
        /// _lastClone receives new rows and _lastRow receives new resources, so the line order in
        /// the export decides where each item lands.
        /// </summary>
        private CloneModel _lastClone;
        private RowModel _lastRow;

        private int _currentLavel;

        private VersionValidator versionValidation = new VersionValidator();
        private ColumnValidator columnValidation = new ColumnValidator();

        private ColumnParser columnsParser = new ColumnParser();
        private CloneParser cloneParser = new CloneParser();
        private RowParser rowParser = new RowParser();
        private ResourceParser resourceParser = new ResourceParser();
        private Resource2010Parser resource2010Parser = new Resource2010Parser();

        public override EstimatingModel Deserializer(string contentForImporting)
        {
            var rows = ParsingHelper.ParsToRows(contentForImporting, true);
            columnsParser.ParseElement(_columnsDefiniton, rows);

            Iterate(rows);

            return _estimatingModel;
        }

        public override List<ValidationMessageModel> CanDeserialize(string contentFroImporting)
        {
            var rows = ParsingHelper.ParsToRows(contentFroImporting, true);
            columnsParser.ParseElement(_columnsDefiniton, rows);

            var result = new List<ValidationMessageModel>();
            var versionErrorMassages = versionValidation.Validate(rows);
            var columnErrorMessages = columnValidation.Validate(_columnsDefiniton);

            // В най-общия случай имо може да надскочи само един ред т.е. да върне само едно съобщение.
            // Не смятаме, че има неообходимост от този нивел оптимизация. 
            result.AddRange(versionErrorMassages);
            result.AddRange(columnErrorMessages);

            return result;
        }

        private void Iterate(string[] fileContent)
        {
            // Нулираме данните, в случай, че би се използвал същия възелн за втори път 
            // (при версия 2005 това не става, но е за обща употреба)
            _estimatingModel = new EstimatingModel();
            _lavels.Clear();
            _lastClone = null;
            _lastRow = null;
            _currentLavel = 0;

            // The header line is walked too. In the type-column path its type cell normalizes to a
            // value that matches no case, and in the 2010 path its code cell equals Pora4kiColumn,
            // so it is skipped either way.
            foreach (string contentRow in fileContent)
            {
                string[] ContentRow = contentRow.Split('\t');
                string rowType = string.Empty;

                // An empty VidColumn means the 2010 layout, which has no type column.
                if (string.IsNullOrEmpty(Config.VidColumn))
                {
                    AddRowFrom2010(ContentRow);
                    continue;
                }
                else
                {
                    rowType = NormalizeRowType(ContentRow[_columnsDefiniton[Config.VidColumn]]);
                }

                switch (rowType)
                {
                    case Config.RowType:
                        AddRow(ContentRow);
                        break;
                    case Config.CloneType:
                        AddClone(ContentRow);
                        break;
                    case Config.ResourceWorkType:
                        AddResource(ContentRow);
                        break;
                    case Config.ResourceMaterialType:
                        AddResource(ContentRow);
                        break;
                    case Config.ResourceMechanizationType:
                        AddResource(ContentRow);
                        break;
                    // Lines with any other type value are ignored.
                    default:
                        break;
                }
            }
        }

        private void AddClone(string[] values)
        {
            var clone = cloneParser.ParseElement(_columnsDefiniton, values);
            // If the level column is absent from the header, the parsed clone is dropped and never
            // reaches the tree.
            if (!_columnsDefiniton.ContainsKey(Config.NivoColumn))
            {
                return;
            }
            var lavel = ParsingHelper.SafeIntParse(values[_columnsDefiniton[Config.NivoColumn]], "AddClone");

            if (_currentLavel == 0)
            {
                _currentLavel = lavel;
            }
            // The clone replaces any earlier one at its level, so later children at the next level
            // attach to it. Example: levels 1, 2, 2 put the first clone at the root and both
            // level-2 clones under it, with the second replacing the first in the map.
            if (_lavels.ContainsKey(lavel))
            {
                _lavels[lavel] = clone;
            }
            else
            {
                _lavels.Add(lavel, clone);
            }

            if (_lavels.ContainsKey(lavel - 1))
            {
                _lavels[lavel - 1].Items.Add(clone);
            }
            else
            {
                _estimatingModel.Rows.Add(clone);
            }
            _lastClone = clone;
        }

        private void AddRow(string[] values)
        {
            var row = rowParser.ParseElement(_columnsDefiniton, values);
            _lastRow = row;

            // Rows before any clone go to the root; after that, each row joins the most recent
            // clone, whatever its level.
            if (_lastClone == null)
            {
                _estimatingModel.Rows.Add(row);
            }
            else
            {
                _lastClone.Items.Add(row);
            }
        }

        private void AddResource(string[] values, bool isFrom2010 = false)
        {
            ResourceModel resource = null;

            if (isFrom2010)
            {
                resource = resource2010Parser.ParseElement(_columnsDefiniton, values);
            }
            else
            {
                resource = resourceParser.ParseElement(_columnsDefiniton, values);
            }            

            // A resource line that comes before any row line fails here with a null reference,
            // because _lastRow is still null.
            _lastRow.RowAnalisys.Resources.Add(resource);
        }

        /// <summary>
        /// Checks run in order and by substring, so a value containing "рт" maps to
        /// ResourceWorkType even if it also contains "рм". Values with none of the three come back
        /// unchanged.
        /// </summary>
        private string NormalizeRowType(string rowType)
        {
            if (rowType.Contains("рт"))
            {
                return Config.ResourceWorkType;
            }
            else if (rowType.Contains("рм"))
            {
                return Config.ResourceMaterialType;
            }
            else if (rowType.Contains("ре"))
            {
                return Config.ResourceMechanizationType;
            }
            return rowType;

        }

        /// <summary>
        /// Returns an empty string when the line has fewer cells than the column's index, so short
        /// lines read as blanks. A header name missing from the map still throws
        /// KeyNotFoundException.
        /// </summary>
        private string GetValueByColumns(string[] values, string columnHeadar)
        {
            if (values.Length > _columnsDefiniton[columnHeadar])
            {
                return values[_columnsDefiniton[columnHeadar]];
            }
            return string.Empty;
        }

        /// <summary>
        /// Order matters: the header and totals lines return first, then an empty code with an
        /// empty value means a resource, then any value means a row, and only after that is a
        /// "...&lt;&gt;..." code taken as a clone. A line matching none of these is dropped.
        /// </summary>
        private void AddRowFrom2010(string[] values)
        {
            //шифър	ном.	вид	име	мярка	к-во	цена

            var cod = GetValueByColumns(values, Config.Pora4kiColumn);
            var nomer= GetValueByColumns(values, Config.StoinostColumn);
            var stoinost = GetValueByColumns(values, Config.StoinostColumn);
            var mqrka = GetValueByColumns(values, Config.MqrkaColumn);
            var cena=  GetValueByColumns(values, Config.CenaColumn);

            // началото на листа когато се разглежда празен дял + когами колоната за ресурса е празна
            if (cod == Config.Pora4kiColumn)
            {
                return;
            }
            // края на листа
            if (cod.Contains("сума"))
            {
                return;
            }

            //ресурса
            if (string.IsNullOrEmpty(cod) && string.IsNullOrEmpty(stoinost))
            {
                AddResource(values, true);
                return;
            }

            //работната позиция
            if (!string.IsNullOrEmpty(stoinost))
            {
                AddRow(values);
                return;
            }

            //клон  
            if (cod.Contains("...<>..."))
            {
                AddClone(values);
                return;
            }
        }


    }
}
