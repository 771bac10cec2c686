/*
 * Edits a list of rebar positions that are parsed from a notation string and optional shape
 * models, and rebuilds both into Result when the user applies. The constructor builds one radio
 * button per RebarShapeKind, loads the positions and selects the first one. That selection drives
 * ShowPosition through the list's selection event. ShowPosition copies the selected item into the
 * input boxes while the _loading flag is set, and every later edit flows back through
 * Input_Changed into the same item before Redraw refreshes the sketch and summary. Shapes are tied
 * to positions by list index, both when loading and when building the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using EldaDor;
using PETheme.Controls;

namespace EldaDorView
{
    /// <summary>
    /// Редакция на пълна армировка: списък от позиции и избрана схема с контури.
    /// </summary>
    public partial class RebarEditorDialog : DialogWindow
    {
        /// <summary>
        /// Backs PositionsList. Each item holds both the notation fields and the chosen shape with
        /// its sides A, B and C, and its index in this collection becomes the shape's position
        /// number.
        /// </summary>
        readonly ObservableCollection<RebarPositionItem> _positions = new ObservableCollection<RebarPositionItem>();
        /// <summary>
        /// Lets ShowPosition check the button for a position's kind directly, without searching
        /// ShapePanel.
        /// </summary>
        readonly Dictionary<RebarShapeKind, RadioButton> _shapeButtons = new Dictionary<RebarShapeKind, RadioButton>();
        /// <summary>
        /// True while ShowPosition writes into the inputs. Setting those boxes and buttons fires
        /// TextChanged, SelectionChanged and Checked, and without this flag Input_Changed and
        /// ChangeShape would write half-updated values back into the item.
        /// </summary>
        bool _loading;

        public RebarEditorDialog(string text, IList<RebarShapeModel> shapes)
        {
            InitializeComponent();

            // Iterates every enum value, so ShapePanel gets one button per kind in declaration
            // order, laid out seven per row by its UniformGrid.
            foreach (RebarShapeKind kind in Enum.GetValues(typeof(RebarShapeKind)))
            {
                RebarShapeKind k = kind;
                var stack = new StackPanel();
                // The thumbnail is the default shape for a 100 cm bar with labels off, so it shows
                // only the outline.
                stack.Children.Add(new RebarSketch { Shape = RebarShapeModel.CreateDefault(0, kind, 100), ShowLabels = false, StrokeThickness = 2, Width = 58, Height = 26, Margin = new Thickness(0, 2, 0, 3) });
                stack.Children.Add(new TextBlock { Text = ShortName(kind), HorizontalAlignment = HorizontalAlignment.Center, FontSize = 11 });
                var button = new RadioButton
                {
                    Content = stack,
                    ToolTip = QuantitiesText.Describe(kind),
                    GroupName = "RebarShape",
                    Style = (Style)FindResource("PE.Segment"),
                    Height = double.NaN,
                    Padding = new Thickness(4, 4, 4, 4)
                };
                AutomationProperties.SetName(button, QuantitiesText.Describe(kind));
                // Reaches ChangeShape with this button's kind; ChangeShape ignores checks made
                // while ShowPosition is filling the inputs.
                button.Checked += (a, b) => ChangeShape(k);
                _shapeButtons[kind] = button;
                this.ShapePanel.Children.Add(button);
            }

            LoadPositions(text, shapes);
            PositionsList.ItemsSource = _positions;
            // Selecting index 0 raises SelectionChanged, which shows the first position;
            // LoadPositions guarantees there is at least one.
            PositionsList.SelectedIndex = 0;
            Loaded += (a, b) =>
            {
                CountBox.Focus();
                CountBox.SelectAll();
            };
        }

        public RebarEditResult Result { get; private set; }

        RebarPositionItem Current
        {
            // Null while PositionsList is not yet assigned or nothing is selected; every caller
            // treats null as no position and returns or clears.
            get { return this.PositionsList == null ? null : this.PositionsList.SelectedItem as RebarPositionItem; }
        }

        // ----- списък -----

        void LoadPositions(string text, IList<RebarShapeModel> shapes)
        {
            List<RebarItem> items;
            if (RebarNotation.TryParse(text, out items))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    RebarItem item = items[i];
                    // Shapes are matched by Position equal to the index in the parsed list. When
                    // several share a position the first wins, and when none matches the bar gets
                    // a straight shape built from its length.
                    RebarShapeModel shape = shapes == null ? null : shapes.FirstOrDefault(x => x.Position == i);
                    if (shape == null)
                    {
                        shape = RebarShapeModel.Straight(i, item.BarLength);
                    }
                    _positions.Add(new RebarPositionItem
                    {
                        Multiplier = item.Multiplier,
                        Count = item.Count,
                        Mark = string.IsNullOrEmpty(item.Mark) ? "N" : item.Mark,
                        Diameter = item.Diameter,
                        BarLength = item.BarLength,
                        Kind = shape.Kind,
                        A = shape.A,
                        B = shape.B,
                        C = shape.C
                    });
                }
            }
            else if (!string.IsNullOrWhiteSpace(text))
            {
                // Nothing from an unrecognised text is loaded; the message warns that applying
                // will replace it with the editor's positions.
                ShowError(string.Format("Записът „{0}“ не е разпознат - при запис ще бъде заменен с позициите от редактора.", text.Trim()));
            }
            // Keeps the list from ever being empty, which the first selection and the remove
            // button's one-position minimum rely on.
            if (_positions.Count == 0)
            {
                _positions.Add(CreateDefaultPosition());
            }
        }

        static RebarPositionItem CreateDefaultPosition()
        {
            // A complete straight bar: count 1, mark N, 12 mm, L = 100 cm with A equal to L.
            return new RebarPositionItem { Count = 1, Mark = "N", Diameter = 12, BarLength = 100, Kind = RebarShapeKind.Straight, A = 100 };
        }

        // ----- избраната позиция -----

        void ShowPosition(RebarPositionItem item)
        {
            this._loading = true;
            try
            {
                var culture = CultureInfo.CurrentCulture;
                this.MultiplierBox.Text = item == null ? string.Empty : item.Multiplier.ToString(culture);
                this.CountBox.Text = item == null ? string.Empty : item.Count.ToString(culture);
                this.DiameterBox.Text = item == null ? string.Empty : item.Diameter.ToString("0.#", culture);
                this.LengthBox.Text = FormatDimension(item == null ? 0 : item.BarLength);
                // Maps spellings to MarkBox items: ф or Ф to 1, Ø, ø or ∅ to 2, anything else to
                // N. After the next edit Input_Changed stores the item's own text, so Ф becomes ф.
                this.MarkBox.SelectedIndex = item == null ? 0
                    : item.Mark == "ф" || item.Mark == "Ф" ? 1 : item.Mark == "Ø" || item.Mark == "ø" || item.Mark == "∅" ? 2 : 0;
                this.ABox.Text = FormatDimension(item == null ? 0 : item.A);
                this.BBox.Text = FormatDimension(item == null ? 0 : item.B);
                this.CBox.Text = FormatDimension(item == null ? 0 : item.C);
                if (item != null)
                {
                    // Raises Checked, which reaches ChangeShape while _loading is still true and
                    // so changes nothing.
                    _shapeButtons[item.Kind].IsChecked = true;
                }
                this.UpdateDimensionFields(item == null ? RebarShapeKind.Straight : item.Kind);
            }
            finally
            {
                this._loading = false;
            }
            // Runs after the flag is cleared, and only when filling the inputs did not throw, so
            // the preview reflects the finished values.
            Redraw();
        }

        // Празно, когато стойността не е положителна.
        static string FormatDimension(double value)
        {
            // 12 shows as 12 and 12.34 as 12.3, with the current culture's decimal separator.
            return value <= 0 ? string.Empty : value.ToString("0.#", CultureInfo.CurrentCulture);
        }

        void UpdateDimensionFields(RebarShapeKind kind)
        {
            // A is always shown; B appears for kinds with at least two parameter names and C for
            // three. Hidden boxes keep their text, and Input_Changed still reads them.
            int parameters = RebarShapeModel.ParameterNames(kind).Count;
            this.BPanel.Visibility = parameters >= 2 ? Visibility.Visible : Visibility.Collapsed;
            this.CPanel.Visibility = parameters >= 3 ? Visibility.Visible : Visibility.Collapsed;
        }

        void PositionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowPosition(this.Current);
            // Removal is disabled while only one position remains, matching the guard in
            // RemovePositionButton_Click.
            RemovePositionButton.IsEnabled = _positions.Count > 1;
        }

        void AddPositionButton_Click(object sender, RoutedEventArgs e)
        {
            var item = CreateDefaultPosition();
            _positions.Add(item);
            // Selecting the new item shows it through SelectionChanged before focus moves to the
            // count box.
            PositionsList.SelectedItem = item;
            CountBox.Focus();
            CountBox.SelectAll();
        }

        void RemovePositionButton_Click(object sender, RoutedEventArgs e)
        {
            var item = Current;
            if (item == null || _positions.Count <= 1)
            {
                return;
            }
            int index = _positions.IndexOf(item);
            _positions.Remove(item);
            // Keeps the selection at the same index, or moves it to the last item when the removed
            // one was last: removing index 2 of three selects index 1.
            PositionsList.SelectedIndex = Math.Min(index, _positions.Count - 1);
        }

        static string ShortName(RebarShapeKind kind)
        {
            switch (kind)
            {
                case RebarShapeKind.Straight: return "Прав";
                case RebarShapeKind.Hook: return "Г";
                case RebarShapeKind.Bracket: return "П";
                case RebarShapeKind.Step: return "Z";
                case RebarShapeKind.Stirrup: return "Стреме";
                case RebarShapeKind.BentUp: return "Отклонен";
                case RebarShapeKind.Cranked: return "Кобилица";
                case RebarShapeKind.Chair: return "Столче";
                case RebarShapeKind.Link: return "Фиба";
                case RebarShapeKind.Trough: return "Корито";
                case RebarShapeKind.LyingU: return "Лежащо П";
                case RebarShapeKind.Stair: return "Стълбищен";
                case RebarShapeKind.StairHook: return "Ст. с кука";
                case RebarShapeKind.SSpacer: return "S-ка";
                // Kinds without a short label fall back to their full description.
                default: return QuantitiesText.Describe(kind);
            }
        }

        void ChangeShape(RebarShapeKind kind)
        {
            var item = Current;
            // Returns while ShowPosition is checking buttons, when nothing is selected, or when
            // the kind is unchanged, so reselecting the same kind keeps the entered sides.
            if (_loading || item == null || item.Kind == kind)
            {
                return;
            }
            // The new kind's default sides are built from the current L and replace A, B and C.
            RebarShapeModel template = RebarShapeModel.CreateDefault(0, kind, item.BarLength);
            item.Kind = kind;
            item.A = template.A;
            item.B = template.B;
            item.C = template.C;
            item.RaiseDisplay();
            // Re-showing refreshes the side boxes and the visibility of the B and C panels for the
            // new kind.
            this.ShowPosition(item);
        }

        // ----- въвеждане -----

        void Input_Changed(object sender, RoutedEventArgs e)
        {
            var item = Current;
            if (_loading || item == null)
            {
                return;
            }
            HideError();
            // Every change rereads all inputs into the item. An empty multiplier means 1, while
            // the other boxes go through ReadNumber. Math.Round rounds halves to even, so an entry
            // of 2.5 becomes 2.
            item.Multiplier = string.IsNullOrWhiteSpace(MultiplierBox.Text) ? 1 : (int)Math.Round(ReadNumber(MultiplierBox));
            item.Count = (int)Math.Round(ReadNumber(CountBox));
            item.Diameter = ReadNumber(DiameterBox);
            item.BarLength = ReadNumber(LengthBox);
            // Falls back to N when no ComboBoxItem is selected.
            item.Mark = MarkBox.SelectedItem is ComboBoxItem ? (string)((ComboBoxItem)MarkBox.SelectedItem).Content : "N";
            item.A = ReadNumber(ABox);
            item.B = ReadNumber(BBox);
            item.C = ReadNumber(CBox);
            item.RaiseDisplay();
            Redraw();
        }

        static double ReadNumber(TextBox box)
        {
            if (box == null)
            {
                return 0;
            }
            // Spaces are removed so grouped input such as 1 200 reads as 1200, and negative
            // results become 0.
            string text = (box.Text ?? string.Empty).Trim().Replace(" ", string.Empty);
            return Math.Max(0, QuantitiesText.ParseNumber(text));
        }

        // ----- действия -----

        void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first incomplete position, selects it so its inputs are shown, and
            // leaves the dialog open.
            RebarPositionItem invalid = _positions.FirstOrDefault(x => !x.IsValid);
            if (invalid != null)
            {
                PositionsList.SelectedItem = invalid;
                ShowError("Позицията не е пълна: елементите, броят, диаметърът, дължината L и всички размери трябва да са над 0.");
                return;
            }
            // Shapes are numbered by list index, the same rule LoadPositions uses to match them
            // back to positions.
            Result = new RebarEditResult
            {
                Text = RebarNotation.Format(_positions.Select(x => x.ToItem())),
                Shapes = _positions.Select((x, index) => x.ToShape(index)).ToList()
            };
            // Closes the dialog; Result is set only on this path.
            this.DialogResult = true;
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }

        void HideError()
        {
            ErrorText.Visibility = Visibility.Collapsed;
        }

        void Redraw()
        {
            // Skips the work while the sketch or summary element is not yet assigned.
            if (this.Sketch == null || this.SummaryText == null)
            {
                return;
            }
            var item = Current;
            if (item == null)
            {
                this.Sketch.Shape = null;
                this.SummaryText.Text = string.Empty;
                return;
            }
            // The overall total sums only valid positions, so an incomplete one adds nothing to
            // it.
            List<RebarItem> all = _positions.Where(x => x.IsValid).Select(x => x.ToItem()).ToList();
            this.Sketch.Shape = item.ToShape(0);

            // Съобщава, когато схемата е построена върху сумата на страните, а в записа е въведен по-различен L -
            // количествата се смятат по L, записа е единственият източник на дължина.
            double devLength = item.ToShape(0).Length;
            // Example: sides summing to 105 cm with L = 100 cm differ by more than 0.05 cm, so a
            // second line reports 105 while the metre and kilogram figures still use 100.
            this.SummaryText.Text = item.IsValid
                ? string.Format(CultureInfo.CurrentCulture,
                    "{0}: L = {1:0.#} cm · {2:N2} m · {3:N2} kg      Общо: {4:N2} kg{5}",
                    item.Notation, item.BarLength, item.ToItem().TotalLength, item.ToItem().Weight,
                    all.Sum(x => x.Weight),
                    RebarShapeModel.HasDevelopedLength(item.Kind) && Math.Abs(devLength - item.BarLength) > 0.05
                        ? string.Format(CultureInfo.CurrentCulture, "{0}Сумата на страните е {1:0.#} cm - количествата се смятат по L от записа.", Environment.NewLine, devLength)
                        : string.Empty)
                : "Попълнете броя, диаметъра, дължината L и размерите.";
        }
    }
}
