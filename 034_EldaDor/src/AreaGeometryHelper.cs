/*
 * Turns the point lists of area markups into WPF path geometries, adding holes as extra figures
 * under even-odd fill. It also clips each markup by the area markups above it on the page, where
 * later list entries count as on top. GetVisibleAreaGeometry clips one markup by every later
 * entry. BuildVisibleAreaGeometries walks the page list from the end, keeping a running union of
 * what is already covered. Area and perimeter are read from the result, and ExtractContours
 * flattens a geometry back into point rings ranked so that outer boundaries come before the
 * contours inside them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EldaDor {
	public sealed class AreaContourModel {
		public IList<PdfPointModel> Points { get; set; }
		public int NestingDepth { get; set; }
		public PdfPointModel InteriorPoint { get; set; }
	}

	public static class AreaGeometryHelper {
		/// <summary>
		/// Flattening tolerance in page units, used when Combine has produced curves or complex
		/// outlines; a smaller value gives more points.
		/// </summary>
		private const double FlattenTolerance = 0.25;
		/// <summary>
		/// How far inward from an edge midpoint to probe for a point that lies inside a contour.
		/// </summary>
		private const double InteriorProbeDistance = 0.5;

		/// <summary>
		/// Needs at least three points and returns null otherwise. The first point becomes
		/// StartPoint and the rest form one polyline; IsClosed supplies the closing edge, so the
		/// last point need not repeat the first.
		/// </summary>
		public static Geometry CreateClosedGeometry(IList<PdfPointModel> points) {
			if (points == null || points.Count < 3) {
				return null;
			}
			var figure = new PathFigure {
				StartPoint = ToPoint(points[0]),
				IsClosed = true,
				IsFilled = true
			};
			var polyline = new PolyLineSegment { IsStroked = true };
			foreach (var point in points.Skip(1)) {
				polyline.Points.Add(ToPoint(point));
			}
			figure.Segments.Add(polyline);

			// EvenOdd leaves unfilled any region covered by an even number of figures, which is
			// what turns the hole figures added later into gaps.
			return new PathGeometry {
				FillRule = FillRule.EvenOdd,
				Figures = { figure }
			};
		}

		public static Geometry CreateAreaGeometry(MarkupModel markup) {
			if (markup == null) {
				return null;
			}
			var geometry = CreateClosedGeometry(markup.Points) as PathGeometry;
			if (geometry == null || !markup.HasHoles) {
				return geometry;
			}
			foreach (var hole in markup.Holes) {
				var holeGeometry = CreateClosedGeometry(hole.Points) as PathGeometry;
				if (holeGeometry != null) {
					// Only the hole's single figure is moved into the outer path; holes with fewer
					// than three points are skipped.
					geometry.Figures.Add(holeGeometry.Figures[0]);
				}
			}
			return geometry;
		}

		/// <summary>
		/// Returns null for a markup that is not an area markup. Returns the unclipped shape when
		/// the markup is not in the list by reference. Only visible area markups later in the list
		/// and on the same page cut it.
		/// </summary>
		public static Geometry GetVisibleAreaGeometry(MarkupModel markup, IList<MarkupModel> markups) {
			if (markup == null || markups == null || !markup.IsAreaMarkup) {
				return null;
			}
			var result = CreateAreaGeometry(markup);
			if (result == null) {
				return null;
			}
			var index = IndexOf(markups, markup);
			if (index < 0) {
				return result;
			}
			// For example, the markup at index 2 of a five-item list is clipped by entries 3 and
			// 4.
			for (var i = index + 1; i < markups.Count; i++) {
				var upper = markups[i];
				if (!upper.IsVisible || !upper.IsAreaMarkup || upper.PageNumber != markup.PageNumber) {
					continue;
				}
				var upperGeometry = CreateAreaGeometry(upper);
				if (upperGeometry != null) {
					result = Geometry.Combine(result, upperGeometry, GeometryCombineMode.Exclude, Transform.Identity);
				}
			}
			return result;
		}

		/// <summary>
		/// A one-pass version of GetVisibleAreaGeometry for a whole list. Each markup keeps its
		/// shape minus the union of the shapes after it. Entries are keyed by markup Id. Hidden
		/// markups, non-area markups and markups with no shape get no entry. No page check is made
		/// here.
		/// </summary>
		public static Dictionary<System.Guid, Geometry> BuildVisibleAreaGeometries(IList<MarkupModel> pageMarkups) {
			var result = new Dictionary<System.Guid, Geometry>();
			Geometry occupied = null;
			for (var i = pageMarkups.Count - 1; i >= 0; i--) {
				var markup = pageMarkups[i];
				if (!markup.IsAreaMarkup || !markup.IsVisible) {
					continue;
				}
				var geometry = CreateAreaGeometry(markup);
				if (geometry == null) {
					continue;
				}
				// With markups A, B, C in that order: C stays whole, B becomes B minus C, and A
				// becomes A minus the union of B and C.
				result[markup.Id] = occupied == null ? geometry : Combine(geometry, occupied, GeometryCombineMode.Exclude);
				// The union is grown only after the exclusion; otherwise the markup would subtract
				// itself.
				occupied = occupied == null ? geometry : Combine(occupied, geometry, GeometryCombineMode.Union);
			}
			return result;
		}

		public static double GetArea(Geometry geometry) {
			// WPF computes the filled area, so even-odd holes are not counted.
			return geometry == null ? 0d : geometry.GetArea();
		}

		public static double GetPerimeter(Geometry geometry) {
			if (geometry == null) {
				return 0d;
			}
			// Curves and combined outlines become straight-line figures first so their lengths can
			// be summed; the boundary of every hole adds to the total.
			var flattened = geometry.GetFlattenedPathGeometry(FlattenTolerance, ToleranceType.Absolute);
			double perimeter = 0d;
			foreach (var figure in flattened.Figures) {
				var points = ExtractContourPoints(figure);
				if (points.Count < 2) {
					continue;
				}
				perimeter += GeometryHelper.PolylineLength(points);
				// Closed figures get the edge from the last point back to the first.
				// ExtractContourPoints has already dropped a repeated end point, so that edge is
				// not counted twice.
				if (figure.IsClosed && points.Count > 2) {
					perimeter += GeometryHelper.Distance(points[points.Count - 1], points[0]);
				}
			}
			return perimeter;
		}

		/// <summary>
		/// A null operand makes the other be returned unchanged, whatever the mode.
		/// </summary>
		public static Geometry Combine(Geometry first, Geometry second, GeometryCombineMode mode) {
			if (first == null) {
				return second;
			}
			if (second == null) {
				return first;
			}
			return Geometry.Combine(first, second, mode, Transform.Identity);
		}

		/// <summary>
		/// Throws on null. Flattened figures with fewer than three points are dropped.
		/// </summary>
		public static IList<AreaContourModel> ExtractContours(Geometry geometry) {
			if (geometry == null) {
				throw new System.ArgumentNullException(nameof(geometry));
			}
			var flattened = geometry.GetFlattenedPathGeometry(FlattenTolerance, ToleranceType.Absolute);
			var contours = new List<IList<PdfPointModel>>();
			foreach (var figure in flattened.Figures) {
				var points = ExtractContourPoints(figure);
				if (points.Count >= 3) {
					contours.Add(points);
				}
			}

			var results = new List<AreaContourModel>(contours.Count);
			foreach (var contour in contours) {
				var testPoint = CreateInteriorTestPoint(contour);
				var sameContour = contour;
				// Nesting depth is the number of other contours that contain this contour's
				// interior test point. For example, an outer ring is 0, a hole in it is 1, and an
				// island inside that hole is 2.
				var nestingDepth = contours.Count(other => other != sameContour && GeometryHelper.IsPointInPolygon(other, testPoint));
				results.Add(new AreaContourModel {
					Points = contour,
					NestingDepth = nestingDepth,
					InteriorPoint = testPoint
				});
			}
			// Shallower contours come first; among contours of equal depth, larger areas come
			// first.
			return results
				.OrderBy(x => x.NestingDepth)
				.ThenByDescending(x => GeometryHelper.PolygonArea(x.Points))
				.ToList();
		}

		/// <summary>
		/// Collects the start point and the segment points of a flattened figure. A final point
		/// within 1e-3 of the start is removed, so each ring lists each corner once.
		/// </summary>
		private static IList<PdfPointModel> ExtractContourPoints(PathFigure figure) {
			var result = new List<PdfPointModel> { FromPoint(figure.StartPoint) };
			foreach (var segment in figure.Segments.OfType<PolyLineSegment>()) {
				result.AddRange(segment.Points.Select(point => FromPoint(point)));
			}
			foreach (var segment in figure.Segments.OfType<LineSegment>()) {
				result.Add(FromPoint(segment.Point));
			}
			if (result.Count > 1 && GeometryHelper.Distance(result[0], result[result.Count - 1]) <= 1e-3) {
				result.RemoveAt(result.Count - 1);
			}
			return result;
		}

		/// <summary>
		/// For each non-zero edge, probes a point InteriorProbeDistance from the edge midpoint on
		/// the interior side; the first probe that lands inside wins. The normal (-dy, dx) is the
		/// interior side when the signed area is positive, so it is flipped for negative area. For
		/// the square (0,0),(10,0),(10,10),(0,10), the signed area is +100 and the first edge gives
		/// the probe (5, 0.5), which is inside.
		/// </summary>
		private static PdfPointModel CreateInteriorTestPoint(IList<PdfPointModel> contour) {
			var signedArea = GeometryHelper.SignedPolygonArea(contour);
			for (var i = 0; i < contour.Count; i++) {
				var start = contour[i];
				var end = contour[(i + 1) % contour.Count];
				var length = GeometryHelper.Distance(start, end);
				if (length <= double.Epsilon) {
					continue;
				}
				var midpointX = (start.X + end.X) / 2;
				var midpointY = (start.Y + end.Y) / 2;
				var normalX = -(end.Y - start.Y) / length;
				var normalY = (end.X - start.X) / length;
				if (signedArea < 0) {
					normalX = -normalX;
					normalY = -normalY;
				}
				var candidate = new PdfPointModel(
					midpointX + normalX * InteriorProbeDistance,
					midpointY + normalY * InteriorProbeDistance);
				if (GeometryHelper.IsPointInPolygon(contour, candidate)) {
					return candidate;
				}
			}
			// The centroid is used when every probe misses, such as for slivers thinner than the
			// probe distance.
			return GeometryHelper.GetCentroid(contour);
		}

		/// <summary>
		/// Matches by reference and returns the first match, so an equal but distinct markup is not
		/// found.
		/// </summary>
		private static int IndexOf(IList<MarkupModel> markups, MarkupModel markup) {
			for (var i = 0; i < markups.Count; i++) {
				if (ReferenceEquals(markups[i], markup)) {
					return i;
				}
			}
			return -1;
		}

		private static Point ToPoint(PdfPointModel point) {
			return new Point(point.X, point.Y);
		}

		private static PdfPointModel FromPoint(Point point) {
			return new PdfPointModel(point.X, point.Y);
		}
	}
}
