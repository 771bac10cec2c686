/*
 * Turns a hatch pattern choice into vector geometry over a contour's bounding box and draws it
 * clipped to that contour. Draw measures the flattened contour and derives a scale factor k from
 * the caller's scale, raising k when the fill would need more than MaximumCells repeat cells.
 * Build then writes strokes into a lines path and small closed blobs into a dots path. Every case
 * is assembled from shared generators (Diagonals, Dashes, Waves, Cells, Dot), and all of them
 * start on First, so each grid sits on whole multiples of its step, not on the contour. NameOf and
 * All serve the editors and take no part in drawing.
 */
using PEActs;

namespace PEDetail
{
	/// <summary>
	/// Hatch patterns in the drawing language of construction details: lines,
	/// dashes and small round dots — a 1:50 detail is read on screen and on
	/// paper, never rendered as a picture.
	/// </summary>
	public static class DetailPatterns
	{
		/// <summary>
		/// Stroke width for the lines path; Screed also passes it as a dot radius. Dot radii
		/// throughout Build are given without k, so dots keep their size while their spacing grows
		/// with k.
		/// </summary>
		private const double LineWeight = 0.13;

		/// <summary>
		/// Cap on bounds area divided by the squared cell size; Draw raises k until a fill stays at
		/// or below it.
		/// </summary>
		private const double MaximumCells = 12000.0;

		/// <summary>
		/// Every real pattern, in the order the editor offers them.
		/// </summary>
		public static readonly DetailPattern[] All = new DetailPattern[]
		{
			DetailPattern.None,
			DetailPattern.Diagonal,
			DetailPattern.BackDiagonal,
			DetailPattern.Cross,
			DetailPattern.Horizontal,
			DetailPattern.Vertical,
			DetailPattern.Dots,
			DetailPattern.Concrete,
			DetailPattern.Insulation,
			DetailPattern.Wool,
			DetailPattern.Screed,
			DetailPattern.Foam,
			DetailPattern.Wood,
			DetailPattern.Earth,
			DetailPattern.Brick,
			DetailPattern.Gravel,
			DetailPattern.Sand,
			DetailPattern.Clay,
			DetailPattern.Rock,
			DetailPattern.Stone,
			DetailPattern.Aerated,
			DetailPattern.Hollow,
			DetailPattern.Glass,
			DetailPattern.Metal,
			DetailPattern.WoodEnd,
			DetailPattern.Plywood,
			DetailPattern.Osb,
			DetailPattern.Tile,
			DetailPattern.Asphalt,
			DetailPattern.Water,
			DetailPattern.Membrane,
			DetailPattern.Rubber
		};

		/// <summary>
		/// How a pattern is named, for the layer and material editors.
		/// </summary>
		public static string NameOf(DetailPattern pattern)
		{
			// Any value not listed, such as an integer cast to the enum, gets the same name as
			// None.
			switch (pattern)
			{
				case DetailPattern.None: return "Без шарка";
				case DetailPattern.Diagonal: return "Наклонени линии /";
				case DetailPattern.BackDiagonal: return "Наклонени линии \\";
				case DetailPattern.Cross: return "Кръстосани линии";
				case DetailPattern.Horizontal: return "Хоризонтални линии";
				case DetailPattern.Vertical: return "Вертикални линии";
				case DetailPattern.Dots: return "Точки";
				case DetailPattern.Concrete: return "Стоманобетон";
				case DetailPattern.Insulation: return "Топлоизолация (плочи)";
				case DetailPattern.Wool: return "Топлоизолация (вата)";
				case DetailPattern.Screed: return "Замазка, мазилка";
				case DetailPattern.Foam: return "Пяна";
				case DetailPattern.Wood: return "Дърво";
				case DetailPattern.Earth: return "Почва";
				case DetailPattern.Brick: return "Зидария";
				case DetailPattern.Gravel: return "Чакъл";
				case DetailPattern.Sand: return "Пясък";
				case DetailPattern.Clay: return "Глина";
				case DetailPattern.Rock: return "Скала";
				case DetailPattern.Stone: return "Каменна зидария";
				case DetailPattern.Aerated: return "Газобетон, лек бетон";
				case DetailPattern.Hollow: return "Керамични блокове";
				case DetailPattern.Glass: return "Стъкло";
				case DetailPattern.Metal: return "Метал (разрез)";
				case DetailPattern.WoodEnd: return "Дърво (напречен разрез)";
				case DetailPattern.Plywood: return "Шперплат, слоести плочи";
				case DetailPattern.Osb: return "OSB, плочи от частици";
				case DetailPattern.Tile: return "Плочки";
				case DetailPattern.Asphalt: return "Асфалт";
				case DetailPattern.Water: return "Вода";
				case DetailPattern.Membrane: return "Мембрана, геотекстил";
				case DetailPattern.Rubber: return "Гума, уплътнение";
				default: return "Без шарка";
			}
		}

