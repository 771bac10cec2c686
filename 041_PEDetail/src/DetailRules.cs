/*
 * Holds the editing rules for a detail drawing: sheet size, layers, standard blocks, views and
 * fragments, material numbering and shape groups. CreateDocument builds a new drawing from the
 * standard lists and then places the legend. The layer methods resolve shape layers through the
 * document before changing the layer list, so that no shape is left pointing at a removed layer.
 * View methods keep a view's position, title offset, frame and clip consistent with its scale.
 * Fragments refer to their source view by Id and carry a letter label from NextLabel.
 */
using System;
using System.Collections.Generic;
using PEActs;

namespace PEDetail
{
    /// <summary>Формати, слоеве, блокове, изгледи, номериране и групи на детайл.</summary>
    public static class DetailRules
    {
        /// <summary>
        /// Smallest width and height, in sheet millimetres, that SetViewFrame allows for a view
        /// frame. A smaller frame is widened from its left edge or lengthened from its top edge.
        /// </summary>
        public const double MinimumFrame = 10.0;

        /// <summary>
        /// NextLabel hands these letters to fragments in this order, taking the first one that no
        /// view uses yet.
        /// </summary>
        private const string Letters = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЮЯ";

        /// <summary>
        /// The format names SetFormat knows. Any other name turns the sheet into a Custom one and
        /// leaves its size as it was.
        /// </summary>
        public static readonly string[] Formats = { "A4", "A3", "A2", "A1" };

        /// <summary>
        /// Takes the first 8 hex digits of a new GUID in "N" form, which has 32 digits and no
        /// hyphens. It gives the Ids of layers, views and blocks, and the replacement Ids that the
        /// serializer assigns.
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Задава формат и геометрия на лист от избран стандартен формат.</summary>
        public static void SetFormat(DetailSheet sheet, string format, bool landscape)
        {
            double portrait, other;
            // The name is upper-cased and the Cyrillic А is swapped for the Latin A, so "а3" and
            // "A3" both give the case "A3". A null name becomes empty and falls to the default
            // case.
            switch ((format ?? string.Empty).ToUpperInvariant().Replace('А', 'A'))
            {
                // Sizes are listed short side first. Landscape swaps them: A3 landscape gives
                // Width 420 and Height 297.
                case "A4": portrait = 210.0; other = 297.0; break;
                case "A3": portrait = 297.0; other = 420.0; break;
                case "A2": portrait = 420.0; other = 594.0; break;
                case "A1": portrait = 594.0; other = 841.0; break;
                // An unknown format only changes the name. Width and Height keep their previous
                // values, so a custom size entered earlier survives.
                default:
                    sheet.Format = "Custom";
                    return;
            }
            // format cannot be null here, because a null name takes the default branch above and
            // returns.
            sheet.Format = format.ToUpperInvariant().Replace('А', 'A');
            sheet.Width = landscape ? other : portrait;
            sheet.Height = landscape ? portrait : other;
        }

        /// <summary>Слоевете, които предлага нов лист.</summary>
        public static List<DetailLayer> StandardLayers()
        {
            // These Ids are the same strings that DefaultLayer returns, so new shapes land on one
            // of these layers.
            return new List<DetailLayer>
            {
                new DetailLayer { Id = "construction", Name = "Конструкция" },
                new DetailLayer { Id = "finishes", Name = "Изолации и покрития" },
                new DetailLayer { Id = "elements", Name = "Елементи" },
                new DetailLayer { Id = "dimensions", Name = "Размери" },
                new DetailLayer { Id = "marks", Name = "Означения" },
                new DetailLayer { Id = "text", Name = "Текст" }
            };
        }

