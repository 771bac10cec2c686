/*
 * Parses one tab-separated document line into a RowModel or a CloneModel. Field 0 is the name, 1
 * the dimension, 2 the quantity, 3 the code followed by the analysis text, and 4 the tree path. A
 * line with both a dimension and a quantity becomes a row; any other line becomes an expanded
 * branch. Each result gets a new AdditionalValuesModel.
 */
using PEImports;
using PEModel;
using System.Linq;
using static PECore.ParsingHelper;

namespace PEImports
{
    public class PERowDeserializer
    {
        #region PEFileRowContext

        public RowBase FileRowDeserialize(string value)
        {
            RowBase rb = null;
            if (IsRow(value, '\t'))
            {
                rb = RowDeserialize(value, '\t');
            }
            else
            {
                rb = CloneDeserialize(value, '\t');
                // Branches are created expanded, so their children are visible in the tree.
                rb.IsExpanded = true;
            }

            if (rb != null)
            {
                rb.AdditionalValues = new AdditionalValuesModel();
            }
            return rb;
        }

        private bool IsRow(string value, char parseChar)
        {
            // A line is a row only if it has at least four tab fields and fields 1 and 2
            // (dimension and quantity) are both non-empty.
            if (value.Length > 0 && value.Contains(parseChar))
            {
                string[] parameters = value.Split(parseChar);
                if (parameters.Length >= 4)
                {
                    return parameters[1].Length > 0 && parameters[2].Length > 0;
                }
            }
            return false;
        }

        public string GetPath(string value, char parseChar)
        {
            // "0" contains no ':', so a line without a fifth field is placed at the root.
            string result = "0";
            if (value.Length > 0 && value.Contains(parseChar))
            {
                string[] parameters = value.Split(parseChar);
                if (parameters.Length >= 5)
                {
                    result = parameters[4];
                }
            }
            return result;
        }

        private CloneModel CloneDeserialize(string value, char parseChar)
        {
            CloneModel clone = RowFactory.CreateClone();
            if (value.Length > 0 && value.Contains(parseChar))
            {
                // "[row]" markers are removed before splitting. A branch keeps only its name, and
                // its code is set to empty.
                value = value.Replace("[row]", "");
                string[] parameters = value.Split(parseChar);
                if (parameters.Length >= 4)
                {
                    clone.Code = "";
                    clone.RowName = parameters[0];
                }
            }
            return clone;
        }

        private RowModel RowDeserialize(string value, char parseChar)
        {
            RowModel rw = RowFactory.CreateRow();
            if (value.Length > 0 && value.Contains(parseChar))
            {
                value = value.Replace("[row]", "");
                string[] parameters = value.Split(parseChar);

                if (parameters.Length >= 4)
                {
                    PEAnalysisDeserializer ad = new PEAnalysisDeserializer();
                    // Field 3 is also parsed as the analysis, so it must contain '@'. The analysis
                    // is set first, because the row keeps its code on the analysis.
                    rw.RowAnalisys = ad.AnDeserialize(parameters[3]);
                    // The code is the part of field 3 before the first '@', cut again at the first
                    // '|'. For example, "12-01|x@..." gives "12-01".
                    rw.Code = parameters[3].Split('@')[0].Split('|')[0];
                    rw.RowName = parameters[0];
                    rw.RowDimension = parameters[1];
                    double number = 0;
                    // TryParseNumber takes a comma or a point as the decimal mark. An unparsable quantity
                    // becomes 0 rather than failing the line.
                    if (!TryParseNumber(parameters[2], out number))
                    {
                        number = 0;
                    }
                    rw.Quantity = number;

                    return rw;
                }
            }

            return rw;
        }
        #endregion
    }
}