		/// <summary>
		/// Draws one pattern over a closed contour, already clipped to it by the
		/// caller. Lines go into one path at the given color, dots into another —
		/// they differ only because small ellipses must be filled.
		/// </summary>
		public static void Draw(ISketchCanvas canvas, SketchPath contour, DetailPattern pattern, string color, double scale)
		{
			// None returns before any clip is pushed, so the canvas is left untouched.
			if (pattern == DetailPattern.None)
				return;

			// The box spans every point that Flatten yields across all figures of the contour.
			SketchBounds bounds = SketchBounds.Empty;
			foreach (System.Collections.Generic.List<SketchPoint> figure in contour.Flatten())
			{
				foreach (SketchPoint point in figure)
					bounds.Include(point);
			}

			// A box with no points, or with either side under 0.000001, has nothing to hatch.
			if (bounds.IsEmpty || (bounds.Width < 0.000001) || (bounds.Height < 0.000001))
				return;

			// A zero or negative scale is treated as 1.
			double k = (scale > 0.0) ? scale : 1.0;
			double step = DetailPatterns.CellOf(pattern) * k;
			// Example for Concrete (cell 2.6) at scale 1 over a 400 × 400 box: cells = 160000 /
			// 6.76 ≈ 23669, which is above 12000, so k grows by √(23669 / 12000) ≈ 1.40. The cell
			// becomes about 3.65 and the count comes back to about 12000.
			double cells = (bounds.Width * bounds.Height) / (step * step);
			if (cells > DetailPatterns.MaximumCells)
				k *= System.Math.Sqrt(cells / DetailPatterns.MaximumCells);

			// Build fills both paths completely before anything is drawn.
			SketchPath lines = new SketchPath();
			SketchPath dots = new SketchPath();
			DetailPatterns.Build(pattern, bounds, k, lines, dots);

			// Whatever escapes the contour by a line's width is cut off sharply —
			// exactly how it is laid out on the sheet.
			canvas.PushClip(contour);

			// An empty path is skipped, so a pattern with only lines or only dots makes a single
			// draw call.
			if (lines.Figures.Count > 0)
				canvas.DrawPath(lines, color, DetailPatterns.LineWeight, 0, null);

			if (dots.Figures.Count > 0)
				canvas.DrawPath(dots, null, 0.0, 0, color);

			// Pairs with PushClip above; both paths drawn in between are cut to the contour.
			canvas.PopClip();
		}

