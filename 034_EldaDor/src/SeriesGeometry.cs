/*
 * Lays out evenly spaced members over a field markup. The first outline edge sets the chain
 * direction, and positions step along it or across it every markup.Step real units, converted to
 * page units through scale (real units per page unit). At each position a straight line is cut
 * against the outer ring and every hole, and each pair of sorted crossings becomes one member, so
 * holes split members. FieldArea returns the field's area minus its holes, converted to real units
 * and multiplied by the slope factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaDor {
	public sealed class SeriesMember {
		public PdfPointModel Start { get; set; }
		public PdfPointModel End { get; set; }
		public double Length { get; set; }
	}

	public static class SeriesGeometry {
		public const int MaxPositions = 5000;

		public static List<SeriesMember> BuildMembers(MarkupModel markup, double scale) {
			var result = new List<SeriesMember>();
			// Nothing is built for fewer than three points, or for a scale or step that is zero or
			// negative.
			if (markup == null || markup.Points.Count < 3 || scale <= 0 || markup.Step <= 0) {
				return result;
			}

			var p0 = markup.Points[0];
			var p1 = markup.Points[1];
			double dx = p1.X - p0.X;
			double dy = p1.Y - p0.Y;
			double chainLength = GeometryHelper.Distance(p0, p1);
			if (chainLength <= 1e-9) {
				return result;
			}

			// Unit vector of the first edge; along is the same vector turned 90 degrees.
			double chainX = dx / chainLength;
			double chainY = dy / chainLength;
			double alongX = -chainY;
			double alongY = chainX;

			double slopeFactor = markup.CanHaveSlope ? Math.Max(1d, markup.SlopeFactor) : 1d;
			bool isAcross = markup.Direction == SeriesDirection.Across;

			// Positions step in the cycle direction, and members lie along acrossProjection, which
			// is perpendicular to it. Across steps along the chain, while Along steps
			// perpendicular to it.
			double cycleX = isAcross ? chainX : alongX;
			double cycleY = isAcross ? chainY : alongY;
			double acrossProjectionX = isAcross ? alongX : chainX;
			double acrossProjectionY = isAcross ? alongY : chainY;
			double axialScale = isAcross ? 1d : slopeFactor;

			// For Along, plan spacing is divided by the slope factor. For example, a Step of 600
			// with scale 10 and slope factor 1.2 gives 600 / 10 / 1.2 = 50 page units.
			double alongStep = markup.Step / scale / axialScale;
			// Half the member width is inset from both ends of the range, so the outermost members
			// fit inside it.
			double across = Math.Max(markup.Width, 0) / 2 / scale / axialScale;

			var contours = new List<IList<PdfPointModel>> { markup.Points };
			if (markup.HasHoles) {
				contours.AddRange(markup.Holes
					.Where(x => x.Points != null && x.Points.Count >= 3)
					.Select(x => x.Points));
			}

			var polygonPoints = contours.SelectMany(x => x).ToList();

			double polyMin = polygonPoints.Min(p => p.X * cycleX + p.Y * cycleY);
			double polyMax = polygonPoints.Max(p => p.X * cycleX + p.Y * cycleY);
			// The minimum inset of a millionth of the span keeps the first and last positions off
			// the extreme vertices, where a cut would only touch a corner.
			across = Math.Max(across, (polyMax - polyMin) * 1e-6);
			double startAlong = polyMin + across;
			double endAlong = polyMax - across;

			var alongPositions = new List<double>();
			// When the range is too narrow for two positions, a single member is placed at the
			// middle.
			if (endAlong <= startAlong + 1e-9) {
				alongPositions.Add((polyMin + polyMax) / 2);
			}
			else {
				double totalLength = endAlong - startAlong;
				// The 1e-6 keeps an exact multiple from rounding up. A span of 100 with step 50
				// gives 2 segments and positions at 0, 50 and 100. A span of 110 gives 3 segments
				// and positions at 0, 50, 100 and 110. More than MaxPositions returns an empty
				// list.
				int segmentCount = (int)Math.Ceiling(totalLength / alongStep - 1e-6);
				if (segmentCount + 1 > MaxPositions) {
					return result;
				}

				for (int i = 0; i < segmentCount; i++) {
					alongPositions.Add(startAlong + i * alongStep);
				}
				// The end is always added, so the last gap may be shorter than the step.
				alongPositions.Add(endAlong);
			}

			// With Across, members run in the direction that the slope factor applies to, so their
			// lengths are scaled by it.
			double lengthScale = isAcross ? slopeFactor : 1d;

			foreach (double a in alongPositions) {
				var intersections = new List<double>();
				foreach (var contour in contours) {
					for (int i = 0; i < contour.Count; i++) {
						PdfPointModel p1Local = contour[i];
						PdfPointModel p2 = contour[(i + 1) % contour.Count];
						double t1 = p1Local.X * cycleX + p1Local.Y * cycleY;
						double t2 = p2.X * cycleX + p2.Y * cycleY;
						// The half-open test counts a vertex lying on the line only once, which
						// keeps the crossings paired. An edge parallel to the line never passes,
						// so the fraction never divides by zero.
						if (!((t1 <= a && a < t2) || (t2 <= a && a < t1))) {
							continue;
						}

						double fraction = (a - t1) / (t2 - t1);
						double intersectionX = p1Local.X + (p2.X - p1Local.X) * fraction;
						double intersectionY = p1Local.Y + (p2.Y - p1Local.Y) * fraction;
						// Only the coordinate along the member direction is kept; since the two
						// directions are perpendicular unit vectors, the point is rebuilt from (a,
						// b) below.
						intersections.Add(intersectionX * acrossProjectionX + intersectionY * acrossProjectionY);
					}
				}

				intersections.Sort();
				// Sorted crossings pair up into inside stretches. An outer ring at 0 and 100 with
				// a hole at 40..60 gives crossings 0, 40, 60, 100, so members run 0 to 40 and 60
				// to 100.
				for (int i = 0; i + 1 < intersections.Count; i += 2) {
					double b0 = intersections[i];
					double b1 = intersections[i + 1];
					if (b1 - b0 <= 1e-9) {
						continue;
					}

					result.Add(new SeriesMember {
						Start = new PdfPointModel(cycleX * a + acrossProjectionX * b0, cycleY * a + acrossProjectionY * b0),
						End = new PdfPointModel(cycleX * a + acrossProjectionX * b1, cycleY * a + acrossProjectionY * b1),
						Length = (b1 - b0) * scale * lengthScale
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Outer area minus hole areas, floored at 0, then times scale squared and the slope
		/// factor. For example, 100 page units squared with scale 0.1 and slope factor 1.2 gives
		/// 1.2.
		/// </summary>
		public static double FieldArea(MarkupModel markup, double scale) {
			if (markup == null || markup.Points.Count < 3 || scale <= 0) {
				return 0d;
			}

			double area = GeometryHelper.PolygonArea(markup.Points);
			if (markup.HasHoles) {
				area -= markup.Holes
					.Where(x => x.Points != null && x.Points.Count >= 3)
					.Sum(x => GeometryHelper.PolygonArea(x.Points));
			}

			// Unlike BuildMembers, the slope factor is used as stored, without a floor of 1.
			double axialScale = markup.CanHaveSlope ? markup.SlopeFactor : 1d;
			return Math.Max(0d, area) * scale * scale * axialScale;
		}
	}
}
