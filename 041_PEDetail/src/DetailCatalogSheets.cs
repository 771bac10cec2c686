/*
 * Lays the material library out as catalogue sheets, one document per sheet, each with one paper
 * view holding all the shapes. Build keeps its layout state as local variables: the current page,
 * paper view, column, pen position y, column width and usable bottom. Three closures share that
 * state: newPage starts a sheet and resets the state, fits checks the space left, and nextColumn
 * moves on and starts a new sheet after the fourth column. Categories and their materials are
 * placed in the library's order, down each column and then across.
 */
using System.Collections.Generic;
using PEActs;

namespace PEDetail
{
    /// <summary>
    /// Lays the material library out as print sheets: each category under its heading, each material as a
    /// swatch with its name and pattern beside it, in columns that run onto a new sheet as they fill.
    /// </summary>
    public static class DetailCatalogSheets
    {
        /// <summary>Columns of swatches per sheet.</summary>
        private const int Columns = 4;
        /// <summary>
        /// Sheet units: each material row advances 15, and a swatch is 30 by 11, so 4 is left
        /// between rows.
        /// </summary>
        private const double RowHeight = 15;
        private const double SwatchWidth = 30;
        private const double SwatchHeight = 11;
        /// <summary>
        /// Y at which every column starts, below the sheet heading.
        /// </summary>
        private const double Top = 30;

        /// <summary>
        /// One document per sheet, each with a paper view that holds the headings, swatches and labels.
        /// </summary>
        public static List<DetailDocumentModel> Build(DetailMaterialLibrary library)
        {
            List<DetailDocumentModel> pages = new List<DetailDocumentModel>();
            DetailDocumentModel page = null;
            DetailView paper = null;
            int column = 0;
            double y = 0;
            double columnWidth = 0;
            double bottom = 0;
            double left = 0;

            // Replaces the current page and paper view, so anything added afterwards goes to the
            // new sheet.
            System.Action newPage = () =>
            {
                page = new DetailDocumentModel { Title = "Каталог с материали" };
                page.Sheet.TitleBlock = false;
                page.Legend.Visible = false;
                page.Layers.AddRange(DetailRules.StandardLayers());
                page.Views.Add(DetailRules.NewPaperView(null));
                paper = page.PaperView;
                pages.Add(page);

                SketchBounds frame = DetailRenderer.FrameBounds(page.Sheet);
                left = frame.Left + 6;
                // The frame width, less 8, is split into four columns; a 408-wide frame gives 100
                // per column.
                columnWidth = (frame.Width - 8) / Columns;
                bottom = frame.Bottom - 6;
                column = 0;
                y = Top;
                paper.Shapes.Add(Text(left, frame.Top + SwatchHeight, "КАТАЛОГ С МАТЕРИАЛИ ЗА ДЕТАЙЛИ", 4.2, true));
                // The page number is the count after this page was added, so the first sheet shows
                // 1.
                paper.Shapes.Add(Text(frame.Right - 6, frame.Top + SwatchHeight, "лист " + pages.Count, 2.6, false, SketchTextAlign.Right));
            };
            // True when a block of the given height still ends at or above the usable bottom.
            System.Func<double, bool> fits = (double height) => y + height <= bottom;
            System.Action nextColumn = () =>
            {
                column++;
                y = Top;
                // After the last column, newPage resets column to 0 and y to Top.
                if (column >= Columns) newPage();
            };
            newPage();

            foreach (string category in library.Categories())
            {
                // Categories with no materials get no heading.
                List<DetailMaterial> materials = library.Search(null, category);
                if (materials.Count == 0) continue;
                // A heading needs 34 units free, its own 8 plus room for a first row, or it moves
                // to the next column or sheet.
                if (!fits(34)) nextColumn();
                paper.Shapes.Add(Text(left + column * columnWidth, y + 4, category.ToUpper(), 2.6, true));
                y += 8;

                foreach (DetailMaterial material in materials)
                {
                    if (!fits(RowHeight)) nextColumn();
                    // The page gets a renumbered clone, not the library's own material, and each
                    // Id is added once per page.
                    DetailMaterial copy = material.Clone();
                    copy.Number = 0;
                    if (page.FindMaterial(copy.Id) == null) page.Materials.Add(copy);
                    double x = left + column * columnWidth;
                    // The rectangle's material fill is what shows the swatch.
                    DetailShape swatch = new DetailShape { Kind = DetailShapeKind.Rectangle, Material = copy.Id, Weight = 0.2, Layer = "finishes" };
                    swatch.Points.Add(new SketchPoint(x, y));
                    swatch.Points.Add(new SketchPoint(x + SwatchWidth, y + SwatchHeight));
                    paper.Shapes.Add(swatch);
                    // Label width is what remains of the column after the swatch and gaps; for a
                    // 100-wide column that is 63.
                    DetailShape label = new DetailShape { Kind = DetailShapeKind.TextBlock, Text = material.Name, Size = 2.1, Width = columnWidth - SwatchWidth - 7, Layer = "text" };
                    label.Points.Add(new SketchPoint(x + SwatchWidth + 3, y));
                    paper.Shapes.Add(label);
                    // Pattern name, followed by the thickness in millimetres only when a thickness
                    // is set.
                    string attributes = DetailPatterns.NameOf(material.Pattern) + (material.Thickness > 0 ? "  ·  " + DetailRenderer.FormatLength(material.Thickness, DetailUnits.Millimeters) + " mm" : string.Empty);
                    // The grey attribute line sits just above the swatch's lower edge.
                    paper.Shapes.Add(Text(x + SwatchWidth + 3, y + SwatchHeight - 0.6, attributes, 1.6, false, SketchTextAlign.Left, "#777777"));
                    y += RowHeight;
                }
                // Adds a gap of 3 after each category.
                y += 3;
            }
            return pages;
        }

        private static DetailShape Text(double x, double y, string text, double size, bool bold)
        {
            // Shorthand for left-aligned, near-black text.
            return Text(x, y, text, size, bold, SketchTextAlign.Left, "#111111");
        }

        private static DetailShape Text(double x, double y, string text, double size, bool bold, SketchTextAlign align)
        {
            return Text(x, y, text, size, bold, align, "#111111");
        }

        private static DetailShape Text(double x, double y, string text, double size, bool bold, SketchTextAlign align, string color)
        {
            return new DetailShape { Kind = DetailShapeKind.Text, Text = text, Size = size, Bold = bold, Align = align, Stroke = color, Layer = "text", Points = { new SketchPoint(x, y) } };
        }
    }
}