		/// <summary>
		/// Repeat size per pattern before k. Only Draw uses it, to estimate the cell count.
		/// Patterns not listed here, such as the plain line sets, Dots and Screed, count as 2.0.
		/// </summary>
		private static double CellOf(DetailPattern pattern)
		{
			switch (pattern)
			{
				case DetailPattern.Concrete: return 2.6;
				case DetailPattern.Insulation: return 3.0;
				case DetailPattern.Wool: return 3.0;
				case DetailPattern.Foam: return 1.6;
				case DetailPattern.Wood: return 1.6;
				case DetailPattern.Earth: return 6.0;
				case DetailPattern.Brick: return 4.0;
				case DetailPattern.Gravel: return 4.0;
				case DetailPattern.Sand: return 1.0;
				case DetailPattern.Clay: return 2.5;
				case DetailPattern.Rock: return 5.0;
				case DetailPattern.Stone: return 3.0;
				case DetailPattern.Aerated: return 5.0;
				case DetailPattern.Hollow: return 4.0;
				case DetailPattern.Glass: return 8.0;
				case DetailPattern.Metal: return 0.9;
				case DetailPattern.WoodEnd: return 9.0;
				case DetailPattern.Plywood: return 1.2;
				case DetailPattern.Osb: return 3.0;
				case DetailPattern.Tile: return 3.0;
				case DetailPattern.Asphalt: return 1.2;
				case DetailPattern.Water: return 3.0;
				case DetailPattern.Membrane: return 2.0;
				case DetailPattern.Rubber: return 1.2;
				default: return 2.0;
			}
		}

