/*
 * Backs the bar style dialog: the constructor builds one BarStyleRow per bar kind from the model's
 * current colours and texts, selects the requested kind, fills the palette and draws the preview.
 * Swatch clicks and the two combo boxes edit only the selected row, and every change reaches the
 * preview rectangle and the list's small bar. The rows hold their own value copies (colours are
 * structs, texts are enums), so the SchedulingModel is written only when Save is pressed. Cancel
 * and Defaults leave the model untouched.
 */
using PECore;
using PEModel;
using PETheme;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MainColor = System.Windows.Media.Color;
using Color = System.Windows.Media.Color;

namespace PESchedulingView
{
    /// <summary>
    /// Стилове за лентите в линейния график.
    /// Потребителят избира цвят на запълване от палитра и лява/дясна
    /// текстова изписка за всеки вид лента.
    /// Запис – DialogResult true, Отказ – false.
    /// </summary>
    public partial class BarStylesView : DialogWindow
    {
        private readonly SchedulingModel _scheduling;
        private readonly List<BarStyleRow> _rows = new List<BarStyleRow>();
        /// <summary>
        /// Set while the combos are filled from a row, so the SelectionChanged events this raises
        /// do not write back into the row.
        /// </summary>
        private bool _loadingTexts;

        /// <summary>
        /// One editable list entry per bar kind. Only Color raises change notifications, because
        /// the list template binds just Name and PreviewBrush.
        /// </summary>
        public class BarStyleRow : ViewModelBase
        {
            private MainColor color;

            public ScheduleBarKind Kind { get; set; }
            public string Name { get; set; }
            public MainColor Color
            {
                get => color;
                set
                {
                    // SetProperty reports whether the value changed, so the dependent PreviewBrush
                    // is re-announced only on a real change and the list's bar repaints.
                    if (SetProperty(ref color, value))
                        OnPropertyChanged(nameof(PreviewBrush));
                }
            }
            public ScheduleBarTextType LeftText { get; set; }
            public ScheduleBarTextType RightText { get; set; }

            public Brush PreviewBrush => SchedulingView.CreateBarFill(Color);
        }

        internal static readonly string[] PaletteHex = new[]
        {
            "#EBDBBC","#E3B584","#D4A27F",
            "#C9B896","#D9917B","#CC785C","#BC5F30","#A85A3C",
            "#A23B2E","#8C5A50",
            "#9C8465","#97A67E","#7A8B6F","#7E99A3","#5C7A8A",
            "#7A2E22","#5C3A2E","#4A5240","#3E4A52","#3F3E3A","#2A2A27",
            "#2B5797","#5B84C4","#BE3E3A","#E0908C","#C98A2E",
            "#33383F"
        };

        public BarStylesView(SchedulingModel scheduling, ScheduleBarKind selectedKind)
        {
            _scheduling = scheduling;

            InitializeComponent();

            _rows.Add(CreateRow(ScheduleBarKind.Normal, "Обикновена дейност"));
            _rows.Add(CreateRow(ScheduleBarKind.Critical, "Критична дейност"));
            _rows.Add(CreateRow(ScheduleBarKind.Custom, "Собствена дейност"));
            _rows.Add(CreateRow(ScheduleBarKind.Summary, "Обобщаваща лента (клон)"));
            KindsList.ItemsSource = _rows;

            // Setting SelectedItem already fires KindsList_SelectionChanged, which loads the
            // combos. If no row matches selectedKind, the first row is selected.
            foreach (var row in _rows)
                if (row.Kind == selectedKind) KindsList.SelectedItem = row;
            if (KindsList.SelectedItem == null) KindsList.SelectedIndex = 0;

            BuildPalette();

            UpdatePreview();
        }

        private BarStyleRow CreateRow(ScheduleBarKind kind, string name)
        {
            return new BarStyleRow
            {
                Kind = kind,
                Name = name,
                Color = SchedulingView.BarColorOf(_scheduling, kind),
                LeftText = SchedulingView.BarTextTypeOf(_scheduling, kind, false),
                RightText = SchedulingView.BarTextTypeOf(_scheduling, kind, true)
            };
        }

