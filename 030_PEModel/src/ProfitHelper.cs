/*
 * Turns a profit setting into a text definition. A ProfitModel gives its single rate times 100
 * with no brackets. An AdvancedProfitModel gives a bracketed, comma-separated list: work, material
 * and mechanization, then one rate for each custom resource type whose name in customResources is
 * non-empty, then other. A FullProfitModel gives that sequence twice inside one pair of brackets,
 * first the direct rates and then the additional ones. The number of entries depends on how many
 * custom types are named, so the text lines up only with the custom resources it was built from.
 */
using System.Globalization;
using System.Text;

namespace PEModel
{
    public static class ProfitHelper
    {
        public static string GetDefinition(this ProfitBase profit, CustomResourcesModel customResources)
        {
            // Both arguments must be non-null even for a ProfitModel, which does not read
            // customResources; either null gives an empty string.
            if (profit == null) { return string.Empty; }
            if (customResources == null) { return string.Empty; }
            if (profit is ProfitModel)
            {
                // A Profit of 0.12 is written as 12.
                return ((profit as ProfitModel).Profit * 100).ToString();
            }

            // Any other ProfitBase type matches neither branch below and yields only the two
            // brackets.
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            if (profit is AdvancedProfitModel)
            {
                AdvancedProfitModel adv = profit as AdvancedProfitModel;
                sb.Append((adv.WorkProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((adv.MaterialProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((adv.MechanizationProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                // Each custom slot adds its rate and a comma only when named; with only
                // CustomType01 named, rates 0.1, 0.05, 0.2, 0.03 and other 0.04 give
                // [10,5,20,3,4].
                if (!string.IsNullOrEmpty(customResources.CustomType01))
                {
                    sb.Append((adv.CustomResource01Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType02))
                {
                    sb.Append((adv.CustomResource02Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType03))
                {
                    sb.Append((adv.CustomResource03Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType04))
                {
                    sb.Append((adv.CustomResource04Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType05))
                {
                    sb.Append((adv.CustomResource05Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                // The last entry carries no comma, so an AdvancedProfitModel always yields between
                // 4 and 9 numbers.
                sb.Append((adv.OtherProfit * 100).ToString(CultureInfo.InvariantCulture));
            }
            if (profit is FullProfitModel)
            {
                FullProfitModel full = profit as FullProfitModel;
                sb.Append((full.DirectWorkProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((full.DirectMaterialProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((full.DirectMechanizationProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                if (!string.IsNullOrEmpty(customResources.CustomType01))
                {
                    sb.Append((full.DirectCustomResource01Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType02))
                {
                    sb.Append((full.DirectCustomResource02Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType03))
                {
                    sb.Append((full.DirectCustomResource03Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType04))
                {
                    sb.Append((full.DirectCustomResource04Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType05))
                {
                    sb.Append((full.DirectCustomResource05Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                sb.Append((full.DirectOtherProfit * 100).ToString(CultureInfo.InvariantCulture));
                // This comma joins the direct half to the additional half, which repeats the same
                // order.
                sb.Append(",");
                sb.Append((full.AdditionalWorkProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((full.AdditionalMaterialProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((full.AdditionalMechanizationProfit * 100).ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                if (!string.IsNullOrEmpty(customResources.CustomType01))
                {
                    sb.Append((full.AdditionalCustomResource01Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType02))
                {
                    sb.Append((full.AdditionalCustomResource02Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType03))
                {
                    sb.Append((full.AdditionalCustomResource03Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType04))
                {
                    sb.Append((full.AdditionalCustomResource04Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                if (!string.IsNullOrEmpty(customResources.CustomType05))
                {
                    sb.Append((full.AdditionalCustomResource05Profit * 100).ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
                // With no custom types named a FullProfitModel gives 8 numbers; with all five
                // named it gives 18.
                sb.Append((full.AdditionalOtherProfit * 100).ToString(CultureInfo.InvariantCulture));
            }
            sb.Append("]");
            return sb.ToString();
        }
    }
}
