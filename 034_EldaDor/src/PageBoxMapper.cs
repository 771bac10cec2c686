/*
 * Converts between PDF page coordinates and a model space whose origin is the top-left of the box
 * after rotation, with y growing downward. ToModel and ToPdf are exact inverses for each of the
 * four rotations. For 90 and 270 degrees the axes swap, so the visual width and height swap too.
 */
using System;

namespace EldaDor {
	public struct PageBoxMapper {
		private readonly double _x0;
		private readonly double _y0;
		private readonly double _x1;
		private readonly double _y1;
		private readonly int _rotation;

		/// <summary>
		/// The corners may be given in either order; sorting them keeps the width and height
		/// non-negative.
		/// </summary>
		public PageBoxMapper(double left, double bottom, double right, double top, int rotation) {
			_x0 = Math.Min(left, right);
			_y0 = Math.Min(bottom, top);
			_x1 = Math.Max(left, right);
			_y1 = Math.Max(bottom, top);
			_rotation = NormalizeRotation(rotation);
		}

		public int Rotation => _rotation;

		public double VisualWidth => _rotation == 90 || _rotation == 270 ? _y1 - _y0 : _x1 - _x0;

		public double VisualHeight => _rotation == 90 || _rotation == 270 ? _x1 - _x0 : _y1 - _y0;

		public PdfPointModel ToModel(double pdfX, double pdfY) {
			switch (_rotation) {
				case 90:
					return new PdfPointModel(pdfY - _y0, pdfX - _x0);
				case 180:
					return new PdfPointModel(_x1 - pdfX, pdfY - _y0);
				case 270:
					return new PdfPointModel(_y1 - pdfY, _x1 - pdfX);
				default:
					// Covers rotation 0. For a box of 0..600 by 0..800, the PDF point (100, 700)
					// maps to (100, 100).
					return new PdfPointModel(pdfX - _x0, _y1 - pdfY);
			}
		}

		public void ToPdf(PdfPointModel point, out double pdfX, out double pdfY) {
			switch (_rotation) {
				case 90:
					pdfX = _x0 + point.Y;
					pdfY = _y0 + point.X;
					break;
				case 180:
					pdfX = _x1 - point.X;
					pdfY = _y0 + point.Y;
					break;
				case 270:
					pdfX = _x1 - point.Y;
					pdfY = _y1 - point.X;
					break;
				default:
					pdfX = _x0 + point.X;
					pdfY = _y1 - point.Y;
					break;
			}
		}

		private static int NormalizeRotation(int rotation) {
			var value = rotation % 360;
			if (value < 0) {
				value += 360;
			}
			// Rounds down to a multiple of 90 in the range 0..270. For example, -90 gives 270, 450
			// gives 90, 100 gives 90, and 359 gives 270.
			return (value / 90 * 90) % 360;
		}
	}
}