		private static void Build(DetailPattern pattern, SketchBounds bounds, double k, SketchPath lines, SketchPath dots)
		{
			// Every spacing is multiplied by k, so a larger k from Draw spreads the same motif
			// further apart. None has no case and adds nothing.
			switch (pattern)
			{
				case DetailPattern.Diagonal:
					DetailPatterns.Diagonals(lines, bounds, 2.0 * k, true, 0.0);
					break;

				case DetailPattern.BackDiagonal:
					DetailPatterns.Diagonals(lines, bounds, 2.0 * k, false, 0.0);
					break;

				case DetailPattern.Cross:
					DetailPatterns.Diagonals(lines, bounds, 2.0 * k, true, 0.0);
					DetailPatterns.Diagonals(lines, bounds, 2.0 * k, false, 0.0);
					break;

				case DetailPattern.Horizontal:
					// Rows begin at the multiple of 2k at or above Top, stop at the last one not
					// past Bottom, and span the full box width.
					for (double y = DetailPatterns.First(bounds.Top, 2.0 * k); y <= bounds.Bottom; y += 2.0 * k)
						lines.Begin(new SketchPoint(bounds.Left, y)).LineTo(new SketchPoint(bounds.Right, y));
					break;

				case DetailPattern.Vertical:
					for (double x = DetailPatterns.First(bounds.Left, 2.0 * k); x <= bounds.Right; x += 2.0 * k)
						lines.Begin(new SketchPoint(x, bounds.Top)).LineTo(new SketchPoint(x, bounds.Bottom));
					break;

				case DetailPattern.Dots:
					// Even rows place their dot 0.5k into the cell and odd rows 1.5k. A negative
					// odd row gives a remainder of −1, which also takes the 1.5k branch.
					DetailPatterns.Cells(bounds, 2.0 * k, delegate(double x, double y, long row, long column)
					{
						double offset = ((row % 2L) == 0L) ? 0.5 : 1.5;
						DetailPatterns.Dot(dots, new SketchPoint(x + (offset * k), y + (1.0 * k)), 0.17, 0.17);
					});
					break;

				case DetailPattern.Concrete:
					// Forward diagonals at 2.6k, plus one dot per cell whose height alternates
					// with column parity.
					DetailPatterns.Diagonals(lines, bounds, 2.6 * k, true, 0.0);
					DetailPatterns.Cells(bounds, 2.6 * k, delegate(double x, double y, long row, long column)
					{
						double offset = ((column % 2L) == 0L) ? 0.75 : 1.9;
						DetailPatterns.Dot(dots, new SketchPoint(x + (0.7 * k), y + (offset * k)), 0.15, 0.15);
					});
					break;

				case DetailPattern.Insulation:
					// Both diagonal directions at the same 3k spacing form a diamond lattice.
					DetailPatterns.Diagonals(lines, bounds, 3.0 * k, true, 0.0);
					DetailPatterns.Diagonals(lines, bounds, 3.0 * k, false, 0.0);
					break;

				case DetailPattern.Wool:
					// Unstaggered waves, with the row spacing and the wavelength both 3k.
					DetailPatterns.Waves(lines, bounds, 3.0 * k, 1.1 * k, 3.0 * k, false);
					break;

				case DetailPattern.Screed:
					// Three dots of falling size per 2k cell, at fixed offsets within the cell.
					DetailPatterns.Cells(bounds, 2.0 * k, delegate(double x, double y, long row, long column)
					{
						DetailPatterns.Dot(dots, new SketchPoint(x + (0.5 * k), y + (0.5 * k)), DetailPatterns.LineWeight, DetailPatterns.LineWeight);
						DetailPatterns.Dot(dots, new SketchPoint(x + (1.5 * k), y + (1.4 * k)), 0.10, 0.10);
						DetailPatterns.Dot(dots, new SketchPoint(x + (1.2 * k), y + (0.3 * k)), 0.07, 0.07);
					});
					break;

				case DetailPattern.Foam:
					DetailPatterns.Cells(bounds, 1.6 * k, delegate(double x, double y, long row, long column)
					{
						// The ellipse goes into the lines path, so foam cells are stroked rings,
						// not filled blobs.
						SketchGeometry.AddEllipse(lines, new SketchPoint(x + (0.8 * k), y + (0.8 * k)), 0.45 * k, 0.45 * k);
					});
					break;

				case DetailPattern.Wood:
					// Long, low waves; stagger shifts odd rows by half a wavelength.
					DetailPatterns.Waves(lines, bounds, 1.6 * k, 0.35 * k, 14.0 * k, true);
					break;

				case DetailPattern.Earth:
					DetailPatterns.Cells(bounds, 6.0 * k, delegate(double x, double y, long row, long column)
					{
						// Parity of row + column flips the stroke direction like a checkerboard.
						// Even cells run from (1.2k, 3.6k) to (3.2k, 1.6k) relative to the cell
						// origin, odd cells the other way, and three copies sit 0.9k apart in x.
						bool alt = (((row + column) % 2L) == 0L);
						for (int stroke = 0; stroke < 3; stroke++)
						{
							double shift = stroke * 0.9 * k;
							if (alt)
								lines.Begin(new SketchPoint(x + (1.2 * k) + shift, y + (3.6 * k))).LineTo(new SketchPoint(x + (3.2 * k) + shift, y + (1.6 * k)));
							else
								lines.Begin(new SketchPoint(x + (1.2 * k) + shift, y + (1.6 * k))).LineTo(new SketchPoint(x + (3.2 * k) + shift, y + (3.6 * k)));
						}
					});
					break;

				case DetailPattern.Brick:
					// Two forward sets at 4k, the second shifted 0.75k along x, so the lines come
					// in close pairs.
					DetailPatterns.Diagonals(lines, bounds, 4.0 * k, true, 0.0);
					DetailPatterns.Diagonals(lines, bounds, 4.0 * k, true, 0.75 * k);
					break;

				case DetailPattern.Sand:
					DetailPatterns.Cells(bounds, 2.0 * k, delegate(double x, double y, long row, long column)
					{
						// Odd rows shift all five dots 0.5k to the right.
						double offset = ((row % 2L) == 0L) ? 0.0 : (0.5 * k);
						DetailPatterns.Dot(dots, new SketchPoint(x + (0.3 * k) + offset, y + (0.4 * k)), 0.07, 0.07);
						DetailPatterns.Dot(dots, new SketchPoint(x + (1.2 * k) + offset, y + (0.2 * k)), 0.09, 0.09);
						DetailPatterns.Dot(dots, new SketchPoint(x + (0.8 * k) + offset, y + (1.1 * k)), 0.07, 0.07);
						DetailPatterns.Dot(dots, new SketchPoint(x + (1.7 * k) + offset, y + (1.5 * k)), 0.09, 0.09);
						DetailPatterns.Dot(dots, new SketchPoint(x + (0.2 * k) + offset, y + (1.6 * k)), 0.06, 0.06);
					});
					break;

				case DetailPattern.Clay:
					// Clay: dashes 3k long with 1.6k gaps, in rows 1.6k apart.
					DetailPatterns.Dashes(lines, bounds, 1.6 * k, 3.0 * k, 1.6 * k);
					break;

				case DetailPattern.Rock:
					// Forward lines at 5k crossed by backward lines at twice that spacing.
					DetailPatterns.Diagonals(lines, bounds, 5.0 * k, true, 0.0);
					DetailPatterns.Diagonals(lines, bounds, 10.0 * k, false, 0.0);
					break;

				case DetailPattern.Stone:
				{
					// Each band of height 3k gets a bed line along its top, plus vertical joints
					// at 0, 4.5, 7.5 and 13 (times k) inside every 16k course.
					double band = 3.0 * k;
					double[] joints = new double[] { 0.0, 4.5, 7.5, 13.0 };
					for (double top = DetailPatterns.First(bounds.Top, band); top <= bounds.Bottom; top += band)
					{
						lines.Begin(new SketchPoint(bounds.Left, top)).LineTo(new SketchPoint(bounds.Right, top));
						// Shift is 0, 5.3k or 10.6k by band index mod 3; adding 3 keeps negative
						// indices in range. Example: top = −6k is band −2, (−2 % 3 + 3) % 3 = 1,
						// so the shift is 5.3k.
						double stagger = ((((long)System.Math.Round(top / band) % 3L) + 3L) % 3L) * 5.3 * k;
						// Courses start one 16k period left of the aligned start, so a shift of up
						// to 10.6k still leaves no gap at the left edge.
						for (double x = DetailPatterns.First(bounds.Left, 16.0 * k) - (16.0 * k); x <= bounds.Right; x += 16.0 * k)
						{
							foreach (double joint in joints)
								lines.Begin(new SketchPoint(x + (joint * k) + stagger, top)).LineTo(new SketchPoint(x + (joint * k) + stagger, top + band));
						}
					}

					break;
				}

				case DetailPattern.Aerated:
					// Forward diagonals at 5k, plus dots in 2.5k cells that alternate between 0.6k
					// and 1.8k by row.
					DetailPatterns.Diagonals(lines, bounds, 5.0 * k, true, 0.0);
					DetailPatterns.Cells(bounds, 2.5 * k, delegate(double x, double y, long row, long column)
					{
						DetailPatterns.Dot(dots, new SketchPoint(x + (((row % 2L) == 0L ? 0.6 : 1.8) * k), y + (1.2 * k)), 0.11, 0.11);
					});
					break;

				case DetailPattern.Hollow:
					// Forward diagonals crossed by horizontal lines, both at 4k.
					DetailPatterns.Diagonals(lines, bounds, 4.0 * k, true, 0.0);
					for (double bank = DetailPatterns.First(bounds.Top, 4.0 * k); bank <= bounds.Bottom; bank += 4.0 * k)
						lines.Begin(new SketchPoint(bounds.Left, bank)).LineTo(new SketchPoint(bounds.Right, bank));
					break;

				case DetailPattern.Glass:
					// Three parallel short strokes per 8k cell; odd rows shift by half a cell.
					DetailPatterns.Cells(bounds, 8.0 * k, delegate(double x, double y, long row, long column)
					{
						double offset = ((row % 2L) == 0L) ? 0.0 : (4.0 * k);
						for (int stroke = 0; stroke < 3; stroke++)
						{
							lines.Begin(new SketchPoint(x + (1.0 * k) + (stroke * 0.9 * k) + offset, y + (4.4 * k)))
								.LineTo(new SketchPoint(x + (3.4 * k) + (stroke * 0.9 * k) + offset, y + (2.0 * k)));
						}
					});
					break;

				case DetailPattern.Metal:
					// The densest single set: forward diagonals at 0.9k.
					DetailPatterns.Diagonals(lines, bounds, 0.9 * k, true, 0.0);
					break;

				case DetailPattern.WoodEnd:
					DetailPatterns.Cells(bounds, 9.0 * k, delegate(double x, double y, long row, long column)
					{
						// Rings are centered on the cell origin, not its middle. Odd rows shift
						// 4.5k, and radii grow by 1.6k in x and 1.35k in y per ring.
						SketchPoint center = new SketchPoint(x + (((row % 2L) == 0L) ? 0.0 : (4.5 * k)), y);
						for (int ring = 1; ring <= 4; ring++)
							SketchGeometry.AddEllipse(lines, center, ring * 1.6 * k, ring * 1.35 * k);
					});
					break;

				case DetailPattern.Plywood:
				{
					// Horizontal lines only, at 1.2k.
					double step = 1.2 * k;
					for (double y = DetailPatterns.First(bounds.Top, step); y <= bounds.Bottom; y += step)
						lines.Begin(new SketchPoint(bounds.Left, y)).LineTo(new SketchPoint(bounds.Right, y));
					break;
				}

				case DetailPattern.Osb:
				{
					// A stroke's angle in radians comes from this table, indexed by (3·row +
					// 5·column) mod 7.
					double[] directions = new double[] { 0.0, 0.9, 2.2, 0.4, 1.5, 2.7, 1.1 };
					DetailPatterns.Cells(bounds, 1.5 * k, delegate(double x, double y, long row, long column)
					{
						// The extra +7 brings negative remainders into range. Example: row 1,
						// column 2 gives 13 % 7 = 6, so the angle is 1.1. Row −1, column 0 gives
						// −3, then 4, so the angle is 1.5.
						double angle = directions[((int)(((row * 3L) + (column * 5L)) % 7L) + 7) % 7];
						double cx = x + (0.75 * k);
						double cy = y + (0.75 * k);
						double dx = System.Math.Cos(angle) * 0.55 * k;
						double dy = System.Math.Sin(angle) * 0.55 * k;
						// The stroke is 1.1k long and centered in its 1.5k cell.
						lines.Begin(new SketchPoint(cx - dx, cy - dy)).LineTo(new SketchPoint(cx + dx, cy + dy));
					});
					break;
				}

				case DetailPattern.Tile:
				{
					// A square grid of horizontal and vertical lines, both at 3k.
					double step = 3.0 * k;
					for (double y = DetailPatterns.First(bounds.Top, step); y <= bounds.Bottom; y += step)
						lines.Begin(new SketchPoint(bounds.Left, y)).LineTo(new SketchPoint(bounds.Right, y));

					for (double x = DetailPatterns.First(bounds.Left, step); x <= bounds.Right; x += step)
						lines.Begin(new SketchPoint(x, bounds.Top)).LineTo(new SketchPoint(x, bounds.Bottom));
					break;
				}

				case DetailPattern.Asphalt:
					DetailPatterns.Cells(bounds, 1.2 * k, delegate(double x, double y, long row, long column)
					{
						// One dot per 1.2k cell, at 0.3k or 0.9k by row parity.
						DetailPatterns.Dot(dots, new SketchPoint(x + (((row % 2L) == 0L ? 0.3 : 0.9) * k), y + (0.6 * k)), 0.12, 0.12);
					});
					break;

				case DetailPattern.Water:
					// Water: dashes 5k long with 2k gaps, in rows 2k apart.
					DetailPatterns.Dashes(lines, bounds, 2.0 * k, 5.0 * k, 2.0 * k);
					break;

				case DetailPattern.Membrane:
					// A zigzag per row with vertices every k, alternating 0.7k above and below the
					// row. Rows run one step past Bottom, and each line runs 2k past Right, so the
					// swing still covers the box edges.
					for (double y = DetailPatterns.First(bounds.Top, 2.4 * k); y <= bounds.Bottom + (2.4 * k); y += 2.4 * k)
					{
						double x0 = DetailPatterns.First(bounds.Left, 2.0 * k);
						SketchFigure figure = lines.Begin(new SketchPoint(x0, y));
						bool up = true;
						for (double x = x0 + k; x <= bounds.Right + (2.0 * k); x += k)
						{
							figure.LineTo(new SketchPoint(x, y + ((up ? -0.7 : 0.7) * k)));
							up = !up;
						}
					}

					break;

				case DetailPattern.Rubber:
					// Both diagonal directions at a tight 1.2k.
					DetailPatterns.Diagonals(lines, bounds, 1.2 * k, true, 0.0);
					DetailPatterns.Diagonals(lines, bounds, 1.2 * k, false, 0.0);
					break;

				case DetailPattern.Gravel:
					// Two stroked ellipses and one filled dot per 4k cell; odd rows shift 1.6k.
					DetailPatterns.Cells(bounds, 4.0 * k, delegate(double x, double y, long row, long column)
					{
						double offset = ((row % 2L) == 0L) ? 0.0 : (1.6 * k);
						SketchGeometry.AddEllipse(lines, new SketchPoint(x + (1.2 * k) + offset, y + (1.3 * k)), 0.9 * k, 0.75 * k);
						SketchGeometry.AddEllipse(lines, new SketchPoint(x + (3.1 * k) + offset, y + (2.9 * k)), 0.55 * k, 0.5 * k);
						DetailPatterns.Dot(dots, new SketchPoint(x + (2.9 * k) + offset, y + (0.9 * k)), 0.14, 0.14);
					});
					break;
			}
		}

