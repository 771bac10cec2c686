/*
 * Builds the side panel of an open detail as a two-column grid: the editor canvas fills the first
 * column and a scrollable stack of sections fills a fixed-width second column. Whenever the view
 * model reports a change, the whole stack is cleared and rebuilt from the current document,
 * selection and settings. It shows the view section first, then either the selected shapes'
 * properties or the defaults for new elements, then the drawing layers. Each control is made by a
 * helper that adds a labelled row and sends edits back through Do, so a change event raised during
 * the panel's own edit does not rebuild the panel. Edits that would rebuild while a combo box is
 * still handling its input are deferred with a background-priority dispatcher call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PEActs;
using PEDetail;
using PETheme.Controls;

#nullable enable

namespace PEDetailView {
    /// <summary>Отворен детайл: платно вляво, панел с параметри и слоеве вдясно.</summary>
    public sealed class DetailWorkspace : Grid {
        /// <summary>
        /// Supplies the document, selection, settings and editor that every build reads, and
        /// receives every edit the panel makes.
        /// </summary>
        readonly DetailViewModel _viewModel;
        /// <summary>
        /// Vertical stack that all sections and rows are appended to in call order; Rebuild clears
        /// it before filling it again.
        /// </summary>
        readonly StackPanel _panel;
        /// <summary>
        /// True only while Do runs an edit started from the panel; ScheduleRebuild ignores change
        /// events during that time, so the control being edited is not replaced under the cursor.
        /// </summary>
        bool _applying;
        /// <summary>
        /// True from the moment a rebuild is queued until it runs, so a burst of change events
        /// produces a single rebuild.
        /// </summary>
        bool _pending;
        /// <summary>
        /// Tag of the "more from the library" entry in material lists; handlers check for it before
        /// treating a tag as a material id.
        /// </summary>
        const string FromLibrary = "+";

        public DetailWorkspace(DetailViewModel viewModel) {
            _viewModel = viewModel;
            ColumnDefinitions.Add(new ColumnDefinition());
            // The first column has no fixed width and takes whatever the fixed panel column
            // leaves.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(312) });
            // The editor gets no column set, so it sits in column 0.
            Children.Add(viewModel.Editor);

            _panel = new StackPanel { Margin = new Thickness(16, 6, 16, 16) };
            var dock = new Border {
                BorderThickness = new Thickness(1, 0, 0, 0),
                Child = new ScrollViewer {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _panel,
                    Focusable = false
                }
            };
            dock.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Surface");
            dock.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Border");
            SetColumn(dock, 1);
            Children.Add(dock);

            // A change never rebuilds at once; it only queues a rebuild, which ScheduleRebuild may
            // drop.
            viewModel.Changed += (_, _) => ScheduleRebuild();
            // The first build happens on Loaded; until then the panel is empty.
            Loaded += (_, _) => Rebuild();
        }

        /// <summary>Отложено прерисуване - пропуска се, докато панелът сам прилага
        /// промяна или когато прерисуването вече е насрочено.</summary>
        void ScheduleRebuild() {
            // Example: three Changed events in a row: the first sets _pending and queues the work,
            // the next two return here, and one Rebuild runs later at Background priority.
            if (_applying || _pending) return;
            _pending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                // Cleared before Rebuild so that a change raised during or after this rebuild can
                // queue another one.
                _pending = false;
                Rebuild();
            }));
        }

        /// <summary>Промяна от панела - без да го прерисува.</summary>
        void Do(Action action) {
            // The finally block resets the flag even when the action throws; a flag left set would
            // make ScheduleRebuild drop every later change.
            _applying = true;
            try { action(); } finally { _applying = false; }
        }

        /// <summary>
        /// Appends a heading styled by the PE.SectionLabel resource; the top margin separates it
        /// from the section above.
        /// </summary>
        TextBlock Section(string text) {
            var label = new TextBlock { Text = text, Margin = new Thickness(0, 16, 0, 2) };
            label.SetResourceReference(StyleProperty, "PE.SectionLabel");
            _panel.Children.Add(label);
            return label;
        }

        /// <summary>
        /// Appends a small wrapped hint in the muted ink colour below whatever was added last.
        /// </summary>
        void Note(string text) {
            var note = new TextBlock {
                Text = text, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0), FontSize = 12
            };
            note.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            _panel.Children.Add(note);
        }

        /// <summary>
        /// Label in a fixed 104-wide column, control in the rest; the control is returned so a
        /// caller can keep it, as BuildSettings does with the thickness box.
        /// </summary>
        T Row<T>(string label, T control) where T : FrameworkElement {
            var row = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(104) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(new TextBlock {
                Text = label, VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 8, 0),
                FontSize = 12.5
            });
            SetColumn(control, 1);
            row.Children.Add(control);
            _panel.Children.Add(row);
            return control;
        }

        /// <summary>
        /// Tag carries the value a Combo handler receives; the text is indented only when an icon
        /// precedes it.
        /// </summary>
        static ComboBoxItem Item(object tag, string text, UIElement? icon) {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            if (icon != null) content.Children.Add(icon);
            content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(icon == null ? 0 : 8, 0, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis });
            return new ComboBoxItem { Tag = tag, Content = content };
        }

        /// <summary>
        /// Pairs of stored colour value and display name; the value becomes the item tag and the
        /// chip colour.
        /// </summary>
        static readonly string[][] StrokeColors = new[] {
            new[] { "#111111", "Черно" }, new[] { "#555555", "Тъмносиво" }, new[] { "#9AA3AF", "Сиво" },
            new[] { "#C0392B", "Червено" }, new[] { "#D9822B", "Оранжево" }, new[] { "#C9A227", "Жълто" },
            new[] { "#2E7D32", "Зелено" }, new[] { "#1F6FB5", "Синьо" }, new[] { "#1F3A5F", "Тъмносиньо" }, new[] { "#8E44AD", "Лилаво" }
        };
        /// <summary>
        /// Same layout as StrokeColors; the first entry's empty value gives a chip with only a
        /// border, since ColorChip sets no background for an empty colour.
        /// </summary>
        static readonly string[][] FillColors = new[] {
            new[] { "", "Без запълване" },
            new[] { "#FFFFFF", "Бяло" }, new[] { "#E2E2E2", "Светлосиво" }, new[] { "#C6D0DA", "Синкавосиво" },
            new[] { "#9FB0C0", "Стомана" }, new[] { "#F1EFE8", "Замазка" }, new[] { "#FFF1BF", "Светложълто" },
            new[] { "#FDEBD0", "Светлооранжево" }, new[] { "#E6B0AA", "Светлочервено" }, new[] { "#D5E8D4", "Светлозелено" },
            new[] { "#D6E4F0", "Светлосиньо" }, new[] { "#34495E", "Тъмносиньо" }, new[] { "#111111", "Черно" }
        };

        /// <summary>
        /// A 16×16 rounded swatch; an empty or null colour leaves it without a background.
        /// </summary>
        static UIElement ColorChip(string color) {
            var chip = new Border {
                Width = 16, Height = 16, CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1), VerticalAlignment = VerticalAlignment.Center
            };
            chip.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.BorderInput");
            if (!string.IsNullOrEmpty(color)) chip.Background = WpfDetailCanvas.Brush(color);
            return chip;
        }

        /// <summary>
        /// Builds a combo in a labelled row and calls changed with the tag of each new selection
        /// inside Do.
        /// </summary>
        ComboBox Combo(string label, IEnumerable<ComboBoxItem> items, object? selected,
            Action<object> changed) {
            var combo = new ComboBox { MinHeight = 30 };
            foreach (var item in items) {
                combo.Items.Add(item);
                // Equals compares boxed values by value, so a double or enum tag matches an equal
                // selected value; when selected is null, as for mixed values, nothing is selected
                // and the combo shows empty. This runs before the SelectionChanged handler is
                // attached, so the initial selection does not fire changed.
                if (selected != null && Equals(item.Tag, selected)) combo.SelectedItem = item;
            }
            combo.SelectionChanged += (_, _) => {
                // A selection cleared to nothing has no tag to apply.
                if (combo.SelectedItem is not ComboBoxItem item) return;
                Do(() => changed(item.Tag!));
            };
            return Row(label, combo);
        }

        /// <summary>Числово поле - стойността се прилага само при Enter или при напускане
        /// на полето и само ако е променена и се чете като число.</summary>
        TextBox NumberBox(string label, double? value, Action<double> changed) {
            var text = value.HasValue ? DetailDialogs.Number(value.Value) : string.Empty;
            var box = new TextBox { Text = text, MinHeight = 30 };
            Action apply = () => {
                // Example: a box built with 20 shows "20"; leaving it unchanged calls nothing, and
                // typing "abc" fails TryNumber, so nothing is applied and the box keeps "abc".
                if (box.Text == text) return;
                if (!DetailDialogs.TryNumber(box.Text!, out var number)) return;
                text = box.Text!;
                Do(() => changed(number));
            };
            box.LostFocus += (_, _) => apply();
            // Enter applies and is marked handled; the LostFocus that may follow finds the text
            // equal to the stored text and applies nothing again.
            box.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) { apply(); e.Handled = true; } };
            return Row(label, box);
        }

        /// <summary>Текстово поле, по желание с много редове: \n се показва като нов ред и
        /// се записва обратно като \n.</summary>
        TextBox TextField(string label, string? value, bool multiline, Action<string> changed) {
            // The stored text uses \n, and the box shows Environment.NewLine, which is \r\n on
            // .NET Framework. The comparison below is therefore made on the displayed form, and
            // \r\n is turned back into \n before saving.
            var text = (value ?? string.Empty).Replace("\n", Environment.NewLine);
            var box = new TextBox {
                Text = text, MinHeight = 30, AcceptsReturn = multiline,
                TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
                MaxHeight = 150, VerticalScrollBarVisibility = multiline
                    ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled
            };
            Action apply = () => {
                if (box.Text == text) return;
                text = box.Text!;
                Do(() => changed(text.Replace("\r\n", "\n")));
            };
            box.LostFocus += (_, _) => apply();
            // In a multiline box Enter inserts a new line because AcceptsReturn is set, so only
            // single-line fields apply on Enter.
            if (!multiline)
                box.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) { apply(); e.Handled = true; } };
            return Row(label, box);
        }

        /// <summary>
        /// A null value, as Common gives for mixed values, shows the undetermined state; after a
        /// click a null state is passed on as false.
        /// </summary>
        CheckBox Check(string label, string text, bool? value, Action<bool> changed) {
            var box = new CheckBox {
                Content = text, IsChecked = value, VerticalAlignment = VerticalAlignment.Center
            };
            box.Click += (_, _) => Do(() => changed(box.IsChecked ?? false));
            return Row(label, box);
        }

        /// <summary>
        /// Palette entries first, then the current colour if the palette lacks it (compared
        /// ignoring case), so it can still be shown as selected, then the "?" entry that asks for
        /// any colour.
        /// </summary>
        List<ComboBoxItem> ColorItems(string[][] colors, string? current) {
            var items = colors.Select(color => Item(color[0], color[1], ColorChip(color[0]))).ToList();
            if (current != null && !colors.Any(color =>
                string.Equals(color[0], current, StringComparison.OrdinalIgnoreCase)))
                items.Add(Item(current, current, ColorChip(current)));
            items.Add(Item("?", "Друг цвят…", null));
            return items;
        }

        /// <summary>
        /// Palette tags go straight to apply. The "?" tag prompts for a value prefilled with "#". A
        /// cancelled prompt, which returns null, applies nothing, and text that
        /// SketchColors.Normalize rejects shows an alert and applies nothing.
        /// </summary>
        void PickColor(object tag, Action<string> apply) {
            var color = (string)tag;
            if (color == "?") {
                var typed = DetailDialogs.Prompt("Цвят като #RRGGBB (например #C0392B):", "Друг цвят", "#");
                if (typed == null) return;
                color = SketchColors.Normalize(typed, null)!;
                if (color == null) {
                    DetailDialogs.Alert("Цветът е шест шестнайсетични цифри след „#“ - например #C0392B.", "Друг цвят");
                    return;
                }
            }
            apply(color);
        }

        /// <summary>Материалите на детайла, по желание с „без материал“, и вход към базата.</summary>
        List<ComboBoxItem> MaterialItems(bool withNone) {
            var items = new List<ComboBoxItem>();
            if (withNone) items.Add(Item(string.Empty, "Без материал", null));
            foreach (var material in _viewModel.Document.Materials)
                items.Add(Item(material.Id,
                    (material.Number > 0 ? material.Number + ". " : string.Empty) + material.Name,
                    new MaterialSwatch(material)));
            items.Add(Item(FromLibrary, "Още от базата…", null));
            return items;
        }

        /// <summary>Диалогът се отваря след края на входа на комбото.</summary>
        void PickFromLibrary(Action<string>? use) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                var id = _viewModel.AddFromLibrary();
                if (id != null && use != null) use(id);
                Rebuild();
            }));
        }

        /// <summary>
        /// Line weights in mm; the double itself is the combo tag, so a shape's weight is shown
        /// selected only when it equals one of these exactly.
        /// </summary>
        static readonly double[] Weights = { 0.10, 0.13, 0.18, 0.25, 0.35, 0.50, 0.70, 1.00 };

        static IEnumerable<ComboBoxItem> WeightItems()
            => Weights.Select(w => Item(w, DetailDialogs.Number(w) + " mm", null));

        static IEnumerable<ComboBoxItem> DashItems()
            => new[] {
                Item(SketchDash.Solid, "Плътна", null),
                Item(SketchDash.Dashed, "Прекъсната", null),
                Item(SketchDash.Dotted, "Точки", null),
                Item(SketchDash.DashDot, "Осова", null)
            };

        static IEnumerable<ComboBoxItem> SideItems()
            => new[] {
                Item(DetailBandSide.Left, "Вляво от посоката (нагоре)", null),
                Item(DetailBandSide.Right, "Вдясно от посоката (надолу)", null),
                Item(DetailBandSide.Center, "По оста", null)
            };

        static IEnumerable<ComboBoxItem> PatternItems()
            => DetailPatterns.All.Select(pattern => Item(pattern, DetailPatterns.NameOf(pattern), null));

        /// <summary>
        /// Returns the value all shapes share, or null when the list is empty or any value differs.
        /// Example: thicknesses 20 and 20 give 20, while 20 and 30 give null, and the control shows
        /// blank.
        /// </summary>
        static object? Common(IList<DetailShape> shapes, Func<DetailShape, object?> value) {
            if (shapes.Count == 0) return null;
            var first = value(shapes[0]);
            foreach (var shape in shapes) if (!Equals(value(shape), first)) return null;
            return first;
        }

        /// <summary>
        /// Lowercase name of a kind for headings; the default arm covers Block and any other kind.
        /// </summary>
        static string KindName(DetailShapeKind kind) => kind switch {
            DetailShapeKind.Line => "линия", DetailShapeKind.Polyline => "начупена линия",
            DetailShapeKind.Rectangle => "правоъгълник", DetailShapeKind.Ellipse => "окръжност",
            DetailShapeKind.Arc => "дъга", DetailShapeKind.Band => "слой", DetailShapeKind.Text => "текст",
            DetailShapeKind.TextBlock => "забележки", DetailShapeKind.Dimension => "размер",
            DetailShapeKind.Level => "кота", DetailShapeKind.Leader => "изнесен надпис",
            DetailShapeKind.Position => "позиция", DetailShapeKind.Slope => "наклон",
            DetailShapeKind.BreakLine => "прекъсване", _ => "блок"
        };

        void Rebuild() {
            _panel.Children.Clear();
            var document = _viewModel.Document;
            // With no document the panel stays empty.
            if (document == null) return;

            BuildView(document);
            // The selection is copied to a list, so the build works on a fixed snapshot of it.
            if (_viewModel.Selection.Count > 0)
                BuildSelection(document, _viewModel.Selection.ToList());
            else
                BuildSettings(document);
            // The layer section is built in both modes, after the selection or settings section.
            BuildLayers(document);
        }

        /// <summary>Площта, в която се чертае, и нейният мащаб.</summary>
        void BuildView(DetailDocumentModel document) {
            Section("ИЗГЛЕД");
            // Views are tagged with the view object itself, so the active view is matched by
            // Equals on the view.
            var views = document.Views.Select(view => Item(view,
                view.Paper ? "Лист (М 1:1)" : view.Name + "  ·  " + view.ScaleText, null));
            Combo("Чертае се в", views, _viewModel.Editor.ActiveView,
                tag => Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() => _viewModel.SetActiveView((DetailView)tag))));

            // The scale row and buttons refer to the selected view when there is one, otherwise to
            // the active view; a paper view ends the section here.
            var active = _viewModel.Editor.SelectedView ?? _viewModel.Editor.ActiveView;
            if (active == null || active.Paper) return;
            var scales = DetailViewModel.Scales.ToList();
            // A current scale not in the standard list (within 1e-9) is added and sorted in, so it
            // can appear as the selected item.
            if (!scales.Any(scale => Math.Abs(scale - active.Scale) < 1e-9)) scales.Add(active.Scale);
            scales.Sort();
            Combo("Мащаб", scales.Select(scale => Item(scale, "М 1:" + DetailDialogs.Number(scale), null)),
                active.Scale, tag => {
                var chosen = (double)tag;
                // BeginInvoke - промяната прерисува панела, а комбото още не е
                // свършило входа си.
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() => _viewModel.SetViewScale(active, chosen)));
            });

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            // Local helper that adds one padded button with a tooltip to the button row.
            Action<string, string, Action> on = (text, tip, action) => {
                var button = new Button {
                    Content = text, Margin = new Thickness(0, 0, 6, 0),
                    Padding = new Thickness(10, 4, 10, 4), ToolTip = tip
                };
                button.Click += (_, _) => action();
                buttons.Children.Add(button);
            };
            // These buttons act on the view captured when the panel was built, not on whatever is
            // active at click time.
            on("Свойства", "Заглавие, мащаб, място и размер на площта",
                () => _viewModel.EditView(active));
            on("Дублирай", "Копие на площта с елементите ѝ", () => _viewModel.DuplicateView(active));
            on("Изтрий", "Изтрива площта с елементите ѝ", () => _viewModel.DeleteView(active));
            _panel.Children.Add(buttons);

            // The hint is shown only when a view itself is selected, not when one is merely
            // active.
            if (_viewModel.Editor.SelectedView != null)
                Note("Площта е избрана: влачете етикета или рамката ѝ, за да я преместите; " +
                     "дръжките я преоразмеряват; Delete я изтрива.");
        }

        void BuildSettings(DetailDocumentModel document) {
            // Settings are edited in place, and each handler then calls SettingsChanged to report
            // the change.
            var settings = _viewModel.Settings;
            Section("НОВ СЛОЙ");
            // Declared before the material combo so its handler can reach the box that is created
            // after it.
            TextBox? thickness = null;
            Combo("Материал", MaterialItems(false), settings.Material, tag => {
                // With a null callback, the library material is only added to the document; the
                // default material is not switched to it.
                if ((string)tag == FromLibrary) { PickFromLibrary(null); return; }
                _viewModel.SetMaterial((string)tag);
                // Because the edit runs inside Do, no rebuild follows, so the box is refreshed by
                // hand from settings.Thickness after SetMaterial.
                if (thickness != null) thickness.Text = DetailDialogs.Number(settings.Thickness);
            });
            thickness = NumberBox("Дебелина, mm", settings.Thickness, value => {
                // Zero or negative values leave the old thickness, though SettingsChanged is still
                // called.
                if (value > 0) settings.Thickness = value;
                _viewModel.SettingsChanged();
            });
            Combo("Страна", SideItems(), settings.Side, tag => {
                settings.Side = (DetailBandSide)tag;
                _viewModel.SettingsChanged();
            });

            Section("НОВИ ЛИНИИ И КОНТУРИ");
            Combo("Цвят", ColorItems(StrokeColors, settings.Stroke), settings.Stroke,
                tag => PickColor(tag, color => { settings.Stroke = color; _viewModel.SettingsChanged(); }));
            Combo("Дебелина", WeightItems(), settings.Weight, tag => {
                settings.Weight = (double)tag;
                _viewModel.SettingsChanged();
            });
            Combo("Вид", DashItems(), settings.Dash, tag => {
                settings.Dash = (SketchDash)tag;
                _viewModel.SettingsChanged();
            });
            Combo("Запълване", ColorItems(FillColors, settings.Fill), settings.Fill,
                tag => PickColor(tag, color => { settings.Fill = color; _viewModel.SettingsChanged(); }));
            Combo("Шарка", PatternItems(), settings.Pattern, tag => {
                settings.Pattern = (DetailPattern)tag;
                _viewModel.SettingsChanged();
            });
            Check("Стрелки", "в началото", settings.StartArrow, value => {
                settings.StartArrow = value;
                _viewModel.SettingsChanged();
            });
            Check(string.Empty, "в края", settings.EndArrow, value => {
                settings.EndArrow = value;
                _viewModel.SettingsChanged();
            });

            Section("НАДПИСИ И РАЗМЕРИ");
            NumberBox("Букви, mm", settings.Size, value => {
                if (value > 0) settings.Size = value;
                _viewModel.SettingsChanged();
            });
            Check("Размери", "успоредни на точките", settings.AlignedDimensions, value => {
                settings.AlignedDimensions = value;
                _viewModel.SettingsChanged();
            });

            Section("ЧЕРТАНЕ");
            // The first entry, tagged with string.Empty, is shown selected when settings.Layer
            // holds string.Empty.
            var layers = new List<ComboBoxItem> { Item(string.Empty, "Според вида на елемента", null) };
            layers.AddRange(document.Layers.Select(layer => Item(layer.Id, layer.Name, null)));
            Combo("Слой", layers, settings.Layer, tag => {
                settings.Layer = (string)tag;
                _viewModel.SettingsChanged();
            });
            // A step of zero or less shows an empty box; a negative entry is stored as 0.
            NumberBox("Мрежа, mm", settings.GridStep > 0 ? (double?)settings.GridStep : null,
                value => { settings.GridStep = Math.Max(0, value); _viewModel.SettingsChanged(); });
            Note("Мрежата е в истински милиметри; празно - според мащаба на изгледа.");
        }

        void BuildSelection(DetailDocumentModel document, List<DetailShape> shapes) {
            var kinds = shapes.Select(shape => shape.Kind).Distinct().ToList();
            // Example headings: one line gives "ИЗБРАНО: ЛИНИЯ", three rectangles give "ИЗБРАНИ: 3
            // × ПРАВОЪГЪЛНИК", and five mixed shapes give "ИЗБРАНИ: 5 ЕЛЕМЕНТА".
            Section(shapes.Count == 1
                ? "ИЗБРАНО: " + KindName(kinds[0]).ToUpper()
                : "ИЗБРАНИ: " + shapes.Count + (kinds.Count == 1
                    ? " × " + KindName(kinds[0]).ToUpper() : " ЕЛЕМЕНТА"));
            BuildSizes(shapes, kinds.Count == 1);

            var band = kinds.Contains(DetailShapeKind.Band);
            var closed = shapes.Any(shape => shape.IsClosedContour);
            var hasText = shapes.Any(shape => shape.HasText);
            // Стрелките се предлагат само за линии и незатворени начупени линии.
            var withArrows = shapes.Any(shape => shape.Kind == DetailShapeKind.Line
                || (shape.Kind == DetailShapeKind.Polyline && !shape.Closed));

            // Material is offered when any shape is a closed contour or a balloon. The assigning
            // lambda re-checks each shape, so other shapes in a mixed selection keep their
            // material.
            var takesMaterial = closed || kinds.Contains(DetailShapeKind.Position);
            if (takesMaterial)
                Combo("Материал", MaterialItems(true),
                    Common(shapes, shape => shape.Material),
                    tag => {
                        // Kept as a delegate so the same assignment serves both a listed material
                        // and one added from the library after the dialog.
                        Action<string?> assign = id =>
                            _viewModel.Apply(shape => {
                                if (shape.IsClosedContour || shape.Kind == DetailShapeKind.Position)
                                    shape.Material = id;
                            });
                        if ((string)tag == FromLibrary) PickFromLibrary(assign);
                        else assign((string)tag);
                    });
            if (band) {
                // Common returns a boxed double or null, so `as double?` leaves the box empty when
                // the thicknesses differ. Only bands with a positive value are changed.
                NumberBox("Дебелина, mm", Common(shapes, shape => shape.Thickness) as double?,
                    value => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Band && value > 0) shape.Thickness = value;
                    }));
                Combo("Страна", SideItems(), Common(shapes, shape => shape.Side),
                    tag => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Band) shape.Side = (DetailBandSide)tag;
                    }));
            }
            if (hasText) {
                // The text field is multiline when any note, leader or text shape is selected.
                var note = shapes.Any(shape => shape.Kind == DetailShapeKind.TextBlock
                    || shape.Kind == DetailShapeKind.Leader || shape.Kind == DetailShapeKind.Text);
                TextField("Текст", Common(shapes, shape => shape.Text) as string, note,
                    value => _viewModel.Apply(shape => { if (shape.HasText) shape.Text = value; }));
                // Prefix and alignment apply only to dimension shapes, so they appear only when a
                // dimension is selected.
                if (kinds.Contains(DetailShapeKind.Dimension)) {
                    TextField("Пред числото", Common(shapes, shape => shape.Prefix) as string, false,
                        value => _viewModel.Apply(shape => {
                            if (shape.Kind == DetailShapeKind.Dimension) shape.Prefix = value;
                        }));
                    Check("Размер", "успореден на точките", Common(shapes, shape => shape.Aligned) as bool?,
                        value => _viewModel.Apply(shape => {
                            if (shape.Kind == DetailShapeKind.Dimension) shape.Aligned = value;
                        }));
                    Note("Празен текст показва измерената дължина. Пред числото: ø, R, ≥.");
                }
                NumberBox("Букви, mm", Common(shapes, shape => shape.Size) as double?,
                    value => _viewModel.Apply(shape => { if (value > 0) shape.Size = value; }));
                Check("Шрифт", "получер", Common(shapes, shape => shape.Bold) as bool?,
                    value => _viewModel.Apply(shape => shape.Bold = value));
                // The width row appears only when a note is selected; a negative width is stored
                // as 0.
                if (kinds.Contains(DetailShapeKind.TextBlock))
                    NumberBox("Ширина, mm", Common(shapes, shape => shape.Width) as double?,
                        value => _viewModel.Apply(shape => {
                            if (shape.Kind == DetailShapeKind.TextBlock) shape.Width = Math.Max(0, value);
                        }));
            }
            // Angle is shared by text and block shapes; the lambda skips every other kind.
            if (kinds.Contains(DetailShapeKind.Text) || kinds.Contains(DetailShapeKind.Insert))
                NumberBox("Ъгъл, °", Common(shapes, shape => shape.Angle) as double?,
                    value => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Text || shape.Kind == DetailShapeKind.Insert)
                            shape.Angle = value;
                    }));
            if (kinds.Contains(DetailShapeKind.Insert)) {
                // Blocks are tagged by id; a block id missing from document.Blocks leaves the
                // combo empty.
                Combo("Блок", document.Blocks.Select(block => Item(block.Id, block.Name, null)),
                    Common(shapes, shape => shape.Block),
                    tag => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Insert) shape.Block = (string)tag;
                    }));
                // Only blocks accept a new factor, and only a positive one.
                NumberBox("Мащаб", Common(shapes, shape => shape.Factor) as double?,
                    value => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Insert && value > 0) shape.Factor = value;
                    }));
                Check("Огледало", "обърнат", Common(shapes, shape => shape.Mirror) as bool?,
                    value => _viewModel.Apply(shape => {
                        if (shape.Kind == DetailShapeKind.Insert) shape.Mirror = value;
                    }));
            }

            Section("ЛИНИЯ");
            // The line settings below are applied to every selected shape, with no kind check.
            var stroke = Common(shapes, shape => shape.Stroke) as string;
            Combo("Цвят", ColorItems(StrokeColors, stroke), stroke,
                tag => PickColor(tag, color => _viewModel.Apply(shape => shape.Stroke = color)));
            Combo("Дебелина", WeightItems(), Common(shapes, shape => shape.Weight),
                tag => _viewModel.Apply(shape => shape.Weight = (double)tag));
            Combo("Вид", DashItems(), Common(shapes, shape => shape.Dash),
                tag => _viewModel.Apply(shape => shape.Dash = (SketchDash)tag));
            if (withArrows) {
                Check("Стрелки", "в началото", Common(shapes, shape => shape.StartArrow) as bool?,
                    value => _viewModel.Apply(shape => shape.StartArrow = value));
                Check(string.Empty, "в края", Common(shapes, shape => shape.EndArrow) as bool?,
                    value => _viewModel.Apply(shape => shape.EndArrow = value));
            }
            if (band) Note("Слоят с материал взима линията, запълването и шарката от материала.");
            // Fill and pattern appear only when a non-band closed contour is selected; bands take
            // these from their material, as the note above says.
            if (shapes.Any(shape => shape.IsClosedContour && shape.Kind != DetailShapeKind.Band)) {
                var fill = Common(shapes, shape => shape.Fill) as string;
                Combo("Запълване", ColorItems(FillColors, fill), fill,
                    tag => PickColor(tag, color => _viewModel.Apply(
                        shape => { if (shape.IsClosedContour) shape.Fill = color; })));
                Combo("Шарка", PatternItems(), Common(shapes, shape => shape.Pattern),
                    tag => _viewModel.Apply(shape => {
                        if (shape.IsClosedContour) shape.Pattern = (DetailPattern)tag;
                    }));
            }

            Section("СЛОЙ НА ЧЕРТЕЖА");
            // A shape whose layer is not found counts as string.Empty. If the shapes are on
            // different layers, Common gives null and no layer is shown selected.
            var layerId = Common(shapes,
                shape => document.FindLayer(shape.Layer)?.Id ?? string.Empty);
            Combo("Слой", document.Layers.Select(item => Item(item.Id, item.Name, null)), layerId,
                tag => _viewModel.Apply(shape => shape.Layer = (string)tag));
            // A group value of 0 means the shape belongs to no group.
            if (shapes.Any(shape => shape.Group != 0))
                Note("Част от избраното е в група - избира се и се мести заедно (Ctrl+Shift+G я разделя).");
        }

        /// <summary>Числовите размери на избраното - само когато всички елементи са от един
        /// вид и с еднакъв брой размери; скосяването се пропуска.</summary>
        void BuildSizes(List<DetailShape> shapes, bool sameKind) {
            // shapes[0] exists because this is only reached with a non-empty selection.
            var sizes = DetailSizes.Of(shapes[0]);
            // Every shape must share one kind and give the same number of sizes, because each row
            // reads the same position from every shape.
            if (!sameKind || sizes.Count == 0
                || shapes.Any(shape => DetailSizes.Of(shape).Count != sizes.Count)) return;
            for (var i = 0; i < sizes.Count; i++) {
                // A copy of the loop variable. Without it, the lambdas below would capture the
                // shared counter and read position sizes.Count after the loop.
                var position = i;
                var kind = sizes[i].Kind;
                var index = sizes[i].Index;
                // Skew sizes get no row.
                if (kind == DetailSizeKind.Skew) continue;
                // Angles keep their plain name; every other size gets ", mm".
                var text = kind == DetailSizeKind.Angle ? sizes[i].Name : sizes[i].Name + ", mm";
                NumberBox(text,
                    Common(shapes, shape => Math.Round(DetailSizes.Of(shape)[position].Value, 3)) as double?,
                    entered => _viewModel.Apply(shape => DetailSizes.Set(shape, kind, index, entered)));
            }
            Note("Размерите са истински милиметри. Задават се и върху чертежа - щракнете числото до елемента.");
        }

        /// <summary>Бутон с икона и подсказка в реда на слой; неактивният е притъмнен.</summary>
        static Button IconButton(string icon, string tip, bool dimmed) {
            // Not focusable, so clicking it does not take focus from a field; the dimmed state
            // only lowers opacity.
            var button = new Button { ToolTip = tip, Focusable = false, Width = 28, Height = 28 };
            button.Opacity = dimmed ? 0.4 : 1;
            global::PETheme.Controls.Ui.SetIcon(button, icon);
            button.SetResourceReference(StyleProperty, "PE.Button.Icon");
            return button;
        }

        void BuildLayers(DetailDocumentModel document) {
        Section("СЛОЕВЕ НА ЧЕРТЕЖА");
        var current = _viewModel.CurrentLayer;
        // Iterates a copy of the layer list.
        foreach (var layer in document.Layers.ToList()) {
            var item = layer;
            // The current layer is found by reference comparison with the view model's
            // CurrentLayer; null there means no layer is current.
            var selected = item == current;
            var count = DetailRules.ShapesOnLayer(document, layer).Count;
            var row = new DockPanel { Margin = new Thickness(-4, 2, 0, 0) };

            var visible = IconButton(layer.Visible ? "visibility" : "visibility_off",
                layer.Visible ? "Слоят се вижда - щракнете, за да го скриете"
                    : "Слоят е скрит - щракнете, за да го покажете", !layer.Visible);
            var lockButton = IconButton(layer.Locked ? "lock" : "lock_open",
                layer.Locked ? "Заключен - елементите му не се избират; щракнете, за да го отключите"
                    : "Отключен - щракнете, за да го заключите", !layer.Locked);
            var more = IconButton("more_vert", "Още: преименуване, избор на елементите, подреждане, изтриване", false);
            // Each click flips the state captured in `item`; the row is rebuilt to show the new
            // icon.
            visible.Click += (_, _) => _viewModel.SetLayerVisible(item, !item.Visible);
            lockButton.Click += (_, _) => _viewModel.SetLayerLocked(item, !item.Locked);
            more.Click += (_, _) => {
                // A fresh menu is built on every click and opened below the button.
                var menu = _viewModel.BuildLayerMenu(item);
                menu.PlacementTarget = more;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
            };
            var countLabel = new TextBlock {
                Text = count.ToString(), VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12, Margin = new Thickness(6, 0, 2, 0), ToolTip = "Елементи в слоя"
            };
            countLabel.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");

            var name = new TextBlock {
                Text = layer.Name + (layer.Print ? string.Empty : "  (не се печата)"),
                VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal,
                Opacity = layer.Visible ? 1 : 0.5,
                Margin = new Thickness(4, 0, 0, 0), Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = selected
                    ? "Текущ слой - новите елементи отиват в него. Щракнете пак за „според вида на елемента“; двоен клик преименува."
                    : "Щракнете, за да стане текущ за новите елементи; двоен клик преименува; десен бутон - меню."
            };
            if (selected) name.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Primary");
            // Single click makes the layer current; double click renames it. The first press of a
            // double click arrives with ClickCount 1, so it still reaches SetCurrentLayer.
            name.MouseLeftButtonDown += (_, e) => {
                if (e.ClickCount == 2) _viewModel.RenameLayer(item);
                else _viewModel.SetCurrentLayer(item);
                e.Handled = true;
            };
            // The empty placeholder menu is replaced with a fresh layer menu each time one is
            // about to open.
            row.ContextMenuOpening += (_, _) => row.ContextMenu = _viewModel.BuildLayerMenu(item);
            row.ContextMenu = new ContextMenu();

            // A transparent background makes the whole row, including empty space, hit-testable
            // for right clicks.
            row.Background = System.Windows.Media.Brushes.Transparent;
            // DockPanel docks children in the order they are added, so visibility sits leftmost,
            // the menu button rightmost, the count just inside it, and the name, added last, fills
            // the rest.
            DockPanel.SetDock(visible, Dock.Left);
            DockPanel.SetDock(lockButton, Dock.Left);
            DockPanel.SetDock(more, Dock.Right);
            DockPanel.SetDock(countLabel, Dock.Right);
            row.Children.Add(visible);
            row.Children.Add(lockButton);
            row.Children.Add(more);
            row.Children.Add(countLabel);
            row.Children.Add(name);
            _panel.Children.Add(row);
        }

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        var add = new Button { Content = "Нов слой", Margin = new Thickness(0, 0, 6, 0),
            Padding = new Thickness(10, 4, 10, 4) };
        var edit = new Button { Content = "Слоеве…", Margin = new Thickness(0, 0, 6, 0),
            Padding = new Thickness(10, 4, 10, 4),
            ToolTip = "Всички слоеве в таблица - имена, показване, заключване, печат и подреждане" };
        add.Click += (_, _) => _viewModel.AddLayer();
        edit.Click += (_, _) => _viewModel.EditLayers();
        actions.Children.Add(add);
        actions.Children.Add(edit);
        // "Show all" appears only when at least one layer is hidden.
        if (document.Layers.Any(layer => !layer.Visible)) {
            var show = new Button { Content = "Покажи всички", Padding = new Thickness(10, 4, 10, 4) };
            show.Click += (_, _) => _viewModel.ShowAllLayers();
            actions.Children.Add(show);
        }
        _panel.Children.Add(actions);

        // The closing hint depends on whether a current layer is set, and names it when there is
        // one.
        Note(current == null
            ? "Новите елементи отиват в слой според вида си (размерите в „Размери“, слоевете " +
              "в „Изолации и покрития“…). Щракнете име на слой, за да чертаете само в него."
            : "Чертае се в слоя „" + current.Name + "“. Щракнете името му пак, за да се върне " +
              "изборът според вида на елемента.");
        }
    }
}
