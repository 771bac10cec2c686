/*
 * Builds an EstimatingModel from a whole document. Each kind of data is read from the lines
 * between a section's opening and closing marker lines, which getPart collects. Profit and the
 * four surcharge rates are stored as fractions. Info and numeration are handed to their static
 * deserializers. The main data lines become rows that are placed in a tree, using a
 * colon-separated index path taken from each line.
 */
using PECore;
using PEModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static PECore.ParsingHelper;

namespace PEImports
{
    public class PEFileDeserializer
    {
        #region PEFileContext

        /// <summary>
        /// A new row deserializer is created for each PEFileDeserialize call.
        /// </summary>
        private PERowDeserializer _rowDeserializer;

        public EstimatingModel PEFileDeserialize(string fileContent)
        {
            EstimatingModel em = EstimatingFactory.CreateEstimatingModel();
            _rowDeserializer = new PERowDeserializer();

            // Content without a newline, or of 10 characters or fewer, yields the empty factory
            // model.
            if (fileContent.Contains("\n") && fileContent.Length > 10)
            {
                em.AdditionalValues.Profit = new ProfitModel
                {
                    Profit = getProfit(fileContent)
                };
                // The array order is work, material, mechanization, other. The same order is used
                // by getAdditional.
                double[] additionals = getAdditional(fileContent);
                em.AdditionalValues.WorkRate = additionals[0];
                em.AdditionalValues.MaterialRate = additionals[1];
                em.AdditionalValues.MechanizationRate = additionals[2];
                em.AdditionalValues.OtherRate = additionals[3];

                List<string> infoPart = getPart(fileContent, EfoPartType.AdditionalInfo);
                List<string> infoDescriptionPart = getPart(fileContent, EfoPartType.AdditionalInfoDescription);
                em.InfoModel = PEInfoDeserializer.DeserializeInfo(infoPart, infoDescriptionPart);

                List<string> numerationDefinitionPart = getPart(fileContent, EfoPartType.NumberDefinition);
                em.NumerationModel = PENumerationDefinitonDeserializer.DeserializeNumerationDefiniton(numerationDefinitionPart);

                em.Rows = getRows(fileContent, em.AdditionalValues);
            }

            return em;
        }

        private ObservableCollection<RowBase> getRows(string value, AdditionalValuesModel additionaValues)
        {
            ObservableCollection<RowBase> rows = new ObservableCollection<RowBase>();
            List<string> documentRows = getPart(value, EfoPartType.Data);

            // Lines without a tab cannot carry row fields and are skipped.
            for (int i = 0; i < documentRows.Count; i++)
            {
                if (documentRows[i].Contains('\t'))
                {
                    // The row is built from the line, and its tree path is the fifth tab-separated
                    // field. A line with fewer fields gets the path "0" and becomes a root.
                    treeAdd(rows, _rowDeserializer.FileRowDeserialize(documentRows[i]), _rowDeserializer.GetPath(documentRows[i], '\t'));
                }
            }

            return rows;
        }