		/// <summary>
		/// A small closed blob — a diamond around the center, filled with the
		/// rest of the dots.
		/// </summary>
		private static void Dot(SketchPath path, SketchPoint center, double radiusX, double radiusY)
		{
			// Points go left, top, right, then bottom, each at 1.25 × radiusX from the center;
			// radiusX 0.17 gives a diamond 0.425 across. Closing the figure lets it be filled.
			double wide = radiusX * 1.25;
			SketchFigure figure = path.Begin(center.Offset(-wide, 0.0));
			figure.LineTo(center.Offset(0.0, -wide));
			figure.LineTo(center.Offset(wide, 0.0));
			figure.LineTo(center.Offset(0.0, wide));
			figure.IsClosed = true;
		}

		/// <summary>
		/// Horizontal dashes in staggered rows — clay, and water below ground.
		/// </summary>
		private static void Dashes(SketchPath path, SketchBounds bounds, double rowStep, double dash, double gap)
		{
			// A period is one dash plus its gap; odd rows, by Round(y / rowStep), shift half a
			// period. Each row starts one period left of the aligned start, so shifted dashes
			// still reach Left. For Clay at k = 1, the period is 4.6 and the shift is 2.3.
			double period = dash + gap;
			for (double y = DetailPatterns.First(bounds.Top, rowStep); y <= bounds.Bottom; y += rowStep)
			{
				double stagger = ((((long)System.Math.Round(y / rowStep)) % 2L) == 0L) ? 0.0 : (period / 2.0);
				for (double x = DetailPatterns.First(bounds.Left, period) - period + stagger; x <= bounds.Right; x += period)
					path.Begin(new SketchPoint(x, y)).LineTo(new SketchPoint(x + dash, y));
			}
		}

