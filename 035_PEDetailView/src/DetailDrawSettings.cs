/*
 * Holds one mutable set of drawing defaults in public fields that callers read and overwrite
 * directly, with no validation or change notification.
 */
using PEActs;
using PEDetail;
using System.Windows;
using System.Windows.Controls;

namespace PEDetailView
{
    public sealed class DetailDrawSettings
    {
        /// <summary>
        /// Enum fields without an initialiser start at their zero value.
        /// </summary>
        public PEDetail.DetailBandSide Side;
        public PEActs.SketchDash Dash;
        public PEDetail.DetailPattern Pattern;
        public bool StartArrow;
        public bool EndArrow;
        /// <summary>
        /// This and GridStep start at zero, unlike the initialised distances below.
        /// </summary>
        public double FilletRadius;
        public bool AlignedDimensions;
        public double GridStep;
        public string Material = string.Empty;
        public double Thickness = 50;
        public string Layer = string.Empty;
        public string Stroke = "#111111";
        public double Weight = 0.25;
        public string Fill = string.Empty;
        public double Size = 2.5;
        public string Block = string.Empty;
        public double OffsetDistance = 50;
        public double ChamferDistance = 10;
    }
}
