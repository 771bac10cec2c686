/*
 * Compares the parts of an estimate field by field through AreEqualTo overloads, where larger
 * parts hand off to smaller ones. An estimate compares its additional values, info, numbering and
 * rows; a row compares its analysis and child items; an analysis compares its resources. Each
 * overload uses the private Validate to require two non-null arguments. Collections are compared
 * by position, so the same items in a different order are not equal.
 */
using System.Linq;

namespace PEModel
{
    /// <summary>
    /// Статичен помощен клас за модели.
    /// </summary>
    public static class EqualHelper
    {
        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this CodeModel model, CodeModel toModel)
        {
            // Two nulls are equal. Exactly one null fails in Validate, which works on a null
            // receiver because it is an extension method.
            if (model == null && toModel == null) { return true; }
            if (!model.Validate(toModel)) { return false; }

            // Type, suffix and length must all match.
            return model.Type == toModel.Type &&
                    model.Sufix == toModel.Sufix &&
                    model.Lenght == toModel.Lenght;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this NumerationModel model, NumerationModel toModel)
        {
            if (model == null && toModel == null) { return true; }
            if (!model.Validate(toModel)) { return false; }

            if (model.Prefix != toModel.Prefix || model.Sufix != toModel.Sufix)
            {
                return false;
            }

            if (model.Codes == null || toModel.Codes == null) { return model.Codes == toModel.Codes; }

            // The count check runs only when both lists exist.
            if (model.Codes != null && toModel.Codes != null && model.Codes.Count != toModel.Codes.Count)
            {
                return false;
            }

            // Codes are matched by index. Example: [Roman, Number] against [Number, Roman] gives
            // false at index 0.
            for (int i = 0; i < model.Codes.Count; i++)
            {
                if (!model.Codes[i].AreEqualTo(toModel.Codes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this AdditionalValuesModel model, AdditionalValuesModel toModel)
        {
            if (model == null && toModel == null) { return true; }

            // Only the work, material, mechanization and other rates are compared, with exact
            // equality; the five custom rates and Profit take no part.
            return model.Validate(toModel) &&
                   model.WorkRate == toModel.WorkRate &&
                   model.MaterialRate == toModel.MaterialRate &&
                   model.MechanizationRate == toModel.MechanizationRate &&
                   model.OtherRate == toModel.OtherRate;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this ProfitBase model, ProfitBase toModel)
        {
            if (model == null && toModel == null) { return true; }

            // All nine direct and nine additional profit fields must match exactly.
            return model.Validate(toModel)
                   && model.DirectWorkProfit == toModel.DirectWorkProfit
                   && model.DirectMaterialProfit == toModel.DirectMaterialProfit
                   && model.DirectMechanizationProfit == toModel.DirectMechanizationProfit
                   && model.DirectCustomResource01Profit == toModel.DirectCustomResource01Profit
                   && model.DirectCustomResource02Profit == toModel.DirectCustomResource02Profit
                   && model.DirectCustomResource03Profit == toModel.DirectCustomResource03Profit
                   && model.DirectCustomResource04Profit == toModel.DirectCustomResource04Profit
                   && model.DirectCustomResource05Profit == toModel.DirectCustomResource05Profit
                   && model.DirectOtherProfit == toModel.DirectOtherProfit
                   && model.AdditionalWorkProfit == toModel.AdditionalWorkProfit
                   && model.AdditionalMaterialProfit == toModel.AdditionalMaterialProfit
                   && model.AdditionalMechanizationProfit == toModel.AdditionalMechanizationProfit
                   && model.AdditionalCustomResource01Profit == toModel.AdditionalCustomResource01Profit
                   && model.AdditionalCustomResource02Profit == toModel.AdditionalCustomResource02Profit
                   && model.AdditionalCustomResource03Profit == toModel.AdditionalCustomResource03Profit
                   && model.AdditionalCustomResource04Profit == toModel.AdditionalCustomResource04Profit
                   && model.AdditionalCustomResource05Profit == toModel.AdditionalCustomResource05Profit
                   && model.AdditionalOtherProfit == toModel.AdditionalOtherProfit;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this InfoModel model, InfoModel toModel)
        {
            if (model == null && toModel == null) { return true; }

            // Only the five text fields are compared; CustomPropertys is not.
            return model.Validate(toModel)
                && model.Author == toModel.Author
                && model.Description == toModel.Description
                && model.Investor == toModel.Investor
                && model.Title == toModel.Title
                && model.Type == toModel.Type;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this ResourceModel model, ResourceModel toModel)
        {
            if (model == null && toModel == null) { return true; }

            // All seven fields must match, and the numeric fields are compared with == and no
            // tolerance.
            return model.Validate(toModel) && model.ResourceType == toModel.ResourceType &&
                   model.Code == toModel.Code &&
                   model.ResourceName == toModel.ResourceName &&
                   model.ResourceDimension == toModel.ResourceDimension &&
                   model.Quantity == toModel.Quantity &&
                   model.K == toModel.K &&
                   model.UnitPrice == toModel.UnitPrice;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this AnalysisModel model, AnalysisModel toModel)
        {
            if (model == null && toModel == null) { return true; }

            if (!model.Validate(toModel))
            {
                return false;
            }

            if (model.Resources == null || toModel.Resources == null) { return model.Resources == toModel.Resources; }

            if (model.Resources != null && toModel.Resources != null && model.Resources.Count != toModel.Resources.Count)
            {
                return false;
            }

            // Resources are compared by index through the ResourceModel overload.
            for (int i = 0; i < model.Resources.Count; i++)
            {
                if (!model.Resources[i].AreEqualTo(toModel.Resources[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this RowBase model, RowBase toModel)
        {
            if (!model.Validate(toModel))
            {
                return false;
            }

            if (model == null && toModel == null) { return true; }

            // Different child counts make the rows unequal before any field is read.
            if (model.Items != null && toModel.Items != null && model.Items.Count != toModel.Items.Count)
            {
                return false;
            }

            if (!(model.RowName == toModel.RowName
                        && model.RowDimension == toModel.RowDimension
                        && model.RowAnalisys.AreEqualTo(toModel.RowAnalisys)))
            {
                return false;
            }

            if (model.Items == null || toModel.Items == null) { return model.Items == toModel.Items; }

            // Child items are compared by index through this same overload, so nested rows are
            // walked recursively.
            for (int i = 0; i < model.Items.Count; i++)
            {
                if (!model.Items[i].AreEqualTo(toModel.Items[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Проверка за но равенство на обекти с типове с домейсъни имена "PECOre" и "PEModel".
        /// </summary>
        /// <param name="model"></param>
        /// <param name="toModel"></param>
        public static bool AreEqualTo(this EstimatingModel model, EstimatingModel toModel)
        {
            if (!model.Validate(toModel))
            {
                return false;
            }

            if (model == null && toModel == null) { return true; }

            // Different row counts make the estimates unequal at once.
            if (model.Rows != null && toModel.Rows != null && model.Rows.Count != toModel.Rows.Count) { return false; }

            if (!(model.AdditionalValues.AreEqualTo(toModel.AdditionalValues)
                && model.InfoModel.AreEqualTo(toModel.InfoModel)
                && model.NumerationModel.AreEqualTo(toModel.NumerationModel)
                && model.RecommendedHourPrice == toModel.RecommendedHourPrice))
            {
                return false;
            }

            if (model.Rows == null || toModel.Rows == null) { return model.Rows == toModel.Rows; }

            // Rows are compared by index through the RowBase overload.
            for (int i = 0; i < model.Rows.Count; i++)
            {
                if (!model.Rows[i].AreEqualTo(toModel.Rows[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when both arguments are non-null; it is generic, so one helper serves every
        /// overload.
        /// </summary>
        private static bool Validate<T>(this T model, T toModel)
        {
            return model != null && toModel != null;
        }
    }
}
