/*
 * Creates the kinds of rows an estimate holds, with a placeholder code, name and unit and a
 * quantity of 1. The overloads that take an analysis work on its CloneThis result and set the unit
 * price of every work resource to the given hourly rate. They also attach a CloneThis of the given
 * additional values.
 */
using PECore;

namespace PEModel
{
    /// <summary>
    /// Фабрика за създавен евземпляри от RowModel, CloneModel, FlastRowModel и EmptyRowModel.
    /// </summary>
    public static class RowFactory
    {
        /// <summary>
        /// Метод за обект от тип RowModel и стойности за не празните полета по подразбиране.
        /// </summary>
        public static RowModel CreateRow()
        {
            var row = new RowModel();

            // AdditionalValues comes from the parameterless constructor and not from
            // AdditionalValuesFactory, so it carries whatever defaults that type has.
            row.AdditionalValues = new AdditionalValuesModel();
            row.RowAnalisys = new AnalysisModel();
            // The analysis and the row point to the same AdditionalValuesModel instance, so a rate
            // changed through one is seen through the other.
            row.RowAnalisys.AdditionalValues = row.AdditionalValues;
            row.Code = "[код]";
            row.RowName = "Позиция";
            row.RowDimension = "[м-ка]";
            row.Quantity = 1;

            return row;
        }

        /// <summary>
        /// Метод за обект от тип FlatRowModel и стойности за не празните полета по подразбиране.
        /// </summary>
        public static FlatRowModel CreateFlatRow()
        {
            var row = new FlatRowModel();

            row.AdditionalValues = new AdditionalValuesModel();
            row.Code = "[код]";
            row.RowName = "Позиция";
            row.RowDimension = "[м-ка]";
            row.Quantity = 1;

            return row;
        }

        public static RowModel CreateRow(
            string code,
            string rowName,
            string dimension,
            double standardWorkRate,
            AnalysisModel analisys,
            AdditionalValuesModel additionalValues,
            string notes = "")
        {
            // The loop below runs on the CloneThis result. Example: with a rate of 4.50, every
            // Work resource in it ends with UnitPrice 4.50, while material and other resources
            // keep their prices.
            var temp = analisys.CloneThis();

            foreach (ResourceModel resource in temp.Resources)
            {
                if (resource.ResourceType == ResourceType.Work)
                {
                    resource.UnitPrice = standardWorkRate;
                }
            }

            var result = CreateRow();

            result.RowName = rowName;
            result.RowDimension = dimension;
            // These assignments replace the objects that CreateRow set up, including the shared
            // AdditionalValues link; Quantity stays 1.
            result.AdditionalValues = additionalValues.CloneThis();
            result.RowAnalisys = temp.CloneThis();
            result.Notes = notes;
            result.Code = code;

            return result;
        }

        /// <summary>
        /// Метод за обект от тип CloneModel и стойности за не празните полета по подразбиране.
        /// </summary>
        public static CloneModel CreateClone()
        {
            // A clone row gets only AdditionalValues, an empty code and the name "Клон"; it has no
            // analysis of its own.
            return new CloneModel
            {
                AdditionalValues = new AdditionalValuesModel(),
                Code = "",
                RowName = "Клон"
            };
        }

        /// <summary>
        /// Метод за обект от тип FlatRowModel и стойности за не празните полета подадени като параметри.
        /// </summary>
        public static FlatRowModel CreateFlatRow(
             string code,
             string rowName,
             string dimension,
             double standardWorkRate,
             AnalysisModel analisys,
             AdditionalValuesModel additionalValues)
        {
            var temp = analisys.CloneThis();

            foreach (ResourceModel resource in temp.Resources)
            {
                if (resource.ResourceType == ResourceType.Work)
                {
                    resource.UnitPrice = standardWorkRate;
                }
            }

            var result = CreateFlatRow();

            result.Code = code;
            result.RowName = rowName;
            result.RowDimension = dimension;
            result.AdditionalValues = additionalValues.CloneThis();
            // Unlike CreateRow, the adjusted copy is assigned directly without a second CloneThis,
            // and no notes are set.
            result.RowAnalisys = temp;

            return result;
        }

        /// <summary>
        /// Метод за обект от тип EmptyRowModel и стойности за не празните полета по подразбиране.
        /// </summary>
        public static EmptyRowModel CreateEmptyRow()
        {
            return new EmptyRowModel();
        }
    }
}
