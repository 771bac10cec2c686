/*
 * Keeps a cloned row and the proportion settings. Row hands them to the proportion helper on every
 * read, so the returned row is rebuilt from the current values each time.
 */
using PECommon.Helpers;
using PEModel;

namespace PEGenerators.Proportion.Model
{
    public class ProportionModel
    {
        RowModel row;

        public RowModel Row
        {
            get => GeneratorLogicHelper.ProportionGenerator(row, TargetPrice, PartWork, PartMaterials, PartMechanization,
                WorkName, WorkUnitPrice, MaterialName, MaterialDim, MaterialAdditional, MechanizationName, MechanizationUnitPrice);
        }

        public double TargetPrice { get; set; }
        public double PartWork { get; set; }
        public double PartMaterials { get; set; }
        public double PartMechanization { get; set; }
        public string WorkName { get; set; }
        public double WorkUnitPrice { get; set; }
        public string MaterialName { get; set; }
        public string MaterialDim { get; set; }
        public double MaterialAdditional { get; set; }
        public string MechanizationName { get; set; }
        public double MechanizationUnitPrice { get; set; }

        public ProportionModel(RowModel originalRow, double hourPrice)
        {
            row = originalRow.CloneThis();

            // 20% work and 80% material, the work priced at the estimate's hour price and the
            // material named and measured as the row.
            PartWork = 0.2;
            PartMaterials = 0.8;
            WorkName = "РАБОТНИК 02";
            WorkUnitPrice = hourPrice;
            MaterialName = row.RowName;
            MaterialDim = row.RowDimension;
            MechanizationName = "Механизация";
        }
    }
}