        private void BuildPalette()
        {
            foreach (var hex in PaletteHex)
            {
                // The parsed colour goes into Tag too, so the click handler can read it back
                // without parsing the hex again.
                var color = (Color)ColorConverter.ConvertFromString(hex);
                var swatch = new Border
                {
                    Width = 36,
                    Height = 24,
                    CornerRadius = new CornerRadius(3),
                    Background = new SolidColorBrush(color),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(153, 153, 153)),
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(0, 0, 8, 8),
                    Cursor = Cursors.Hand,
                    Tag = color,
                    ToolTip = hex
                };
                swatch.MouseLeftButtonUp += Swatch_Clicked;
                PalettePanel.Children.Add(swatch);
            }
        }

        private void Swatch_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border swatch) || !(KindsList.SelectedItem is BarStyleRow current))
                return;
            // Tag holds a boxed colour, and the pattern match unboxes it.
            if (!(swatch.Tag is MainColor color)) return;

            current.Color = color;
            UpdatePreview();
        }

        // Смяна на вида – зареждане на текстовите списъци
        private void KindsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (KindsList.SelectedItem is BarStyleRow current)
            {
                _loadingTexts = true;
                try
                {
                    // The combo index is cast straight from the enum value, so the combo items
                    // must stay in the same order as the ScheduleBarTextType values.
                    LeftTextCombo.SelectedIndex = (int)current.LeftText;
                    // Without the _loadingTexts guard, setting the left index would fire
                    // BarText_Changed while the right combo still showed the previous row's text,
                    // and that stale value would be written into this row.
                    RightTextCombo.SelectedIndex = (int)current.RightText;
                }
                finally { _loadingTexts = false; }
            }
            UpdatePreview();
        }

        // Избор на текст за текущия вид
        private void BarText_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_loadingTexts) return;
            if (!(KindsList.SelectedItem is BarStyleRow current)) return;

            // SelectedIndex is -1 when nothing is selected. Math.Max turns that into 0, the first
            // item, instead of an invalid enum value.
            current.LeftText = (ScheduleBarTextType)Math.Max(LeftTextCombo.SelectedIndex, 0);
            current.RightText = (ScheduleBarTextType)Math.Max(RightTextCombo.SelectedIndex, 0);
        }

        private void UpdatePreview()
        {
            if (!(KindsList.SelectedItem is BarStyleRow current)) return;

            // Обобщаващата лента е с плътно запълване
            PreviewBar.Fill = current.Kind == ScheduleBarKind.Summary
                ? SchedulingView.CreateBarSolid(current.Color)
                : SchedulingView.CreateBarFill(current.Color);
            PreviewBar.Stroke = SchedulingView.CreateBarBorder(current.Color);
        }

        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var row in _rows)
            {
                // The Color setter raises PreviewBrush, so every row's list bar repaints. The
                // combos and the preview bar only follow the selected row when they are reloaded
                // below.
                row.Color = SchedulingView.DefaultBarColor(row.Kind);
                row.LeftText = ScheduleBarTextType.None;
                // Summary bars default to no text on either side, and all other kinds show the
                // workers on the right.
                row.RightText = row.Kind == ScheduleBarKind.Summary
                    ? ScheduleBarTextType.None : ScheduleBarTextType.Workers;
            }
            // Called directly with null event args, which the handler never reads. It reloads the
            // combos from the reset row and redraws the preview.
            KindsList_SelectionChanged(KindsList, null);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The whole style list is replaced, so after a save the model holds exactly one entry
            // per kind in _rows.
            _scheduling.BarStyles.Clear();
            foreach (var row in _rows)
            {
                _scheduling.BarStyles.Add(new ScheduleBarStyleModel
                {
                    Kind = row.Kind,
                    FillColor = $"#{row.Color.R:X2}{row.Color.G:X2}{row.Color.B:X2}",
                    LeftText = row.LeftText,
                    RightText = row.RightText
                });
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
