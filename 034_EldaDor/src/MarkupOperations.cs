/*
 * Static helpers that edit takeoff markups and the page structure of a quantities document; they
 * keep no state between calls. Markups are changed in place or copied, with vertex, hole, rebar
 * shape, slope and style objects cloned instead of shared. Area booleans follow one path:
 * AreaGeometryHelper turns markups into WPF Geometry, Combine applies the operation,
 * BuildAreaPieces splits the result into outer rings with holes, and CreatePieceMarkup or Clone
 * makes markups from those pieces. Page removal and reordering update Markups, Calibrations and
 * Pages together, so every page-bound item keeps pointing at its page and pages stay numbered
 * 1..N.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace EldaDor
{
    public static class MarkupOperations
    {
        /// <summary>
        /// Builds an independent copy of a markup. Points, holes, rebar shapes, slope and style are
        /// cloned, and custom values are copied into new entries. CreatedOn is set to the current
        /// UTC time, not taken from the source.
        /// </summary>
        public static MarkupModel Clone(MarkupModel source)
        {
            var clone = new MarkupModel
            {
                PageNumber = source.PageNumber,
                Type = source.Type,
                Subject = source.Subject,
                Layer = source.Layer,
                Space = source.Space,
                DrawingName = source.DrawingName,
                Unit = source.Unit,
                UnitPrice = source.UnitPrice,
                Notes = source.Notes,
                Text = source.Text,
                RebarShapes = source.RebarShapes?.Select(x => x.Clone()).ToList(),
                Height = source.Height,
                Width = source.Width,
                Step = source.Step,
                Direction = source.Direction,
                Material = source.Material,
                Profile = source.Profile,
                Grade = source.Grade,
                Mark = source.Mark,
                Density = source.Density,
                Slope = source.Slope?.Clone(),
                Holes = source.Holes?.Select(x => x.Clone()).ToList(),
                IsVisible = source.IsVisible,
                ToolTemplateId = source.ToolTemplateId,
                CreatedOn = DateTime.UtcNow,
                Style = source.Style.Clone()
            };

            // Points are not in the initializer. Each cloned point is appended to the Points
            // collection that the new model already holds.
            foreach (var point in source.Points)
            {
                clone.Points.Add(point.Clone());
            }

            CopyCustomValues(source, clone);
            return clone;
        }

        /// <summary>
        /// Picks a reference point from the geometry. No points gives a default point, and one
        /// point gives a copy of it. A closed shape gives its centroid, even with two points,
        /// because that check comes first. An open two-point line gives its midpoint: (0,0) and
        /// (10,4) give (5,2). A longer open polyline gives a copy of its first point.
        /// </summary>
        public static PdfPointModel GetAnchorPoint(MarkupModel markup)
        {
            if (markup.Points.Count == 0)
            {
                return new PdfPointModel();
            }

            if (markup.Points.Count == 1)
            {
                return markup.Points[0].Clone();
            }

            if (markup.IsClosedShape)
            {
                return GeometryHelper.GetCentroid(markup.Points);
            }

            if (markup.Points.Count == 2)
            {
                return new PdfPointModel((markup.Points[0].X + markup.Points[1].X) / 2d, (markup.Points[0].Y + markup.Points[1].Y) / 2d);
            }

            return markup.Points[0].Clone();
        }

        /// <summary>
        /// Returns the index at which a new vertex should be inserted so it lands on the segment
        /// nearest to the point. The new vertex goes just after the start of that segment. With
        /// fewer than two points the index is Count, which appends.
        /// </summary>
        public static int FindPointInsertIndex(MarkupModel markup, PdfPointModel point)
        {
            if (markup.Points.Count < 2)
            {
                return markup.Points.Count;
            }

            // Closed shapes also test the closing edge from the last point back to the first. The
            // modulo below supplies that edge's end point.
            var segmentCount = markup.IsClosedShape ? markup.Points.Count : markup.Points.Count - 1;
            var bestIndex = markup.Points.Count;
            var bestDistance = double.MaxValue;

            for (var index = 0; index < segmentCount; index++)
            {
                var start = markup.Points[index];
                var end = markup.Points[(index + 1) % markup.Points.Count];
                var distance = GeometryHelper.DistanceToSegment(point, start, end);
                // Only a strictly smaller distance wins, so a tie goes to the earlier segment. In
                // a 4-point closed square, a point nearest the edge 3→0 yields index 4, an append
                // that still lies on the closing edge.
                if (distance >= bestDistance)
                {
                    continue;
                }

                bestDistance = distance;
                bestIndex = index + 1;
            }

            // The clamp keeps the result between 1 and Count, so a vertex is never inserted before
            // the first point.
            return Math.Max(1, Math.Min(bestIndex, markup.Points.Count));
        }

        /// <summary>
        /// Works out the index in the whole list that a markup should move to for a z-order action.
        /// Only markups on the same page count, and a later index means nearer the front. Example:
        /// same-page markups sit at indexes 1, 4 and 7, and the markup is at 4. BringForward gives
        /// 7, SendBackward gives 1, BringToFront gives 7 and SendToBack gives 1. The result is -1
        /// in these cases: null, not in the list, alone on its page, already at that end, or an
        /// unhandled action.
        /// </summary>
        public static int ResolveArrangeTarget(
            IList<MarkupModel> markups,
            MarkupModel markup,
            MarkupArrangeAction action)
        {
            if (markup == null)
            {
                return -1;
            }

            var currentIndex = markups.IndexOf(markup);
            if (currentIndex < 0)
            {
                return -1;
            }

            var indexes = new List<int>();
            for (var index = 0; index < markups.Count; index++)
            {
                if (markups[index].PageNumber == markup.PageNumber)
                {
                    indexes.Add(index);
                }
            }

            if (indexes.Count < 2)
            {
                return -1;
            }

            var position = indexes.IndexOf(currentIndex);
            var targetIndex = -1;

            switch (action)
            {
                case MarkupArrangeAction.BringToFront:
                    targetIndex = indexes[indexes.Count - 1];
                    break;
                case MarkupArrangeAction.BringForward:
                    if (position < indexes.Count - 1)
                    {
                        targetIndex = indexes[position + 1];
                    }
                    break;
                case MarkupArrangeAction.SendBackward:
                    if (position > 0)
                    {
                        targetIndex = indexes[position - 1];
                    }
                    break;
                case MarkupArrangeAction.SendToBack:
                    targetIndex = indexes[0];
                    break;
            }

            return targetIndex == currentIndex ? -1 : targetIndex;
        }

        /// <summary>
        /// True only for a non-null markup with at least three points that also reports itself as
        /// an area markup.
        /// </summary>
        public static bool IsVectorArea(MarkupModel markup)
        {
            return markup != null && markup.Points.Count >= 3 && markup.IsAreaMarkup;
        }

        /// <summary>
        /// Applies a boolean operation to two area markups and returns new PolygonArea markups, one
        /// for each separate piece. The inputs are not modified. Lower and upper set the operand
        /// order, which matters only for the two exclude operations.
        /// </summary>
        public static List<MarkupModel> CombineAreas(
            MarkupModel lower,
            MarkupModel upper,
            AreaBooleanOperation operation,
            MarkupModel template)
        {
            var lowerGeometry = AreaGeometryHelper.CreateAreaGeometry(lower);
            var upperGeometry = AreaGeometryHelper.CreateAreaGeometry(upper);
            Geometry result = null;

            switch (operation)
            {
                case AreaBooleanOperation.Union:
                    result = AreaGeometryHelper.Combine(lowerGeometry, upperGeometry, GeometryCombineMode.Union);
                    break;
                case AreaBooleanOperation.Intersect:
                    result = AreaGeometryHelper.Combine(lowerGeometry, upperGeometry, GeometryCombineMode.Intersect);
                    break;
                case AreaBooleanOperation.ExcludeUpperFromLower:
                    result = AreaGeometryHelper.Combine(lowerGeometry, upperGeometry, GeometryCombineMode.Exclude);
                    break;
                case AreaBooleanOperation.ExcludeLowerFromUpper:
                    result = AreaGeometryHelper.Combine(upperGeometry, lowerGeometry, GeometryCombineMode.Exclude);
                    break;
                case AreaBooleanOperation.Xor:
                    result = AreaGeometryHelper.Combine(lowerGeometry, upperGeometry, GeometryCombineMode.Xor);
                    break;
            }

            var outputs = new List<MarkupModel>();
            // A null result, which also covers an unhandled operation value, or an area of 0.01 or
            // less counts as empty. In that case no markup is produced.
            if (result == null || AreaGeometryHelper.GetArea(result) <= 0.01)
            {
                return outputs;
            }

            // Properties come from the given template, or from the upper shape when none is given.
            // ResolveCombineTemplate chooses the usual template.
            var sourceTemplate = template ?? upper;
            foreach (var piece in BuildAreaPieces(result))
            {
                var markup = CreatePieceMarkup(piece, sourceTemplate);
                outputs.Add(markup);
            }

            return outputs;
        }

        /// <summary>
        /// Cuts a closed polygon out of the visible markups on one page. The markups are changed in
        /// place, and what happened is reported in the result. This method never removes
        /// FullyCovered markups and never inserts Added clones into the list.
        /// </summary>
        public static AreaCutResult CutAreas(
            IList<MarkupModel> markups,
            int pageNumber,
            IList<PdfPointModel> cut)
        {
            var result = new AreaCutResult();
            var cutGeometry = AreaGeometryHelper.CreateClosedGeometry(cut);
            if (cutGeometry == null || markups == null)
            {
                return result;
            }

            // Series markups gain the cut as a hole only when they fully contain it. A partial
            // overlap leaves a series unchanged. ToList takes a snapshot before the markups are
            // changed.
            foreach (var series in markups.Where(x =>
                x.Type == MarkupType.Series &&
                x.IsVisible &&
                x.PageNumber == pageNumber &&
                x.Points.Count >= 3).ToList())
            {
                var seriesGeometry = AreaGeometryHelper.CreateClosedGeometry(series.Points);
                if (seriesGeometry != null && seriesGeometry.FillContainsWithDetail(cutGeometry) == IntersectionDetail.FullyContains)
                {
                    // Existing holes are copied into a new list, so the previous Holes list
                    // instance is never modified.
                    var holes = series.Holes != null ? series.Holes.Select(x => x.Clone()).ToList() : new List<AreaHoleModel>();
                    holes.Add(new AreaHoleModel { Points = cut.Select(x => x.Clone()).ToList() });
                    series.Holes = holes;
                    result.Changed.Add(series);
                }
            }

            foreach (var area in markups.Where(x =>
                x.Type == MarkupType.PolygonArea &&
                x.IsVisible &&
                x.PageNumber == pageNumber).ToList())
            {
                var areaGeometry = AreaGeometryHelper.CreateAreaGeometry(area);
                // Empty means the cut does not touch this area, so the area is skipped.
                if (areaGeometry == null || areaGeometry.FillContainsWithDetail(cutGeometry) == IntersectionDetail.Empty)
                {
                    continue;
                }

                var difference = AreaGeometryHelper.Combine(areaGeometry, cutGeometry, GeometryCombineMode.Exclude);
                // Little or nothing is left after subtracting the cut. The area goes into
                // FullyCovered and keeps its old geometry.
                if (difference == null || AreaGeometryHelper.GetArea(difference) <= 0.01)
                {
                    result.FullyCovered.Add(area);
                    continue;
                }

                var pieces = BuildAreaPieces(difference);
                if (pieces.Count == 0)
                {
                    continue;
                }

                // The first piece replaces the original outline and holes. Holes is set to null
                // when there are none, which matches CreatePieceMarkup.
                area.Holes = pieces[0].Holes.Count > 0 ? pieces[0].Holes : null;
                area.Points = new System.Collections.ObjectModel.ObservableCollection<PdfPointModel>(pieces[0].Outer);
                result.Changed.Add(area);

                foreach (var extra in pieces.Skip(1))
                {
                    // Each extra piece appears when the cut splits the area. It is cloned from the
                    // already-updated area, then given its own outline and holes. The pair is
                    // stored with the original first, so it can be placed next to it.
                    var clone = Clone(area);
                    clone.Holes = extra.Holes.Count > 0 ? extra.Holes : null;
                    clone.Points = new System.Collections.ObjectModel.ObservableCollection<PdfPointModel>(extra.Outer);
                    result.Added.Add(new KeyValuePair<MarkupModel, MarkupModel>(area, clone));
                }
            }

            return result;
        }

        /// <summary>
        /// Moves hole vertices along with the outline so the holes stay aligned. A null markup is
        /// ignored.
        /// </summary>
        public static void Translate(MarkupModel markup, double deltaX, double deltaY)
        {
            if (markup == null)
            {
                return;
            }

            if (markup.HasHoles)
            {
                foreach (var hole in markup.Holes)
                {
                    GeometryHelper.Translate(hole.Points, deltaX, deltaY);
                }
            }

            GeometryHelper.Translate(markup.Points, deltaX, deltaY);
        }

        /// <summary>
        /// One outer ring plus the holes that belong to it. Holes is created in the constructor and
        /// never replaced, so it is never null.
        /// </summary>
        public sealed class AreaPiece
        {
            public AreaPiece()
            {
                Holes = new List<AreaHoleModel>();
            }

            public IList<PdfPointModel> Outer { get; set; }
            public List<AreaHoleModel> Holes { get; private set; }
        }

        /// <summary>
        /// Sorts contours by nesting depth. Even depths (0, 2, …) are outer boundaries, and odd
        /// depths are holes. Example: an outline (0) holds a hole (1), which holds an island (2).
        /// The result is two pieces, and only the first has a hole. Outer points are used as
        /// extracted, while hole points are cloned.
        /// </summary>
        public static List<AreaPiece> BuildAreaPieces(Geometry geometry)
        {
            var contours = AreaGeometryHelper.ExtractContours(geometry);
            var pieces = contours
                .Where(x => x.NestingDepth % 2 == 0)
                .Select(x => new
                {
                    Contour = x,
                    Piece = new AreaPiece { Outer = x.Points }
                })
                .ToList();

            foreach (var hole in contours.Where(x => x.NestingDepth % 2 != 0))
            {
                // A hole belongs to an outer contour one level shallower that contains the hole's
                // interior point. When several match, the smallest by area is taken as the
                // tightest fit. A hole with no match is dropped.
                var parent = pieces
                    .Where(x =>
                        x.Contour.NestingDepth == hole.NestingDepth - 1 &&
                        GeometryHelper.IsPointInPolygon(x.Contour.Points, hole.InteriorPoint))
                    .OrderBy(x => GeometryHelper.PolygonArea(x.Contour.Points))
                    .FirstOrDefault();

                if (parent != null)
                {
                    parent.Piece.Holes.Add(new AreaHoleModel
                    {
                        Points = hole.Points.Select(x => x.Clone()).ToList()
                    });
                }
            }

            return pieces.Select(x => x.Piece).ToList();
        }

        /// <summary>
        /// Chooses which markup's properties the combined pieces inherit. An exclusion keeps the
        /// shape being cut from: lower for ExcludeUpperFromLower and upper for
        /// ExcludeLowerFromUpper. For the other operations, the primary selection is used if it is
        /// exactly one of the two by reference. Otherwise upper is used.
        /// </summary>
        public static MarkupModel ResolveCombineTemplate(
            MarkupModel lower,
            MarkupModel upper,
            AreaBooleanOperation operation,
            MarkupModel primarySelection)
        {
            if (operation == AreaBooleanOperation.ExcludeUpperFromLower)
            {
                return lower;
            }

            if (operation == AreaBooleanOperation.ExcludeLowerFromUpper)
            {
                return upper;
            }

            if (primarySelection == null || !ReferenceEquals(primarySelection, lower) && !ReferenceEquals(primarySelection, upper))
            {
                return upper;
            }

            return primarySelection;
        }

        /// <summary>
        /// Deletes a page with its markups and calibrations, then shifts everything after it down
        /// by one. Example: removing page 2 of 4 moves items on pages 3 and 4 to pages 2 and 3.
        /// Page numbers are then reset from list position, so Pages must already be in page order.
        /// </summary>
        public static void RemovePage(QuantitiesDocumentModel document, int removedPageNumber)
        {
            // The matches are collected first, so the collection is not changed while it is being
            // enumerated.
            var removed = document.Markups.Where(x => x.PageNumber == removedPageNumber).ToList();
            foreach (var markup in removed)
            {
                document.Markups.Remove(markup);
            }

            var calibrations = document.Calibrations.Where(x => x.PageNumber == removedPageNumber).ToList();
            foreach (var calibration in calibrations)
            {
                document.Calibrations.Remove(calibration);
            }

            var page = document.FindPage(removedPageNumber);
            if (page != null)
            {
                document.Pages.Remove(page);
            }

            foreach (var markup in document.Markups.Where(x => x.PageNumber > removedPageNumber))
            {
                markup.PageNumber--;
            }

            foreach (var calibration in document.Calibrations.Where(x => x.PageNumber > removedPageNumber))
            {
                calibration.PageNumber--;
            }

            Renumber(document.Pages);
        }

        /// <summary>
        /// orderedPageNumbers lists the current page numbers in their new order. Each maps to its
        /// new 1-based position: [3,1,2] sends page 3 to 1, page 1 to 2 and page 2 to 3. The first
        /// check rejects a wrong count. The second rejects duplicates and pages that are missing
        /// from the list.
        /// </summary>
        public static void ReorderPages(QuantitiesDocumentModel document, IList<int> orderedPageNumbers)
        {
            if (orderedPageNumbers == null || orderedPageNumbers.Count != document.Pages.Count)
            {
                throw new ArgumentException("Новият ред трябва да съдържа всички страници.", nameof(orderedPageNumbers));
            }

            var map = new Dictionary<int, int>();
            for (var index = 0; index < orderedPageNumbers.Count; index++)
            {
                map[orderedPageNumbers[index]] = index + 1;
            }

            if (map.Count != document.Pages.Count || document.Pages.Any(x => !map.ContainsKey(x.PageNumber)))
            {
                throw new ArgumentException("Новият ред трябва да съдържа всяка страница по веднъж.", nameof(orderedPageNumbers));
            }

            // Sorting happens before Renumber, because the map is keyed by the page numbers the
            // pages still carry. Markups and calibrations whose page is not in the map keep their
            // number.
            var ordered = document.Pages.OrderBy(x => map[x.PageNumber]).ToList();
            foreach (var markup in document.Markups)
            {
                if (map.ContainsKey(markup.PageNumber))
                {
                    markup.PageNumber = map[markup.PageNumber];
                }
            }

            foreach (var calibration in document.Calibrations)
            {
                if (map.ContainsKey(calibration.PageNumber))
                {
                    calibration.PageNumber = map[calibration.PageNumber];
                }
            }

            // The existing collection is cleared and refilled instead of replaced, so the same
            // instance is kept. Renumber must run last so PageNumber matches the new positions.
            document.Pages.Clear();
            foreach (var page in ordered)
            {
                document.Pages.Add(page);
            }

            Renumber(document.Pages);
        }

        /// <summary>
        /// Sets each page's number to its 1-based position in the list.
        /// </summary>
        public static void Renumber(IList<QuantityPageModel> pages)
        {
            for (var index = 0; index < pages.Count; index++)
            {
                pages[index].PageNumber = index + 1;
            }
        }

        /// <summary>
        /// Copies only the four steel properties onto the target. CreatePieceMarkup uses it to
        /// carry them onto new pieces.
        /// </summary>
        public static void CopySteel(MarkupModel source, MarkupModel target)
        {
            target.Profile = source.Profile;
            target.Grade = source.Grade;
            target.Mark = source.Mark;
            target.Density = source.Density;
        }

        /// <summary>
        /// Creates a PolygonArea on the template's page from a piece's outer ring and copies the
        /// descriptive properties. Unlike Clone, it does not carry over Layer, Text, RebarShapes,
        /// Step or Direction.
        /// </summary>
        private static MarkupModel CreatePieceMarkup(AreaPiece piece, MarkupModel template)
        {
            var markup = TakeoffEngine.CreateMarkup(MarkupType.PolygonArea, template.PageNumber, piece.Outer);
            markup.Subject = template.Subject;
            markup.Space = template.Space;
            markup.DrawingName = template.DrawingName;
            markup.Unit = template.Unit;
            markup.UnitPrice = template.UnitPrice;
            markup.Notes = template.Notes;
            markup.Height = template.Height;
            markup.Width = template.Width;
            markup.Material = template.Material;
            CopySteel(template, markup);
            markup.Slope = template.Slope == null ? null : template.Slope.Clone();
            markup.IsVisible = template.IsVisible;
            markup.ToolTemplateId = template.ToolTemplateId;
            markup.Style = template.Style.Clone();
            // The piece's hole list is assigned directly, not copied. Its point lists were already
            // cloned in BuildAreaPieces.
            markup.Holes = piece.Holes.Count > 0 ? piece.Holes : null;
            CopyCustomValues(template, markup);
            return markup;
        }

        /// <summary>
        /// Appends new entries with the same column key and value. Existing target entries are
        /// kept, so copying twice leaves duplicates.
        /// </summary>
        private static void CopyCustomValues(MarkupModel source, MarkupModel target)
        {
            foreach (var value in source.CustomValues)
            {
                target.CustomValues.Add(new MarkupCustomValueModel
                {
                    ColumnKey = value.ColumnKey,
                    Value = value.Value
                });
            }
        }
    }
}