        /// <summary>
        /// A path without ':' is added as a root. Otherwise the last segment is dropped and the
        /// rest is used to find the parent. For example, "0:2:1" is appended to the children of the
        /// row at "0:2". The last segment is never used as a position.
        /// </summary>
        private void treeAdd(ObservableCollection<RowBase> Rows, RowBase row, string treePath)
        {
            bool isRootPath = !treePath.Contains(':');
            if (isRootPath)
            {
                Rows.Add(row);
            }

            if (!isRootPath)
            {
                string[] paths = treePath.Split(':');
                paths = paths.Take(paths.Count() - 1).ToArray();
                treePath = string.Join(":", paths);
                // The parent is looked up by index among the rows added so far, so a parent's line
                // has to come before its children's lines.
                RowBase parent = getRowByPath(Rows, treePath);
                if (parent != null)
                {
                    parent.Items.Add(row);
                }
                else
                {
                    Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Each segment is an index at one tree level, applied recursively. For example, "1:0"
        /// resolves to Rows[1].Items[0].
        /// </summary>
        private RowBase getRowByPath(ObservableCollection<RowBase> Rows, string treePath)
        {
            RowBase rb = null;

            string[] paths = !treePath.Contains(":") ? new string[] { treePath } : treePath.Split(':');

            if (paths.Length == 1)
            {
                // Segments are parsed with SafeIntParse and used directly as indexes into the
                // collection.
                rb = Rows[ParsingHelper.SafeIntParse(paths[0], nameof(getRowByPath))];
            }
            else
            {
                string[] nextPaths = paths.Skip(1).ToArray();
                RowBase currentParent = Rows[ParsingHelper.SafeIntParse(paths[0], nameof(getRowByPath))];
                rb = getRowByPath(currentParent.Items, string.Join(":", nextPaths));
            }
            return rb;
        }

        private double getProfit(string value)
        {
            List<string> profitPart = getPart(value, EfoPartType.Profit);
            double profit = 0;

            for (int i = 0; i < profitPart.Count; i++)
            {
                // Only lines containing '@' count, and the last such line wins. The text after the
                // first '@' is a percentage, so "x@15" gives 0.15. With no such line, profit is 0.
                if (profitPart[i].Contains('@'))
                {
                    profit = ParsingHelper.SafeDoubleParse(profitPart[i].Split('@')[1], nameof(getProfit));
                    profit = profit / 100;
                }
            }
            return profit;

        }

        private double[] getAdditional(string value)
        {
            List<string> additionalPart = getPart(value, EfoPartType.AdditionalValues);
            double[] additionals = new double[4];

            for (int i = 0; i < additionalPart.Count; i++)
            {
                // A line containing '|' must have at least four fields. Each field is a percentage
                // divided by 100, so "20|10|5|0" gives 0.2, 0.1, 0.05 and 0. The last matching
                // line wins, and with none all four rates stay 0.
                if (additionalPart[i].Contains('|'))
                {
                    string[] parameters = additionalPart[i].Split('|');
                    additionals[0] = ParsingHelper.SafeDoubleParse(parameters[0], nameof(getAdditional)) / 100;
                    additionals[1] = ParsingHelper.SafeDoubleParse(parameters[1], nameof(getAdditional)) / 100;
                    additionals[2] = ParsingHelper.SafeDoubleParse(parameters[2], nameof(getAdditional)) / 100;
                    additionals[3] = ParsingHelper.SafeDoubleParse(parameters[3], nameof(getAdditional)) / 100;
                }
            }

            return additionals;
        }

        private List<string> getPart(string value, EfoPartType part)
        {
            List<string> result = new List<string>();

            if (value.Contains("\n"))
            {
                // Carriage returns are removed first, so documents with "\r\n" line endings still
                // match the marker lines exactly.
                string[] documentParts = value.Replace("\r", "").Split('\n');
                bool isPart = false;
                string partStart = string.Empty, partEnd = string.Empty;
                switch (part)
                {
                    case EfoPartType.Data:
                        partStart = "[основни данни]";
                        partEnd = "[\\основни данни]";
                        break;
                    case EfoPartType.AdditionalValues:
                        partStart = "[допълнителни]";
                        partEnd = "[\\допълнителни]";
                        break;
                    case EfoPartType.Profit:
                        partStart = "[печалба]";
                        partEnd = "[\\печалба]";
                        break;
                    case EfoPartType.AdditionalInfo:
                        partStart = "[допълнителна информация]";
                        partEnd = "[\\допълнителна информация]";
                        break;
                    case EfoPartType.AdditionalInfoDescription:
                        partStart = "[описание]";
                        partEnd = "[\\описание]";
                        break;
                    case EfoPartType.NumberDefinition:
                        partStart = "[шифри]";
                        partEnd = "[\\шифри]";
                        break;
                }

                for (int i = 0; i < documentParts.Length; i++)
                {
                    // Markers must match a whole line exactly; a marker with extra spaces is not
                    // recognised. Marker lines themselves are never returned. If a section appears
                    // more than once, lines from every occurrence are collected, and a missing
                    // section gives an empty list.
                    if (partStart == documentParts[i])
                    {
                        isPart = true;
                    }

                    if (partEnd == documentParts[i])
                    {
                        isPart = false;
                    }

                    if (isPart && documentParts[i] != partStart && documentParts[i] != partEnd)
                    {
                        result.Add(documentParts[i]);
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
