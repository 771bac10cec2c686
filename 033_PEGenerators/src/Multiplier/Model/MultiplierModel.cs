/*
 * Pairs a row with a scaling factor. CorrectedRow is recomputed by the shared helper on every
 * read, so it always reflects the current multiplier.
 */
using PECommon.Helpers;
using PEModel;

namespace PEGenerators.Multiplier.Model
{
    public class MultiplierModel
    {
        private RowModel originalRow;
        private double multiplier;

        public RowModel OriginalRow 
        { 
            get => originalRow; 
            set => originalRow = value; 
        }

        public RowModel CorrectedRow 
        { 
            get => GeneratorLogicHelper.MultipliGenerator(originalRow, multiplier); 
        }

        public double Multiplier 
        { get => multiplier; set => multiplier = value; }

        public MultiplierModel() 
        { 
            // Defaults to a factor of 1.0 and an empty row until OriginalRow is set.
            multiplier = 1.0;
            originalRow = new RowModel();
        }
    }
}
