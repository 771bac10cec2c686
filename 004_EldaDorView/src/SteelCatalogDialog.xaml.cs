/*
 * Shows the steel catalogue as a modal dialog and returns one designation through SelectedLabel
 * when the user applies a row. The left list groups FamilyItem objects by GroupTitle, and picking
 * a family fills ProfilesGrid with that family's CatalogRow objects. Typing in SearchBox replaces
 * the grid with search results, and the _searching flag records which of the two sources the grid
 * is showing. The grid's columns are rebuilt for every new set of rows, and the grid selection
 * drives ShowDetail, which also decides whether Apply is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldaDor;

namespace EldaDorView
{
    /// <summary>Каталог на профилите за цялата работна книга. Листва по семейства, ТЪРСИ ПО ИМЕ, показва геометрията на профила и го записва в маркировката.</summary>
    public partial class SteelCatalogDialog : PETheme.Controls.DialogWindow
    {
        /// <summary>
        /// Maps a family's Group value to the header text of the left list, ignoring case; any
        /// group not in this table is shown under "Други" by FamilyItem.GroupTitle.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> GroupTitles = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "hot-rolled", "Горещовалцувани I, H, U" },
            { "bar", "Ъгли, T, шини и пръти" },
            { "hollow-cold", "Кухи профили - студено формовани (EN 10219)" },
            { "hollow-hot", "Кухи профили - горещо формовани (EN 10210)" },
            { "cold-formed", "Студеноформовани C, Z, Σ" },
            { "plate", "Листова стомана" },
            { "legacy", "Стари профили (ГОСТ / БДС)" },
            { "fastener", "Болтове, гайки, шайби, шпилки" },
            { "user", "Потребителски" },
        };

        private readonly SteelCatalog _catalog;
        /// <summary>
        /// Number of marks selected when the dialog opened; while it is zero, ShowDetail keeps
        /// Apply disabled, so the dialog can only browse.
        /// </summary>
        private readonly int _selectedCount;

        /// <summary>
        /// Holds only families that have at least one profile or fastener; it backs the grouped
        /// left list and the lookup of the preset family on load.
        /// </summary>
        private readonly List<FamilyItem> _families;
        /// <summary>
        /// True while the grid shows search results instead of the selected family; it lets a
        /// family click clear the search, and lets an emptied search box bring the family back.
        /// </summary>
        private bool _searching;
        /// <summary>
        /// Caps the search result list, including the row resolved directly from the typed text.
        /// </summary>
        private const int MaxResults = 300;

        /// <summary>
        /// current is the designation already on the marks and is used only to preselect a row;
        /// selectedCount decides Apply's caption and whether it can ever be enabled.
        /// </summary>
        public SteelCatalogDialog(SteelCatalog catalog, string current, int selectedCount)
        {
            InitializeComponent();

            _catalog = catalog;
            _selectedCount = selectedCount;

            // Families with no profiles and no fasteners are dropped here, so they never appear in
            // the list or in the family count.
            _families = catalog.Families.Select(x => new FamilyItem(catalog, x)).Where(x => x.Count > 0).ToList();

            var view = new System.Windows.Data.ListCollectionView(_families);
            // The group headers in the left list come from FamilyItem.GroupTitle, which the
            // ListBox GroupStyle template shows through the group's Name.
            view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("GroupTitle"));
            FamiliesList.ItemsSource = view;

            // The family count is taken after empty families are filtered out, while the profile
            // and fastener counts cover the whole catalogue.
            CountsText.Text = string.Format(CultureInfo.CurrentCulture, "{0} семейства · {1} профила · {2} крепежа · каталог {3}",
                _families.Count, catalog.Profiles.Count, catalog.Fasteners.Count, catalog.Version);

            ApplyButton.Content = selectedCount > 0
                ? string.Format(CultureInfo.CurrentCulture, "Приложи към избраните ({0})", selectedCount)
                : "Приложи";
            // Apply starts disabled; ShowDetail enables it once a row that can be applied is
            // selected.
            ApplyButton.IsEnabled = false;
            ApplyHint.Text = selectedCount > 0
                ? "Профилът се записва в колоната „Профил“ на избраните маркировки (двоен клик - също)."
                : "Изберете маркировки в чертежа или таблицата, за да им дадете профил оттук.";

            // Preselection runs on Loaded; setting FamiliesList.SelectedItem raises
            // FamiliesList_SelectionChanged, which fills the grid before SelectRow looks for the
            // matching row.
            Loaded += (a, b) =>
            {
                // A null or blank designation skips SteelNotation.Resolve, and the first family is
                // selected instead.
                var preset = string.IsNullOrWhiteSpace(current) ? null : SteelNotation.Resolve(current, catalog);
                if (preset != null && (preset.Profile != null || preset.Fastener != null))
                {
                    var familyId = preset.Profile != null ? preset.Profile.FamilyId : preset.Fastener.FamilyId;

                    var item = _families.FirstOrDefault(x => x.Family.Id == familyId);
                    if (item != null)
                    {
                        FamiliesList.SelectedItem = item;
                        // SelectRow searches the grid's current ItemsSource, so it only works
                        // because the family selection on the line above has already replaced the
                        // rows.
                        SelectRow(preset.Profile, preset.Fastener);
                    }
                }

                // Also covers a designation whose family was filtered out; if _families is empty
                // the list stays unselected and the grid stays empty.
                if (FamiliesList.SelectedItem == null)
                {
                    FamiliesList.SelectedItem = _families.FirstOrDefault();
                }

                SearchBox.Focus();
            };
        }

        /// <summary>
        /// Set only by ApplyButton_Click just before DialogResult becomes true; after Close it
        /// stays null.
        /// </summary>
        public string SelectedLabel { get; private set; }

        /// <summary>
        /// Also called directly with null arguments from SearchBox_TextChanged, so it reads only
        /// FamiliesList.SelectedItem and never the event arguments.
        /// </summary>
        private void FamiliesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = FamiliesList.SelectedItem as FamilyItem;
            if (item == null)
            {
                return;
            }

            // _searching is cleared before the box is emptied, so the TextChanged that follows
            // sees it false and returns without calling back here.
            if (_searching)
            {
                _searching = false;
                SearchBox.Text = string.Empty;
            }

            // The family column is left out, because every row here belongs to the same family.
            ShowRows(item.Rows(), false);

            ListTitle.Text = item.Title;
            ListSubtitle.Text = item.Description;
            ListSubtitle.ToolTip = item.Description;

            // Selects the first row so the detail panel is filled straight away; -1 empties it
            // when the family has no rows.
            ProfilesGrid.SelectedIndex = ProfilesGrid.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Every change of text runs a full search; text that is empty after trimming returns to
        /// the family view instead.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = SearchBox.Text.Trim();
            SearchHint.Visibility = text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

            if (text.Length == 0)
            {
                if (_searching)
                {
                    _searching = false;
                    // Shows the family that is still selected on the left again, because search
                    // results never change the family selection.
                    FamiliesList_SelectionChanged(null, null);
                }

                return;
            }

            _searching = true;

            var rows = Search(text);
            ShowRows(rows, true);

            ListTitle.Text = string.Format(CultureInfo.CurrentCulture, "Търсене „{0}“", text);
            ListSubtitle.ToolTip = null;
            // When the count reaches MaxResults the list may have been cut short, so the subtitle
            // asks for a narrower search instead of giving a count.
            ListSubtitle.Text = rows.Count == 0
                ? "Няма такъв профил. Размер, който го няма в каталога, се смята по формулата на стандарта - за тръба, шина, лист, ъгъл, кръгла и квадратна стомана."
                : rows.Count >= MaxResults
                    ? string.Format(CultureInfo.CurrentCulture, "Първите {0} - уточнете търсенето.", MaxResults)
                    : string.Format(CultureInfo.CurrentCulture, "{0} намерени", rows.Count);

            ProfilesGrid.SelectedIndex = rows.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// The first row may come from SteelNotation.Resolve on the whole text: an exact catalogue
        /// profile, a row calculated by formula, or a fastener. Profiles and then fasteners whose
        /// compacted name contains the compacted text follow, until MaxResults rows are collected.
        /// </summary>
        private List<CatalogRow> Search(string text)
        {
            var rows = new List<CatalogRow>();

            var preset = SteelNotation.Resolve(text, _catalog);
            if (preset.Profile != null)
            {
                rows.Add(new CatalogRow(preset.Profile, null, null));
            }
            else if (preset.IsKnown && preset.Fastener == null && preset.Kind != SteelItemKind.Unknown)
            {
                // The text was recognised as a known kind of section that has no catalogue entry
                // and is not a fastener, so a row is built from the values Resolve calculated.
                rows.Add(CatalogRow.FromFormula(preset, _catalog.FindFamily(preset.FamilyId)));
            }
            else if (preset.Fastener != null)
            {
                rows.Add(new CatalogRow(null, preset.Fastener, _catalog.FindFamily(preset.Fastener.FamilyId)));
            }

            // The search text and every name go through SteelCatalog.Compact, so the containment
            // test below compares values in the same form.
            var key = SteelCatalog.Compact(text);

            foreach (var profile in _catalog.Profiles)
            {
                if (rows.Count >= MaxResults)
                {
                    break;
                }

                // Only rows[0] can be the resolved row, so checking it by reference is enough to
                // keep the exact match from appearing twice.
                if (rows.Count > 0 && ReferenceEquals(rows[0].Profile, profile))
                {
                    continue;
                }

                // A profile matches on its own name or on any of its aliases.
                if (!SteelCatalog.Compact(profile.Name).Contains(key)
                    && !profile.Aliases.Any(x => SteelCatalog.Compact(x).Contains(key)))
                {
                    continue;
                }

                rows.Add(new CatalogRow(profile, null, null));
            }

            // Fasteners are searched only after all profiles, so when profiles fill the cap, no
            // fastener appears at all.
            foreach (var fastener in _catalog.Fasteners)
            {
                if (rows.Count >= MaxResults)
                {
                    break;
                }

                if (rows.Count > 0 && ReferenceEquals(rows[0].Fastener, fastener))
                {
                    continue;
                }

                // A fastener matches on its name or on the designation SteelNotation.LabelFor
                // builds for it.
                if (!SteelCatalog.Compact(fastener.Name).Contains(key)
                    && !SteelCatalog.Compact(SteelNotation.LabelFor(fastener)).Contains(key))
                {
                    continue;
                }

                // Fastener rows are given their family here; profile rows take theirs from
                // profile.Family inside the CatalogRow constructor.
                rows.Add(new CatalogRow(null, fastener, _catalog.FindFamily(fastener.FamilyId)));
            }

            return rows;
        }

        // ---------------------------------------------------------- таблицата на профилите

        private void ShowRows(IList<CatalogRow> rows, bool withFamily)
        {
            // Columns are rebuilt for each new set of rows because which dimension, area and
            // surface columns appear depends on those rows.
            ProfilesGrid.Columns.Clear();

            AddColumn("Профил", "Name", 124, false, true);

            if (withFamily)
            {
                AddColumn("Семейство", "Family", 170, false, false);
            }

            foreach (var column in CatalogRow.DimensionColumns)
            {
                // A dimension column is added only if at least one row has a positive value for
                // it, so a family without "D" gets no empty "D" column.
                if (rows.Any(x => x.Value(column).Length > 0))
                {
                    // The path "[h]", "[b]" and so on binds to CatalogRow's string indexer, which
                    // calls Value.
                    AddColumn(column, "[" + column + "]", 50, true, false);
                }
            }

            if (rows.Any(x => x.AreaText.Length > 0))
            {
                AddColumn("A, cm²", "AreaText", 72, true, false);
            }

            // The mass header, and so its unit, is taken from the first row; for an empty list the
            // default "G, kg/m" is used.
            AddColumn(rows.Count > 0 ? rows[0].MassHeader : "G, kg/m", "MassText", 80, true, false);

            if (rows.Any(x => x.SurfaceText.Length > 0))
            {
                AddColumn("AL, m²/m", "SurfaceText", 80, true, false);
            }

            // ItemsSource is set after the columns, so the new rows are shown with the column set
            // built for them.
            ProfilesGrid.ItemsSource = rows;
        }

        /// <summary>
        /// Each column gets its own TextBlock style. Its margin is bound to
        /// PEDataGrid.CellPaddingProperty read on the cell TextBlock itself, numeric columns are
        /// right-aligned, and bold is used for the name column.
        /// </summary>
        private void AddColumn(string header, string path, double width, bool number, bool bold)
        {
            var cell = new Style(typeof(TextBlock));
            cell.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            cell.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            cell.Setters.Add(new Setter(MarginProperty, new System.Windows.Data.Binding
            {
                Path = new PropertyPath(PETheme.Controls.PEDataGrid.CellPaddingProperty),
                RelativeSource = System.Windows.Data.RelativeSource.Self,
            }));

            if (number)
            {
                cell.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
            }

            if (bold)
            {
                cell.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.SemiBold));
            }

            // The binding is OneWay because CatalogRow's properties have no public setters, and a
            // default two-way binding cannot be used on a read-only property.
            ProfilesGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(path)
                {
                    Mode = System.Windows.Data.BindingMode.OneWay,
                },
                Width = new System.Windows.Controls.DataGridLength(width),
                ElementStyle = cell,
            });
        }

        /// <summary>
        /// Rows are matched by reference to the catalogue's profile or fastener, not to the row
        /// itself, because FamilyItem.Rows builds new CatalogRow objects on every call; with no
        /// match the selection is left unchanged.
        /// </summary>
        private void SelectRow(SteelProfile profile, SteelFastener fastener)
        {
            var rows = ProfilesGrid.ItemsSource as IList<CatalogRow>;
            var row = rows == null ? null : rows.FirstOrDefault(x => profile != null && ReferenceEquals(x.Profile, profile)
                || fastener != null && ReferenceEquals(x.Fastener, fastener));
            if (row == null)
            {
                return;
            }

            ProfilesGrid.SelectedItem = row;
            ProfilesGrid.ScrollIntoView(row);
        }

        private void ProfilesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDetail(ProfilesGrid.SelectedItem as CatalogRow);
        }

        /// <summary>
        /// A double click applies only under the same conditions as the enabled Apply button: there
        /// are selected marks and the row can be applied.
        /// </summary>
        private void ProfilesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ProfilesGrid.SelectedItem is CatalogRow && ApplyButton.IsEnabled)
            {
                ApplyButton_Click(sender, e);
            }
        }

        private void ShowDetail(CatalogRow row)
        {
            DetailPanel.Visibility = row == null ? Visibility.Hidden : Visibility.Visible;
            // Apply needs a row, at least one selected mark and row.CanApply, which is false for a
            // DIN976 rod.
            ApplyButton.IsEnabled = row != null && _selectedCount > 0 && row.CanApply;

            if (row == null)
            {
                return;
            }

            var family = row.FamilyModel;

            DetailName.Text = row.Name;
            DetailFamily.Text = family == null ? string.Empty : string.IsNullOrEmpty(family.Title) ? family.Name : family.Title;

            DetailSection.Profile = row.Profile;
            DetailSection.Fastener = row.Fastener;

            var shape = family == null ? string.Empty : family.Shape;
            // The note is shown under the drawing for the SIGMA, FASTENER and PLATE shapes and
            // hidden for all others.
            SchematicNote.Visibility = shape == "SIGMA" || shape == "FASTENER" || shape == "PLATE"
                ? Visibility.Visible
                : Visibility.Collapsed;

            MassValue.Text = row.MassText;
            MassLabel.Text = row.MassLabel;

            AreaTile.Visibility = row.AreaText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            AreaValue.Text = row.AreaText;

            SurfaceTile.Visibility = row.SurfaceText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            SurfaceValue.Text = row.SurfaceText;
            // When the stored surface is NaN and the value came from the section, the label also
            // shows the formula that was used.
            SurfaceLabel.Text = row.SurfaceFromFormula
                ? "боядисване, m²/m - по формула " + row.SurfaceFormula
                : "боядисване, m²/m";

            DimensionsList.ItemsSource = row.Dimensions();

            // Fastener rows have no aliases, and at most eight aliases are listed.
            var names = row.Profile == null ? new System.Collections.Generic.List<string>() : row.Profile.Aliases;
            AliasesText.Text = names.Count > 0 ? "Пише се и: " + string.Join(", ", names.Take(8)) : string.Empty;
            AliasesText.Visibility = names.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            var standard = family == null ? string.Empty : family.Standard ?? string.Empty;

            // FormulaText is non-empty only for rows built by CatalogRow.FromFormula whose
            // resolved section carried a formula.
            if (row.FormulaText.Length > 0)
            {
                // Размерът го няма в каталога и масата е сметната по формулата на стандарта за семейството.
                StandardTitle.Text = "Не е в каталога - по формула";
                StandardText.Text = row.FormulaText;
            }
            else
            {
                StandardTitle.Text = "Стандарт";
                StandardText.Text = standard.Length > 0 ? standard : "—";
            }
        }

        /// <summary>
        /// Also reached by double click, so the row and CanApply are checked again before the label
        /// is stored and the dialog closes with true.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var row = ProfilesGrid.SelectedItem as CatalogRow;
            if (row == null || !row.CanApply)
            {
                return;
            }

            SelectedLabel = row.ApplyLabel;
            DialogResult = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way leaves SelectedLabel null.
            DialogResult = false;
        }

        // ---------------------------------------------------------------- композиция

        /// <summary>Семейство профили в списъка вляво.</summary>
        public sealed class FamilyItem
        {
            private readonly SteelCatalog _catalog;

            /// <summary>
            /// Count adds the family's profiles and fasteners. Each sample is the middle item, so 7
            /// profiles give index 3. A fastener sample is picked only when the family has no
            /// profiles.
            /// </summary>
            public FamilyItem(SteelCatalog catalog, SteelFamily family)
            {
                _catalog = catalog;
                Family = family;

                var profiles = catalog.ProfilesOf(family.Id);
                var fasteners = catalog.FastenersOf(family.Id).ToList();

                Count = profiles.Count + fasteners.Count;
                SampleProfile = profiles.Count > 0 ? profiles[profiles.Count / 2] : null;
                SampleFastener = SampleProfile == null && fasteners.Count > 0 ? fasteners[fasteners.Count / 2] : null;
            }

            public SteelFamily Family { get; private set; }

            public int Count { get; private set; }

            public SteelProfile SampleProfile { get; private set; }
            public SteelFastener SampleFastener { get; private set; }

            public string Title => string.IsNullOrEmpty(Family.Title) ? Family.Name : Family.Title;

            public string GroupTitle
            {
                get
                {
                    string title;
                    // A null Group is looked up as an empty key and so falls under "Други".
                    return GroupTitles.TryGetValue(Family.Group ?? string.Empty, out title) ? title : "Други";
                }
            }

            public string Subtitle => string.Format(CultureInfo.CurrentCulture, "{0} {1}", Count,
                Family.Group == "fastener" ? "размера" : "профила");

            public string Description => Family.Standard ?? string.Empty;

            /// <summary>Всички профили и крепежи на семейството, подредени по име.</summary>
            public IList<CatalogRow> Rows()
            {
                // Builds new rows on every call, profiles before fasteners, and then sorts all of
                // them by Name with SteelSchedule.NaturalComparer.Instance.
                var rows = _catalog.ProfilesOf(Family.Id).Select(x => new CatalogRow(x, null, Family))
                    .Concat(_catalog.FastenersOf(Family.Id).Select(x => new CatalogRow(null, x, Family)))
                    .ToList();

                return rows.OrderBy(x => x.Name, SteelSchedule.NaturalComparer.Instance).ToList();
            }
        }

        /// <summary>Ред в каталога - профил или крепеж.</summary>
        public sealed class CatalogRow
        {
            /// <summary>Размери, по които таблицата строи колоните.</summary>
            public static readonly string[] DimensionColumns = new[] { "h", "b", "b1", "b2", "tw", "tf", "t", "c", "r", "r1", "D", "d", "a", "l" };

            /// <summary>
            /// Built only for profile rows, so fastener rows never show a surface value.
            /// </summary>
            private readonly SteelSection _section;
            private readonly SteelFamily _family;

            public CatalogRow(SteelProfile profile, SteelFastener fastener, SteelFamily family)
            {
                FormulaText = string.Empty;
                Profile = profile;
                Fastener = fastener;
                // A profile row always takes the profile's own family and ignores the argument;
                // the argument is used only for fastener rows.
                _family = profile == null ? family : profile.Family;

                if (profile != null)
                {
                    _section = SteelNotation.FromProfile(profile);
                }
            }

            public SteelProfile Profile { get; private set; }

            public SteelFastener Fastener { get; private set; }

            public string FormulaText { get; private set; }

            /// <summary>Ред, сметнат по ФОРМУЛАТА на семейството - размер, който го няма в каталога.</summary>
            public static CatalogRow FromFormula(SteelSection section, SteelFamily family)
            {
                // Wraps a size that is not in the catalogue in a new SteelProfile so it can be
                // shown like any other row; a Sheet section's surface is stored as NaN.
                var profile = new SteelProfile
                {
                    Family = family,
                    FamilyId = section.FamilyId,
                    Name = section.Label,
                    Area = section.Area,
                    Mass = section.Mass,
                    Surface = section.Kind == SteelItemKind.Plate ? double.NaN : section.Surface,
                };

                // Размерите се вземат от числата в маркировката, по реда на формата на семейството.
                var dims = SteelNotation.Numbers(SteelNotation.Normalize(section.Label));
                // The numbers are given to columns that depend on the family shape. For a CHS
                // family, the numbers 60.3 and 4 give D = 60.3 and t = 4. Other shapes, and a null
                // family, use h, b and t.
                var name = family == null ? string.Empty : family.Shape;
                var columns = name == "CHS" ? new[] { "D", "t" }
                    : name == "ROUND" ? new[] { "d" }
                    : name == "SQUARE" ? new[] { "a" }
                    : name == "FLAT" ? new[] { "b", "t" }
                    : name == "PLATE" ? new[] { "t" }
                    : new[] { "h", "b", "t" };

                // Stops at the shorter of the two lists, so extra numbers are ignored and missing
                // ones leave their dimensions unset.
                for (var i = 0; i < columns.Length && i < dims.Count; i++)
                {
                    profile.Dimensions[columns[i]] = dims[i];
                }

                // The constructor first sets FormulaText to empty, and this initializer then
                // replaces it; the constructor also derives _section from the new profile.
                return new CatalogRow(profile, null, family) { FormulaText = section.Formula ?? string.Empty };
            }

            public SteelFamily FamilyModel => _family;

            /// <summary>
            /// Trailing 'x' characters are removed from a fastener's label for display only;
            /// ApplyLabel keeps the full label.
            /// </summary>
            public string Name => Profile == null ? SteelNotation.LabelFor(Fastener).TrimEnd('x') : Profile.Name;

            public string Family
            {
                get
                {
                    var family = FamilyModel;
                    // A fastener without a family model shows its FamilyId; a family without a
                    // Title shows its Name.
                    return family == null ? (Fastener == null ? string.Empty : Fastener.FamilyId)
                        : string.IsNullOrEmpty(family.Title) ? family.Name : family.Title;
                }
            }

            /// <summary>Размер на профила - C140 чете „h“, M16 чете „d“ от себе си.</summary>
            public string Value(string key)
            {
                // Profiles show any positive dimension. Fasteners show only d, written as "M" plus
                // the diameter (16 gives "M16"), and l; every other key is empty.
                if (Profile != null)
                {
                    var value = Profile.Dimension(key);
                    return value > 0 ? Number(value) : string.Empty;
                }

                if (Fastener != null)
                {
                    if (key == "d")
                    {
                        return Fastener.Diameter > 0 ? "M" + Number(Fastener.Diameter) : string.Empty;
                    }

                    if (key == "l")
                    {
                        return Fastener.Length > 0 ? Number(Fastener.Length) : string.Empty;
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// The grid's "[key]" column bindings read values through this indexer.
            /// </summary>
            public string this[string key] => Value(key);

            public string AreaText => Profile != null && Profile.Area > 0
                ? Profile.Area.ToString("0.###", CultureInfo.CurrentCulture)
                : string.Empty;

            private bool IsPlate => Profile != null && Profile.Family != null && Profile.Family.Shape == "PLATE";

            private bool IsRod => Fastener != null && Fastener.FamilyId == "DIN976";

            /// <summary>
            /// A row with neither a profile nor a fastener shows 0, and up to four decimals are
            /// kept.
            /// </summary>
            public string MassText => ((Profile == null ? (Fastener == null ? 0 : Fastener.Mass) : Profile.Mass))
                .ToString("0.####", CultureInfo.CurrentCulture);

            /// <summary>Заглавието на масата ЗНАЕ единицата, в която е числото - „kg/m“, „kg/m²“ или „kg/бр“.</summary>
            public string MassHeader => IsPlate ? "kg/m²" : Fastener != null && !IsRod ? "kg/бр" : "G, kg/m";

            /// <summary>
            /// Plates are given per square metre, fasteners other than the DIN976 rod per piece,
            /// and profiles and rods per metre.
            /// </summary>
            public string MassLabel => IsPlate ? "kg/m² (t × 7,85)" : Fastener == null || IsRod ? "kg/m при 7850 kg/m³" : "kg на брой";

            /// <summary>
            /// Empty for fastener rows, plates, and a section surface that is NaN or not positive.
            /// </summary>
            public string SurfaceText => _section != null && !IsPlate && !double.IsNaN(_section.Surface) && _section.Surface > 0
                ? _section.Surface.ToString("0.###", CultureInfo.CurrentCulture)
                : string.Empty;

            /// <summary>
            /// True when the profile stored no surface (NaN) but the section still has a positive
            /// value to show.
            /// </summary>
            public bool SurfaceFromFormula => Profile != null && double.IsNaN(Profile.Surface) && SurfaceText.Length > 0;

            public string SurfaceFormula => _section == null ? string.Empty : _section.Formula;

            /// <summary>Профил изцяло, или крепеж - с изключение на шпилката DIN 976.</summary>
            public bool CanApply => Profile != null || Fastener != null && !IsRod;

            /// <summary>
            /// Fasteners are applied with the full LabelFor designation, not with the trimmed Name
            /// shown in the grid.
            /// </summary>
            public string ApplyLabel => Profile == null ? SteelNotation.LabelFor(Fastener) : Profile.Name;

            /// <summary>Размерите на реда за панела с подробностите.</summary>
            public IList<KeyValuePair<string, string>> Dimensions()
            {
                // Known columns come first, in DimensionColumns order, followed by any other
                // positive profile dimensions in the order the dictionary gives them.
                var list = new List<KeyValuePair<string, string>>();

                foreach (var column in DimensionColumns)
                {
                    var value = Value(column);
                    if (value.Length > 0)
                    {
                        list.Add(new KeyValuePair<string, string>(column, value));
                    }
                }

                if (Profile != null)
                {
                    foreach (var dim in Profile.Dimensions.Where(x => Array.IndexOf(DimensionColumns, x.Key) < 0 && x.Value > 0))
                    {
                        list.Add(new KeyValuePair<string, string>(dim.Key, Number(dim.Value)));
                    }
                }

                return list;
            }

            private static string Number(double value)
            {
                // Keeps at most two decimals in the current culture, so 200.0 prints as "200" and
                // 7.1 as "7.1" with the culture's own decimal separator.
                return value.ToString("0.##", CultureInfo.CurrentCulture);
            }
        }
    }
}