        /// <summary>Свързва всяка статия със съществуващ слой.
        /// Ако няма слоеве, документът остава непроменен.</summary>
        public static void AssignLayers(DetailDocumentModel document)
        {
            // With no layers there is no Id to write into a shape, so the shapes' Layer strings
            // are left exactly as stored.
            if (document.Layers.Count == 0)
            {
                return;
            }
            foreach (var view in document.Views)
            {
                foreach (var shape in view.Shapes)
                {
                    // Every stored Layer string is replaced by the Id of the layer that FindLayer
                    // resolves it to. After this call, shapes refer to layers in the list by their
                    // exact Id.
                    shape.Layer = document.FindLayer(shape.Layer).Id;
                }
            }
        }

        /// <summary>Уникално име на слой без значение от регистъра.</summary>
        public static string UniqueLayerName(DetailDocumentModel document, string name, DetailLayer except)
        {
            // A blank name becomes "Слой". Any other name is trimmed before it is compared.
            name = string.IsNullOrWhiteSpace(name) ? "Слой" : name.Trim();
            string candidate = name;
            int suffix = 2;
            // The comparison ignores case under the current culture. `except` lets a layer keep
            // its own name when it is renamed. If "Walls" and "Walls 2" already exist, "walls"
            // yields "Walls 3".
            while (document.Layers.Exists(layer => !ReferenceEquals(layer, except)
                && string.Equals(layer.Name, candidate, StringComparison.CurrentCultureIgnoreCase)))
            {
                candidate = name + " " + (suffix++);
            }
            return candidate;
        }

        /// <summary>
        /// The new layer gets a random Id and goes to the end of the list.
        /// </summary>
        public static DetailLayer AddLayer(DetailDocumentModel document, string name)
        {
            var layer = new DetailLayer { Id = NewId(), Name = UniqueLayerName(document, name, null) };
            document.Layers.Add(layer);
            return layer;
        }