		private static double First(double from, double step)
		{
			// Rounds down to a multiple of step, toward negative infinity: −3.7 with step 2 gives
			// −4, and 3.7 gives 2. Every generator starts here, so lines fall on the same absolute
			// grid wherever the box begins.
			return System.Math.Floor(from / step) * step;
		}

		/// <summary>
		/// Walks a grid of cells over the bounds, handing the cell origin and its
		/// indices to a builder — the repeat unit of dot and symbol patterns.
		/// </summary>
		private static void Cells(SketchBounds bounds, double step, System.Action<double, double, long, long> cell)
		{
			// Covers every cell whose origin lies inside the box, and the first origins may sit
			// above or left of it. Indices come from Round, not a counter, so they are global, may
			// be negative, and absorb drift from repeated addition.
			for (double y = DetailPatterns.First(bounds.Top, step); y <= bounds.Bottom; y += step)
			{
				long row = (long)System.Math.Round(y / step);
				for (double x = DetailPatterns.First(bounds.Left, step); x <= bounds.Right; x += step)
					cell(x, y, row, (long)System.Math.Round(x / step));
			}
		}

		/// <summary>
		/// Parallel slanted lines covering the bounds.
		/// </summary>
		private static void Diagonals(SketchPath path, SketchBounds bounds, double step, bool forward, double shift)
		{
			// Forward lines are the sets x + y = offset, drawn from the Top edge to the Bottom
			// edge; offsets from Left + Top to Right + Bottom cross the whole box. Since offset
			// steps along x, the perpendicular gap between lines is step / √2, and shift moves a
			// whole set along x.
			if (forward)
			{
				double last = bounds.Right + bounds.Bottom;
				for (double offset = DetailPatterns.First(bounds.Left + bounds.Top, step) + shift; offset <= last; offset += step)
					path.Begin(new SketchPoint(offset - bounds.Top, bounds.Top)).LineTo(new SketchPoint(offset - bounds.Bottom, bounds.Bottom));
			}
			else
			{
				// Backward lines are x − y = offset, with offsets covering Left − Bottom to Right
				// − Top.
				double last = bounds.Right - bounds.Top;
				for (double offset = DetailPatterns.First(bounds.Left - bounds.Bottom, step) + shift; offset <= last; offset += step)
					path.Begin(new SketchPoint(offset + bounds.Top, bounds.Top)).LineTo(new SketchPoint(offset + bounds.Bottom, bounds.Bottom));
			}
		}

