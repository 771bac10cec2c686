/*
 * Holds a private copy of the row plus the calibration settings. Reading Resource runs the
 * calibration helper with the current mode and target price, and MinimalTargetPrice is derived
 * from that result.
 */
using PECommon.Helpers;
using PECore;
using PEModel;

namespace PEGenerators.Calibrate.Model
{
    public class CalibrateModel
    {
        private RowModel row;
        private ResourceModel resource;
        private CalibrateMode mode;
        private double targetPrice;

        public RowModel Row 
        { 
            get => row; 
            set => row = value; 
        }

        public ResourceModel Resource 
        { 
            // The getter does work on every read rather than returning the stored resource.
            get => GeneratorLogicHelper.CalibrateGenerator(row, resource, mode, targetPrice); 
            set => resource = value; 
        }

        public CalibrateMode Mode 
        { 
            get => mode; 
            set=> mode = value; 
        }

        public double TargetPrice 
        { 
            get => targetPrice; 
            set => targetPrice = value; 
        }

        public double MinimalTargetPrice 
        { 
            // Returns 0 when the row is null, Resource is null or the analysis has no resources.
            get => (Row != null 
                    && Resource != null 
                    && Row.RowAnalisys.Resources.Count > 0) 
                    ? GeneratorLogicHelper.MinimalTargetPrice(row, Resource, Mode)
                    : 0; 
        }

        public CalibrateModel(RowModel initialRow)
        {
            mode = CalibrateMode.Quantity;
            // A clone, so calibration does not touch the caller's row until Accept copies the
            // analysis back.
            row = initialRow.CloneThis();
            targetPrice = row.UnitPriceWithProfitRate.Value;
            Resource = new ResourceModel();
        }
    }
}