        public static bool RenameLayer(DetailDocumentModel document, DetailLayer layer, string name)
        {
            if (layer == null || string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            // The layer being renamed is excluded from the clash check. A rename that only changes
            // case is therefore kept as typed.
            layer.Name = UniqueLayerName(document, name, layer);
            return true;
        }

        /// <summary>
        /// A shape matches when the layer FindLayer resolves for it is this very object, compared
        /// by reference. The stored Layer string is not compared directly. Block shapes are not
        /// searched.
        /// </summary>
        public static List<DetailShape> ShapesOnLayer(DetailDocumentModel document, DetailLayer layer)
        {
            var result = new List<DetailShape>();
            foreach (var view in document.Views)
            {
                foreach (var shape in view.Shapes)
                {
                    if (ReferenceEquals(document.FindLayer(shape.Layer), layer))
                    {
                        result.Add(shape);
                    }
                }
            }
            return result;
        }

        /// <summary>Изтрива слой, като пренася очертанията му в другия подходящ слой.
        /// Не изтрива последния слой и не отхвърля геометрия.</summary>
        public static bool RemoveLayer(DetailDocumentModel document, DetailLayer layer, DetailLayer target)
        {
            // Refuses a null layer, a layer not in this document, and removing the only layer.
            // That last guard also ensures the Find below always has another layer to return.
            if (layer == null || document.Layers.Count < 2 || !document.Layers.Contains(layer))
            {
                return false;
            }
            // Resolves every shape to an explicit layer Id first, so the shapes moved below are
            // exactly those currently shown on this layer.
            AssignLayers(document);
            // A missing target, or one that is the removed layer itself or belongs to another
            // document, falls back to the first other layer in list order.
            if (target == null || ReferenceEquals(target, layer) || !document.Layers.Contains(target))
            {
                target = document.Layers.Find(other => !ReferenceEquals(other, layer));
            }
            // ShapesOnLayer builds its whole list before any Layer is rewritten, so changing
            // shapes inside the loop is harmless.
            foreach (var shape in ShapesOnLayer(document, layer))
            {
                shape.Layer = target.Id;
            }
            // The layer is removed only after its shapes have been moved, so no shape is left
            // holding its Id.
            document.Layers.Remove(layer);
            return true;
        }

        public static bool MoveLayer(DetailDocumentModel document, DetailLayer layer, int delta)
        {
            int index = document.Layers.IndexOf(layer);
            // Example: a layer at index 2 with delta -1 moves to index 1. The same layer with
            // delta +5 in a list of 6 gives 7, which is out of range, so nothing changes.
            int destination = index + delta;
            if (index < 0 || destination < 0 || destination >= document.Layers.Count)
            {
                return false;
            }
            // Fixes each shape to an explicit layer Id before the list order changes.
            AssignLayers(document);
            document.Layers.RemoveAt(index);
            document.Layers.Insert(destination, layer);
            return true;
        }

        /// <summary>
        /// Only the given layer stays visible. Passing null or a layer from elsewhere hides every
        /// layer.
        /// </summary>
        public static void IsolateLayer(DetailDocumentModel document, DetailLayer layer)
        {
            foreach (var other in document.Layers)
            {
                other.Visible = ReferenceEquals(other, layer);
            }
        }

        public static void ShowAllLayers(DetailDocumentModel document)
        {
            foreach (var layer in document.Layers)
            {
                layer.Visible = true;
            }
        }

        /// <summary>Слоят по подразбиране за вида статия.</summary>
        public static string DefaultLayer(DetailShapeKind kind)
        {
            // Every kind not listed here, including basic geometry, goes to the "construction"
            // layer.
            switch (kind)
            {
                case DetailShapeKind.Band:
                    return "finishes";
                case DetailShapeKind.Insert:
                    return "elements";
                case DetailShapeKind.Dimension:
                case DetailShapeKind.Level:
                    return "dimensions";
                case DetailShapeKind.Leader:
                case DetailShapeKind.Position:
                case DetailShapeKind.Slope:
                case DetailShapeKind.BreakLine:
                    return "marks";
                case DetailShapeKind.Text:
                case DetailShapeKind.TextBlock:
                    return "text";
                default:
                    return "construction";
            }
        }

        /// <summary>Каталогът материали за нов лист.</summary>
        public static List<DetailMaterial> StandardMaterials()
        {
            return DetailMaterialCatalog.Starter();
        }

        /// <summary>
        /// Reads the coordinates as x,y pairs into the shape's points. An odd last value has no
        /// partner and is skipped. A null material is stored as an empty string.
        /// </summary>
        private static DetailShape Shape(DetailShapeKind kind, string material, params double[] coordinates)
        {
            var shape = new DetailShape { Kind = kind, Material = material ?? string.Empty };
            for (int index = 0; index + 1 < coordinates.Length; index += 2)
            {
                shape.Points.Add(new SketchPoint(coordinates[index], coordinates[index + 1]));
            }
            return shape;
        }

        /// <summary>Предлагани блокове.</summary>
        public static List<DetailBlock> StandardBlocks()
        {
            var blocks = new List<DetailBlock>();

            // Pipe section with outer radius 55 (110 / 2). Each side is a 3.2-wide wall rectangle
            // from x = ±55 to x = ±51.8, rising 400 units.
            var pipe = new DetailBlock { Id = "pipe-110", Name = "Тръба DN 110 (разрез)" };
            foreach (double sign in new[] { -1.0, 1.0 })
            {
                var wall = Shape(DetailShapeKind.Rectangle, string.Empty, sign * 55.0, 0, sign * 51.8, 400.0);
                wall.Fill = "#C6D0DA";
                pipe.Shapes.Add(wall);
            }
            // A break line across the top of the two walls, 7 units wider than the pipe on each
            // side.
            pipe.Shapes.Add(Shape(DetailShapeKind.BreakLine, string.Empty, -62.0, 400, 62.0, 400));
            blocks.Add(pipe);

            var funnel = new DetailBlock { Id = "roof-drain", Name = "Воронка DN 110 (разрез)" };
            foreach (double sign in new[] { -1.0, 1.0 })
            {
                // The two mirrored closed outlines of the drain body. sign = -1 draws the left
                // half and +1 the right half from the same list of points.
                var body = Shape(DetailShapeKind.Polyline, string.Empty,
                    sign * 150, 0, sign * 62, 0, sign * 62, 60, sign * 55, 80, sign * 55, 250,
                    sign * 51, 250, sign * 51, 82, sign * 58, 62, sign * 58, 6, sign * 150, 6);
                body.Closed = true;
                body.Fill = "#9FB0C0";
                funnel.Shapes.Add(body);
            }
            blocks.Add(funnel);

            var guard = new DetailBlock { Id = "leaf-guard", Name = "Листоуловител" };
            // A three-point arc through (-70,0), (0,-62) and (70,0), closed off by the straight
            // base line added next.
            var top = Shape(DetailShapeKind.Arc, string.Empty, -70.0, 0, 0, -62.0, 70.0, 0);
            top.Weight = 0.35;
            guard.Shapes.Add(top);
            guard.Shapes.Add(Shape(DetailShapeKind.Line, string.Empty, -70.0, 0, 70.0, 0));
            for (int x = -50; x <= 50; x += 20)
            {
                // Bars sit at x = -50, -30, -10, 10, 30 and 50. Each ends 6 units short of the
                // curve of an ellipse with half-axes 70 and 62. For x = 50: sqrt(1 - (50/70)²) ≈
                // 0.700, and -62 × 0.700 + 6 ≈ -37.4.
                double depth = -62.0 * Math.Sqrt(1 - (x / 70.0) * (x / 70.0)) + 6;
                var bar = Shape(DetailShapeKind.Line, string.Empty, x, 0, x, depth);
                bar.Weight = 0.18;
                guard.Shapes.Add(bar);
            }
            blocks.Add(guard);

            var anchor = new DetailBlock { Id = "anchor", Name = "Дюбел с шайба" };
            // A 60 × 3 washer plate just below the origin, with an 8-wide bolt 120 long rising
            // from its top face.
            var plate = Shape(DetailShapeKind.Rectangle, string.Empty, -30.0, -3, 30.0, 0);
            plate.Fill = "#9FB0C0";
            anchor.Shapes.Add(plate);
            var bolt = Shape(DetailShapeKind.Rectangle, string.Empty, -4.0, 0, 4.0, 120.0);
            bolt.Fill = "#9FB0C0";
            anchor.Shapes.Add(bolt);
            blocks.Add(anchor);

            var angle = new DetailBlock { Id = "angle-50", Name = "Ъглов профил 50×50×5" };
            // A closed L outline of a 50 × 50 angle whose legs are 5 thick.
            var section = Shape(DetailShapeKind.Polyline, string.Empty,
                0, 0, 5, 0, 5, 45, 50, 45, 50, 50, 0, 50);
            section.Closed = true;
            section.Fill = "#9FB0C0";
            angle.Shapes.Add(section);
            blocks.Add(angle);

            return blocks;
        }

        /// <summary>Бланков изглед.</summary>
        public static DetailView NewPaperView(ICollection<string> ids)
        {
            // Prefers the Id "paper" and draws random Ids while it is taken. The chosen Id is
            // added to `ids`, so a caller that is de-duplicating Ids (as Normalize does) keeps a
            // complete set.
            string id = "paper";
            while (ids != null && ids.Contains(id))
            {
                id = NewId();
            }
            if (ids != null)
            {
                ids.Add(id);
            }
            // The paper view always has scale 1 and no title. RemoveView and SetViewScale ignore
            // it, and Normalize allows only one.
            return new DetailView
            {
                Id = id,
                Name = "Лист",
                Scale = 1,
                Paper = true,
                ShowTitle = false
            };
        }

        public static DetailDocumentModel CreateDocument()
        {
            return CreateDocument(null);
        }

        public static DetailDocumentModel CreateDocument(DetailMaterialLibrary library)
        {
            // The sheet number and today's date fill the title block of a new sheet.
            var document = new DetailDocumentModel
            {
                Sheet =
                {
                    Date = DateTime.Today.ToString("dd.MM.yyyy"),
                    Number = "Д-01"
                }
            };
            document.Layers.AddRange(StandardLayers());
            // Without a library the built-in starter catalogue is used. Otherwise the library
            // supplies its own starter materials.
            document.Materials.AddRange(library == null ? StandardMaterials() : library.Starter());
            document.Blocks.AddRange(StandardBlocks());
            // The paper view is added first, so it comes before the first detail view in the Views
            // list.
            document.Views.Add(NewPaperView(null));
            // A first detail view named "ДЕТАЙЛ" at scale 5, placed at (40, 60) on the sheet.
            AddView(document, "ДЕТАЙЛ", 5, 40, 60);
            // The legend is placed last because its position depends on the frame of the sheet set
            // up above.
            PlaceLegend(document);
            return document;
        }

        /// <summary>Легендата по подразбиране е в горния десен ъгъл на рамката.</summary>
        public static void PlaceLegend(DetailDocumentModel document)
        {
            var frame = DetailRenderer.FrameBounds(document.Sheet);
            // The legend takes the frame width divided by 3.3, clamped to 60–115. A 390-wide frame
            // gives 118.2, so 115. A 180-wide frame gives 54.5, so 60.
            document.Legend.Width = Math.Min(115, Math.Max(60, frame.Width / 3.3));
            // Aligns the legend's right edge 4 inside the frame's right edge and its top 6 below
            // the frame's top.
            document.Legend.X = frame.Right - document.Legend.Width - 4;
            document.Legend.Y = frame.Top + 6;
        }

        public static DetailView AddView(DetailDocumentModel document, string name,
            double scale, double x, double y)
        {
            // A scale that is not positive, NaN included, becomes 1. The title starts 18 above the
            // view origin.
            var view = new DetailView
            {
                Id = NewId(),
                Name = name ?? string.Empty,
                Scale = scale > 0 ? scale : 1,
                X = x,
                Y = y,
                TitleX = 0,
                TitleY = -18
            };
            document.Views.Add(view);
            return view;
        }

        /// <summary>Задава рамката на изгледа върху листа. При фрагмент рамката
        /// премества изрязаната част и позицията на изгледа.</summary>
        public static void SetViewFrame(DetailView view, SketchBounds frame)
        {
            // Null views and the paper view are ignored, because the paper view has no frame of
            // its own.
            if (view == null || view.Paper)
            {
                return;
            }
            // `frame` is a local copy, so raising its Right or Bottom to reach the minimum only
            // affects the values used below.
            if (frame.Width < MinimumFrame)
            {
                frame.Right = frame.Left + MinimumFrame;
            }
            if (frame.Height < MinimumFrame)
            {
                frame.Bottom = frame.Top + MinimumFrame;
            }

            if (view.IsFragment)
            {
                // For a fragment, the frame is what selects the visible part. The current frame is
                // measured first so that each edge's movement can be worked out.
                var old = DetailRenderer.ViewFrame(view, SketchBounds.Empty);
                var clip = view.ClipBounds;
                double scale = view.Scale > 0 ? view.Scale : 1;
                // Each frame edge's movement on the sheet, multiplied by the scale, moves the same
                // clip edge in drawing units. At scale 10, dragging the right edge 3 mm outward
                // adds 30 to the clip's right side.
                view.Clip = new List<SketchPoint>
                {
                    new SketchPoint(clip.Left + (frame.Left - old.Left) * scale,
                        clip.Top + (frame.Top - old.Top) * scale),
                    new SketchPoint(clip.Right + (frame.Right - old.Right) * scale,
                        clip.Bottom + (frame.Bottom - old.Bottom) * scale)
                };
                // The fragment's origin follows the frame's top-left corner, so the content that
                // was visible stays where it was on the sheet.
                view.X = frame.Left;
                view.Y = frame.Top;
                return;
            }

            // An ordinary view stores its frame relative to its own origin, so the frame moves
            // with the view.
            view.FrameX = frame.Left - view.X;
            view.FrameY = frame.Top - view.Y;
            view.FrameWidth = frame.Width;
            view.FrameHeight = frame.Height;
        }

        public static void ClearViewFrame(DetailView view)
        {
            // A zero frame size means the view has no explicit frame. Normalize clears a frame in
            // the same way when its width or height is not positive.
            view.FrameWidth = view.FrameHeight = view.FrameY = view.FrameX = 0;
        }

        /// <summary>Дубликат на изглед — със същите очертания и надписи.</summary>
        public static DetailView DuplicateView(DetailDocumentModel document, DetailView source)
        {
            // The copy is offset by 15 on each axis so that it does not hide the original. It gets
            // a new Id, and a fragment copy gets the next free label. Clip is copied into a new
            // list, so changing one view's clip never changes the other's.
            var copy = new DetailView
            {
                Id = NewId(),
                Name = source.Name,
                Scale = source.Scale,
                X = source.X + 15,
                Y = source.Y + 15,
                ShowTitle = source.ShowTitle,
                TitleX = source.TitleX,
                TitleY = source.TitleY,
                FrameX = source.FrameX,
                FrameY = source.FrameY,
                FrameWidth = source.FrameWidth,
                FrameHeight = source.FrameHeight,
                Source = source.Source,
                Clip = new List<SketchPoint>(source.Clip),
                Label = source.IsFragment ? NextLabel(document) : string.Empty
            };
            // Each shape is cloned, so editing the copy leaves the source view's shapes alone.
            foreach (var shape in source.Shapes)
            {
                copy.Shapes.Add(shape.Clone());
            }
            // The copy is inserted right after its source instead of at the end of the list.
            document.Views.Insert(document.Views.IndexOf(source) + 1, copy);
            return copy;
        }

        /// <summary>Изтриване на изглед; фрагментите върху него остават отделни изгледи.</summary>
        public static bool RemoveView(DetailDocumentModel document, DetailView view)
        {
            // The paper view, null, and views not in the document are refused. Remove also takes
            // the view out here.
            if (view == null || view.Paper || !document.Views.Remove(view))
            {
                return false;
            }
            // Fragments that pointed at the removed view lose their Source and remain as ordinary
            // views at their current place.
            foreach (var other in document.Views)
            {
                if (other.Source == view.Id)
                {
                    other.Source = string.Empty;
                }
            }
            return true;
        }

        /// <summary>Мащабира изгледа относно общия център на рамката му, без да променя
        /// реалната геометрия на статиите.</summary>
        public static void SetViewScale(DetailView view, double scale, SketchBounds frame)
        {
            // Ignores the paper view, a scale that is not positive or is NaN, and a scale equal to
            // the current one within 1e-9.
            if (view == null || view.Paper || !(scale > 0)
                || Math.Abs(scale - view.Scale) < 1e-9)
            {
                return;
            }

            // factor is old scale divided by new scale. Going from scale 5 to scale 10 gives 0.5,
            // so the view's sheet size halves.
            double factor = view.Scale / scale;
            // A fragment only takes the new scale. Its clip region and origin stay as they were.
            if (view.IsFragment)
            {
                view.Scale = scale;
                return;
            }

            // The origin moves toward the frame centre by the factor, so the view shrinks or grows
            // around that centre. With factor 0.5, an origin 40 left of the centre ends up 20 left
            // of it.
            if (!frame.IsEmpty)
            {
                var center = frame.Center;
                view.X = center.X + (view.X - center.X) * factor;
                view.Y = center.Y + (view.Y - center.Y) * factor;
            }
            view.Scale = scale;
            // The title offset and the frame offsets and size are in sheet millimetres relative to
            // the origin, so they are scaled by the same factor.
            view.TitleX *= factor;
            view.TitleY *= factor;
            view.FrameX *= factor;
            view.FrameY *= factor;
            view.FrameWidth *= factor;
            view.FrameHeight *= factor;
        }

        public static string NextLabel(DetailDocumentModel document)
        {
            // Checks the letters in order against every view's Label. Example: if the first two
            // letters are used, the third one is returned.
            for (int index = 0; index < Letters.Length; index++)
            {
                char letter = Letters[index];
                bool used = false;
                foreach (var view in document.Views)
                {
                    used |= view.Label == letter.ToString();
                }
                if (!used)
                {
                    return letter.ToString();
                }
            }
            // When every letter is taken, the first letter is returned again, even though it is
            // already in use.
            return "А";
        }

        /// <summary>Фрагмент върху част от друг изглед — показва само избраната част.</summary>
        public static DetailView AddFragment(DetailDocumentModel document,
            DetailView source, SketchPoint first, SketchPoint second, double scale,
            double x, double y)
        {
            // The label is taken before AddView, so the name and the Label share the same letter.
            string label = NextLabel(document);
            var view = AddView(document, "ФРАГМЕНТ „" + label + "“", scale, x, y);
            view.Source = source.Id;
            // The two corner points pick the part of the source view that the fragment shows.
            // SetViewFrame later shifts these edges.
            view.Clip = new List<SketchPoint> { first, second };
            view.Label = label;
            // A fragment title sits 8 above the origin instead of AddView's 18.
            view.TitleY = -8;
            return view;
        }

        /// <summary>Следващият свободен номер на материал.</summary>
        public static int NextNumber(DetailDocumentModel document)
        {
            // Takes the highest number among the document's materials plus one, so an empty
            // catalogue gives 1. Gaps left by deleted numbers are not reused.
            int result = 0;
            foreach (var material in document.Materials)
            {
                result = Math.Max(result, material.Number);
            }
            return result + 1;
        }

        /// <summary>Прономерира легендата 1…n.</summary>
        public static void Renumber(DetailDocumentModel document)
        {
            // Numbers follow the order of DetailRenderer.LegendItems. Materials that this list
            // leaves out keep their old numbers.
            int number = 1;
            foreach (var material in DetailRenderer.LegendItems(document))
            {
                material.Number = number++;
            }
        }

        /// <summary>Следващата свободна група от статии.</summary>
        public static int NextGroup(DetailDocumentModel document)
        {
            // Scans every view's shapes for the highest group and adds one, so the result is never
            // 0, which CreateBlock gives to block copies.
            int result = 0;
            foreach (var view in document.Views)
            {
                foreach (var shape in view.Shapes)
                {
                    result = Math.Max(result, shape.Group);
                }
            }
            return result + 1;
        }

        /// <summary>Колко статии използват материала.</summary>
        public static int UsageOf(DetailDocumentModel document, string materialId)
        {
            // Counts only shapes inside views, by exact Id. Shapes inside block definitions are
            // not counted.
            int count = 0;
            foreach (var view in document.Views)
            {
                foreach (var shape in view.Shapes)
                {
                    if (shape.Material == materialId)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>Създава блок от подадените статии.</summary>
        public static DetailBlock CreateBlock(DetailDocumentModel document, string name,
            IEnumerable<DetailShape> shapes, SketchPoint origin)
        {
            // The block gets a random Id and is added to the document's blocks. The source shapes
            // are not changed.
            var block = new DetailBlock { Id = NewId(), Name = name ?? string.Empty };
            foreach (var source in shapes)
            {
                var copy = source.Clone();
                // Group and layer are cleared on the copy, because block contents are not grouped
                // with or placed on the drawing's layers.
                copy.Group = 0;
                copy.Layer = string.Empty;
                // Moves the copy by -origin, so the chosen origin becomes the block's point (0,0).
                DetailGeometry.Move(copy, -origin.X, -origin.Y);
                block.Shapes.Add(copy);
            }
            document.Blocks.Add(block);
            return block;
        }
    }
}
