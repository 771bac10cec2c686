/*
 * Planar math on lists of PdfPointModel: distances, polyline length, polygon area and orientation,
 * centroid, even-odd point containment, and nearest distance to segments. Polygons are treated as
 * closed, with the edge from the last point back to the first implied rather than repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaDor {
	public static class GeometryHelper {
		public static double Distance(PdfPointModel first, PdfPointModel second) {
			double dx = second.X - first.X;
			double dy = second.Y - first.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static double PolylineLength(IList<PdfPointModel> points) {
			if (points == null || points.Count < 2) {
				return 0;
			}

			double length = 0;
			for (int i = 1; i < points.Count; i++) {
				length += Distance(points[i - 1], points[i]);
			}
			return length;
		}

		public static double PolygonArea(IList<PdfPointModel> points) {
			return Math.Abs(SignedPolygonArea(points));
		}

		/// <summary>
		/// Shoelace formula, whose sign gives the winding direction. For (0,0),(1,0),(1,1),(0,1)
		/// the terms are 0, 1, 1 and 0, giving 2/2 = 1. Fewer than three points give 0.
		/// </summary>
		public static double SignedPolygonArea(IList<PdfPointModel> points) {
			if (points == null || points.Count < 3) {
				return 0;
			}

			double sum = 0;
			for (int i = 0; i < points.Count; i++) {
				var p1 = points[i];
				var p2 = points[(i + 1) % points.Count];
				sum += p1.X * p2.Y - p2.X * p1.Y;
			}

			return sum / 2;
		}
		/// <summary>
		/// An empty or null list gives a default point, and a single point gives a copy of it.
		/// </summary>
		public static PdfPointModel GetCentroid(IList<PdfPointModel> points) {
			if (points == null || points.Count == 0) {
				return new PdfPointModel();
			}

			if (points.Count == 1) {
				return points[0].Clone();
			}

			double signedArea = 0;
			double centroidX = 0;
			double centroidY = 0;

			for (int i = 0; i < points.Count; i++) {
				var p1 = points[i];
				var p2 = points[(i + 1) % points.Count];

				double part = p1.X * p2.Y - p2.X * p1.Y;
				signedArea += part;
				centroidX += (p1.X + p2.X) * part;
				centroidY += (p1.Y + p2.Y) * part;
			}

			// Near-zero area, as with collinear points, would divide by almost zero, so the plain
			// mean of the vertices is used instead.
			if (Math.Abs(signedArea) < 0.0001) {
				return new PdfPointModel(points.Average(x => x.X), points.Average(x => x.Y));
			}

			// The sign of the area appears in both the sums and the divisor, so winding direction
			// does not change the result.
			signedArea *= 0.5;
			centroidX /= (6 * signedArea);
			centroidY /= (6 * signedArea);

			return new PdfPointModel(centroidX, centroidY);
		}

		/// <summary>
		/// Ray casting: toggles once for each edge that crosses a horizontal ray running to the
		/// right of the point, so an odd count means inside. A point lying exactly on an edge may
		/// be reported either way.
		/// </summary>
		public static bool IsPointInPolygon(IList<PdfPointModel> polygon, PdfPointModel point) {
			if (polygon == null || polygon.Count < 3) {
				return false;
			}

			bool inside = false;
			int j = polygon.Count - 1;
			for (int i = 0; i < polygon.Count; i++) {
				var pi = polygon[i];
				var pj = polygon[j];
				// The Y comparison is half-open, so a vertex lying on the ray is counted for only
				// one of its two edges.
				bool intersects = (pi.Y > point.Y) != (pj.Y > point.Y) &&
								  point.X < (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y + double.Epsilon) + pi.X;
				if (intersects) {
					inside = !inside;
				}
				j = i;
			}
			return inside;
		}

		public static double DistanceToSegment(PdfPointModel point, PdfPointModel segmentStart, PdfPointModel segmentEnd) {
			double lengthSquared = Math.Pow(segmentEnd.X - segmentStart.X, 2) + Math.Pow(segmentEnd.Y - segmentStart.Y, 2);
			if (lengthSquared <= double.Epsilon) {
				return Distance(point, segmentStart);
			}

			// t is the projection of the point onto the segment as a fraction of its length.
			// Clamping t to 0..1 keeps the nearest point on the segment; for example, a point
			// beyond the end gives t > 1, which becomes 1 and so the distance to the end.
			double t = ((point.X - segmentStart.X) * (segmentEnd.X - segmentStart.X) +
						(point.Y - segmentStart.Y) * (segmentEnd.Y - segmentStart.Y)) / lengthSquared;

			t = Math.Max(0, Math.Min(1, t));

			var projection = new PdfPointModel(
				segmentStart.X + t * (segmentEnd.X - segmentStart.X),
				segmentStart.Y + t * (segmentEnd.Y - segmentStart.Y));

			return Distance(point, projection);
		}

		public static double DistanceToPolyline(IList<PdfPointModel> points, PdfPointModel point, bool closed) {
			if (points == null || points.Count == 0) {
				// Returns MaxValue for an empty list, so a Math.Min comparison ignores it.
				return double.MaxValue;
			}
			if (points.Count == 1) {
				return Distance(points[0], point);
			}

			var result = double.MaxValue;
			// The closed flag adds the edge from the last point back to the first.
			var count = closed ? points.Count : points.Count - 1;
			for (int i = 0; i < count; i++) {
				var start = points[i];
				var end = points[(i + 1) % points.Count];
				result = Math.Min(result, DistanceToSegment(point, start, end));
			}
			return result;
		}

		/// <summary>
		/// Moves the point objects in place, so every list holding these same objects sees the
		/// change.
		/// </summary>
		public static void Translate(IList<PdfPointModel> points, double deltaX, double deltaY) {
			if (points == null) {
				return;
			}
			foreach (var point in points) {
				point.X += deltaX;
				point.Y += deltaY;
			}
		}
	}
}
