/*
 * Creates markups and page calibrations and computes every markup's measurement from its points
 * and the scale of its page (real units per PDF unit). Lines take their length times the slope
 * factor, with height and width giving an area and a volume; areas take their area minus holes and
 * the areas lying above them on the page, their perimeter with the holes' contours, and with a
 * height a volume and a framing; series take their members; counts take their points; rebar texts
 * take their notation. The quantity is the value in the markup's unit, or the type's own measure
 * when the unit is not one of m, m², m³, бр or kg.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EldaDor
{
    public static class TakeoffEngine
    {
        /// <summary>
        /// A new markup of the given type on the page, with copies of the points and the unit of
        /// its own measure.
        /// </summary>
        public static MarkupModel CreateMarkup(MarkupType type, int pageNumber, IEnumerable<PdfPointModel> points)
        {
            var markup = new MarkupModel
            {
                Type = type,
                PageNumber = pageNumber,
                Unit = DefaultUnit(type)
            };
            if (points != null)
            {
                foreach (var point in points)
                {
                    markup.Points.Add(point.Clone());
                }
            }

            return markup;
        }

        /// <summary>
        /// Each page keeps one calibration: an existing one takes the new distances, otherwise one
        /// is added to the document.
        /// </summary>
        public static PageCalibrationModel CreateOrUpdateCalibration(QuantitiesDocumentModel document, int pageNumber,
            PdfPointModel start, PdfPointModel end, double realLength)
        {
            var calibration = document.FindCalibration(pageNumber);
            if (calibration == null)
            {
                calibration = new PageCalibrationModel { PageNumber = pageNumber };
                document.Calibrations.Add(calibration);
            }

            calibration.PdfDistance = GeometryHelper.Distance(start, end);
            calibration.RealDistance = realLength;
            return calibration;
        }

        public static void RecalculateAll(QuantitiesDocumentModel document)
        {
            foreach (var pageNumber in document.Markups.Select(x => x.PageNumber).Distinct().ToList())
            {
                RecalculatePage(document, pageNumber);
            }
        }

        /// <summary>
        /// Measures every markup of the page; areas are measured together, since each one loses
        /// what the visible areas after it on the page cover.
        /// </summary>
        public static void RecalculatePage(QuantitiesDocumentModel document, int pageNumber)
        {
            var pageMarkups = document.Markups.Where(x => x.PageNumber == pageNumber).ToList();
            var scale = Scale(document.Calibrations, pageNumber);
            var visibleAreas = HasCoveredAreas(pageMarkups) ? MeasureVisibleAreas(pageMarkups) : null;
            foreach (var markup in pageMarkups)
            {
                double[] visible = null;
                if (visibleAreas != null)
                {
                    visibleAreas.TryGetValue(markup.Id, out visible);
                }

                Measure(markup, scale, FindCalibration(document.Calibrations, pageNumber), visible);
            }
        }

        public static void RecalculateMarkup(MarkupModel markup, IEnumerable<MarkupModel> markups, IEnumerable<PageCalibrationModel> calibrations)
        {
            if (markup == null)
            {
                return;
            }

            double[] visible = null;
            if (markup.IsAreaMarkup && markup.IsVisible && markups != null)
            {
                var pageMarkups = markups.Where(x => x.PageNumber == markup.PageNumber).ToList();
                var index = pageMarkups.IndexOf(markup);
                // Only the visible areas after it on the page cut it.
                if (index >= 0 && HasCoveredAreas(pageMarkups.Skip(index).ToList()))
                {
                    visible = MeasureVisibleArea(markup, pageMarkups);
                }
            }

            var calibration = FindCalibration(calibrations, markup.PageNumber);
            Measure(markup, calibration == null ? 0 : calibration.ScaleFactor, calibration, visible);
        }

        private static string DefaultUnit(MarkupType type)
        {
            switch (type)
            {
                case MarkupType.PolygonArea:
                case MarkupType.Space:
                    return "m²";
                case MarkupType.Count:
                    return "бр";
                case MarkupType.Text:
                    return "kg";
                default:
                    return "m";
            }
        }

        private static PageCalibrationModel FindCalibration(IEnumerable<PageCalibrationModel> calibrations, int pageNumber)
        {
            return calibrations == null ? null : calibrations.FirstOrDefault(x => x.PageNumber == pageNumber);
        }

        private static double Scale(IEnumerable<PageCalibrationModel> calibrations, int pageNumber)
        {
            var calibration = FindCalibration(calibrations, pageNumber);
            return calibration == null ? 0 : calibration.ScaleFactor;
        }

        /// <summary>
        /// visible holds the area and perimeter in PDF units of an area cut by the areas above it,
        /// or is null when nothing lies above it.
        /// </summary>
        private static void Measure(MarkupModel markup, double scale, PageCalibrationModel calibration, double[] visible)
        {
            var result = new MeasurementResultModel();
            var natural = QuantityDimension.Length;
            var uncalibrated = scale <= 0;
            switch (markup.Type)
            {
                case MarkupType.Calibration:
                    result.Length = GeometryHelper.PolylineLength(markup.Points) * scale;
                    break;

                case MarkupType.Length:
                case MarkupType.Polyline:
                    // Height turns the length into an area (a wall) and, with a width, a volume;
                    // a width alone gives an area (a strip).
                    result.Length = GeometryHelper.PolylineLength(markup.Points) * scale * markup.SlopeFactor;
                    if (markup.Height > 0)
                    {
                        result.Area = result.Length * markup.Height;
                        result.Volume = markup.Width > 0 ? result.Area * markup.Width : 0;
                    }
                    else if (markup.Width > 0)
                    {
                        result.Area = result.Length * markup.Width;
                    }
                    break;

                case MarkupType.PolygonArea:
                case MarkupType.Space:
                    natural = QuantityDimension.Area;
                    double area;
                    double perimeter;
                    if (visible != null)
                    {
                        area = visible[0];
                        perimeter = visible[1];
                    }
                    else
                    {
                        area = GeometryHelper.PolygonArea(markup.Points);
                        perimeter = RingLength(markup.Points);
                        if (markup.HasHoles)
                        {
                            foreach (var hole in markup.Holes.Where(x => x.Points != null && x.Points.Count >= 3))
                            {
                                area -= GeometryHelper.PolygonArea(hole.Points);
                                perimeter += RingLength(hole.Points);
                            }
                        }
                    }

                    // The slope factor multiplies the area, the volume and the framing but not the
                    // perimeter; the framing is the side surface, perimeter × height.
                    result.Area = Math.Max(0, area) * scale * scale * markup.SlopeFactor;
                    result.Length = perimeter * scale;
                    if (markup.Height > 0)
                    {
                        result.Volume = result.Area * markup.Height;
                        result.Framing = result.Length * markup.Height * markup.SlopeFactor;
                    }
                    break;

                case MarkupType.Series:
                    var members = SeriesGeometry.BuildMembers(markup, scale);
                    result.Count = members.Count;
                    result.Length = members.Sum(x => x.Length);
                    result.Area = SeriesGeometry.FieldArea(markup, scale);
                    result.Volume = markup.Width > 0 && markup.Height > 0 ? result.Length * markup.Width * markup.Height : 0;
                    break;

                case MarkupType.Count:
                    natural = QuantityDimension.Count;
                    uncalibrated = false;
                    result.Count = markup.Points.Count;
                    break;

                case MarkupType.Text:
                    natural = QuantityDimension.Mass;
                    uncalibrated = false;
                    List<RebarItem> items;
                    if (RebarNotation.TryParse(markup.Text, out items))
                    {
                        result.Count = items.Sum(x => x.TotalCount);
                        result.Length = items.Sum(x => x.TotalLength);
                        result.Quantity = items.Sum(x => x.Weight);
                        result.DisplayValue = RebarNotation.Describe(items, markup.Text);
                    }
                    break;
            }

            var dimension = EstimateUnits.DimensionOf(markup.Unit);
            if (dimension == QuantityDimension.Unknown || dimension == QuantityDimension.Mass && markup.Type != MarkupType.Text)
            {
                dimension = natural;
            }

            switch (dimension)
            {
                case QuantityDimension.Area:
                    result.Quantity = result.Area;
                    result.MeasurementUnit = "m²";
                    break;
                case QuantityDimension.Volume:
                    result.Quantity = result.Volume;
                    result.MeasurementUnit = "m³";
                    break;
                case QuantityDimension.Count:
                    result.Quantity = result.Count;
                    result.MeasurementUnit = "бр";
                    break;
                case QuantityDimension.Mass:
                    result.MeasurementUnit = "kg";
                    break;
                default:
                    result.Quantity = result.Length;
                    result.MeasurementUnit = markup.Type == MarkupType.Calibration && calibration != null ? calibration.Unit : "m";
                    break;
            }

            if (markup.Type != MarkupType.Text)
            {
                result.DisplayValue = uncalibrated ? "Без калибрация" : Describe(markup, result);
            }

            markup.Measurement = result;
        }

        /// <summary>
        /// The quantity with its unit first, then the other measures the markup has: "12.50 m²,
        /// периметър 14.20 m, 3.75 m³".
        /// </summary>
        private static string Describe(MarkupModel markup, MeasurementResultModel result)
        {
            var culture = CultureInfo.CurrentCulture;
            var parts = new List<string>();
            if (markup.Type == MarkupType.Series)
            {
                parts.Add(string.Format(culture, "{0} бр.", result.Count));
            }

            parts.Add(string.Format(culture, result.MeasurementUnit == "бр" ? "{0:N0} {1}" : "{0:N2} {1}", result.Quantity, result.MeasurementUnit));
            if (markup.IsAreaMarkup && result.MeasurementUnit != "m")
            {
                parts.Add(string.Format(culture, "периметър {0:N2} m", result.Length));
            }
            else if (result.MeasurementUnit != "m" && result.Length > 0 && markup.Type != MarkupType.Count)
            {
                parts.Add(string.Format(culture, "{0:N2} m", result.Length));
            }

            if (result.MeasurementUnit != "m²" && result.Area > 0 && !markup.IsSeries)
            {
                parts.Add(string.Format(culture, "{0:N2} m²", result.Area));
            }

            if (result.MeasurementUnit != "m³" && result.Volume > 0)
            {
                parts.Add(string.Format(culture, "{0:N3} m³", result.Volume));
            }

            if (result.Framing > 0)
            {
                parts.Add(string.Format(culture, "обрамчване {0:N2} m²", result.Framing));
            }

            return string.Join(", ", parts);
        }

        private static double RingLength(IList<PdfPointModel> points)
        {
            if (points == null || points.Count < 3)
            {
                return 0;
            }

            return GeometryHelper.PolylineLength(points) + GeometryHelper.Distance(points[points.Count - 1], points[0]);
        }

        /// <summary>
        /// True when a visible area markup lies above (after) another visible area markup of the
        /// list; only then do areas need the WPF geometry that clips them.
        /// </summary>
        private static bool HasCoveredAreas(IList<MarkupModel> pageMarkups)
        {
            return pageMarkups.Count(x => x.IsAreaMarkup && x.IsVisible && x.Points.Count >= 3) > 1;
        }

        /// <summary>
        /// Area and perimeter in PDF units of every visible area markup of the page, keyed by Id.
        /// </summary>
        private static Dictionary<Guid, double[]> MeasureVisibleAreas(IList<MarkupModel> pageMarkups)
        {
            return AreaGeometryHelper.BuildVisibleAreaGeometries(pageMarkups)
                .ToDictionary(x => x.Key, x => new[] { AreaGeometryHelper.GetArea(x.Value), AreaGeometryHelper.GetPerimeter(x.Value) });
        }

        private static double[] MeasureVisibleArea(MarkupModel markup, IList<MarkupModel> pageMarkups)
        {
            var geometry = AreaGeometryHelper.GetVisibleAreaGeometry(markup, pageMarkups);
            return geometry == null ? null : new[] { AreaGeometryHelper.GetArea(geometry), AreaGeometryHelper.GetPerimeter(geometry) };
        }
    }
}