		/// <summary>
		/// A curved wave advancing along X, rows spaced in Y — wood's growth rings
		/// and mineral wool.
		/// </summary>
		private static void Waves(SketchPath path, SketchBounds bounds, double rowStep, double amplitude, double wavelength, bool stagger)
		{
			// Each segment is one cubic Bézier half a wavelength wide, with its control points
			// 1.33 × amplitude off the row on alternating sides, so two segments make one full
			// wave.
			double half = wavelength / 4.0;
			// Rows run one step past Bottom and segments one wavelength past Right, so the swing
			// still covers the box edges.
			for (double y = DetailPatterns.First(bounds.Top, rowStep); y <= bounds.Bottom + rowStep; y += rowStep)
			{
				long row = (long)System.Math.Round(y / rowStep);
				// With stagger, odd rows start half a wavelength earlier, which puts their crests
				// opposite the troughs of even rows.
				double offset = (stagger && ((row % 2L) != 0L)) ? (wavelength / 2.0) : 0.0;
				double x0 = DetailPatterns.First(bounds.Left, wavelength) - offset;
				SketchFigure figure = path.Begin(new SketchPoint(x0, y));
				bool up = true;
				// x advances by exactly one segment width, so each curve starts where the previous
				// one ended.
				for (double x = x0; x <= bounds.Right + wavelength; x += half * 2.0)
				{
					double dy = up ? -amplitude : amplitude;
					figure.CurveTo(
						new SketchPoint(x + (half * 0.75), y + (dy * 1.33)),
						new SketchPoint(x + (half * 1.25), y + (dy * 1.33)),
						new SketchPoint(x + (half * 2.0), y));
					up = !up;
				}
			}
		}
	}
}
