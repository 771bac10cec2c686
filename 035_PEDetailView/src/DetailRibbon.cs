/*
 * Builds the detail page's two ribbon tabs from code and keeps their buttons in step with the view
 * model. Each button is built by a helper that also records what Update needs: tool toggles go
 * into a map by tool, and buttons with a condition go into a list with their predicate. Update
 * runs after construction and on every Changed event from the view model. It checks the active
 * tool, re-evaluates every enabled predicate, syncs the snap, grid, ortho and legend toggles, and
 * rebuilds the block menu from the document.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PEDetail;
using PETheme.Controls;

namespace PEDetailView
{
    /// <summary>
    /// The detail page's ribbon: the Home tab - sheet, views, the materials and legend, layers,
    /// selection - and the Draw tab with the tools and the blocks.
    /// </summary>
    public sealed class DetailRibbon
    {
        private readonly DetailViewModel _viewModel;

        /// <summary>
        /// One toggle per tool; Update checks only the one for the current tool, so the tool
        /// buttons act like a radio group.
        /// </summary>
        private readonly Dictionary<DetailTool, RibbonToggleButton> _tools =
            new Dictionary<DetailTool, RibbonToggleButton>();
        /// <summary>
        /// Buttons whose enabled state depends on the selection or the active view, each with the
        /// predicate Update evaluates.
        /// </summary>
        private readonly List<KeyValuePair<ButtonBase, Func<bool>>> _enabled =
            new List<KeyValuePair<ButtonBase, Func<bool>>>();

        private RibbonToggleButton _snap;
        private RibbonToggleButton _grid;
        private RibbonToggleButton _ortho;
        private RibbonToggleButton _legend;
        /// <summary>
        /// Drop-down of the Block button; its items are rebuilt from the document's blocks on every
        /// Update.
        /// </summary>
        private ContextMenu _blocks;

        public DetailRibbon(DetailViewModel viewModel)
        {
            _viewModel = viewModel;
            // Both tabs must exist before the first Update, because Update uses toggles from the
            // Home tab and the block menu from the Draw tab.
            HomeTab = BuildHomeTab();
            DrawTab = BuildDrawTab();
            viewModel.Changed += (sender, e) => Update();
            Update();
        }

        /// <summary>The tab with the sheet, the views, the materials, the layers and the selection.</summary>
        public RibbonTab HomeTab { get; private set; }

        /// <summary>The tab with the drawing tools, the blocks and the changes at selected items.</summary>
        public RibbonTab DrawTab { get; private set; }


        // SHARED
        // -----------------------------------------------------

        private static RibbonGroup Group(RibbonTab tab, string header)
        {
            var group = new RibbonGroup { Header = header };
            // The group header also serves as its screen-tip title.
            ScreenTip.SetTitle(group, header);
            tab.Items.Add(group);
            return group;
        }

        private static void Describe(DependencyObject button, string icon, string title, string description)
        {
            Ui.SetIcon(button, icon);
            ScreenTip.SetTitle(button, title);
            ScreenTip.SetDescription(button, description);
        }

        private RibbonButton Button(RibbonGroup group, string text, string icon, ButtonSize size,
            string title, string description, Action action, Func<bool> canExecute)
        {
            var button = new RibbonButton { Text = text, Size = size };
            Describe(button, icon, title, description);
            button.Click += (sender, e) =>
            {
                // The action runs first; keyboard focus then goes back to the editor, but only
                // when the editor is visible.
                action();
                if (_viewModel.Editor.IsVisible)
                {
                    _viewModel.Editor.Focus();
                }
            };
            group.Items.Add(button);
            // A null canExecute leaves the button always enabled, because Update never sees it.
            if (canExecute != null)
            {
                _enabled.Add(new KeyValuePair<ButtonBase, Func<bool>>(button, canExecute));
            }
            return button;
        }

        private RibbonToggleButton Tool(RibbonGroup group, DetailTool tool, string text, string icon,
            ButtonSize size, string title, string description)
        {
            var button = new RibbonToggleButton { Text = text, Size = size };
            Describe(button, icon, title, description);
            button.Click += (sender, e) =>
            {
                // Clicking the tool that is already active switches back to Select, but clicking
                // Select keeps Select; with Line active, a click on Line gives Select, and a click
                // on Circle gives Circle.
                _viewModel.Tool = _viewModel.Tool == tool && tool != DetailTool.Select
                    ? DetailTool.Select
                    : tool;
                // Update runs here and does not wait for the view model's Changed event, so the
                // pressed state of every tool toggle is corrected right after the click.
                Update();
            };
            group.Items.Add(button);
            _tools[tool] = button;
            return button;
        }

        private RibbonToggleButton Toggle(RibbonGroup group, string text, string icon,
            string title, string description, Action<bool> changed)
        {
            var button = new RibbonToggleButton { Text = text, Size = ButtonSize.Small };
            Describe(button, icon, title, description);
            // A toggle flips IsChecked before Click is raised, so the handler receives the new
            // state.
            button.Click += (sender, e) => changed(button.IsChecked == true);
            group.Items.Add(button);
            return button;
        }

        private bool HasSelection() { return _viewModel.Selection.Count > 0; }
        /// <summary>
        /// True only when there is an active view and it is not Paper, so the view buttons are
        /// disabled when no view is active or the active one is Paper.
        /// </summary>
        private bool HasView() { return _viewModel.Editor.ActiveView != null && !_viewModel.Editor.ActiveView.Paper; }


        // HOME TAB
        // -----------------------------------------------------

        private RibbonTab BuildHomeTab()
        {
            var tab = new RibbonTab { Header = "Детайл" };
            // Local shortcut used by the zoom button lambdas.
            DetailEditor e = _viewModel.Editor;

            RibbonGroup sheet = Group(tab, "Лист");
            Button(sheet, "Лист и антетка", "description", ButtonSize.Large,
                "Лист и антетка",
                "Форматът и ориентацията на листа, рамката, данните в антетката, единиците на "
                    + "размерите и легендата.",
                _viewModel.EditSheet, null);
            Button(sheet, "PDF", "picture_as_pdf", ButtonSize.Large,
                "Експорт в PDF",
                "Записва листа като векторен PDF с размера на формата - каквото е на екрана, "
                    + "това се печата.",
                _viewModel.ExportPdf, null);

            RibbonGroup views = Group(tab, "Изгледи");
            Button(views, "Нов изглед", "add_box", ButtonSize.Large,
                "Нов изглед",
                "Нов изглед със свой мащаб - разрез, план, схема. Елементите се чертаят в истински "
                    + "размери, а мащабът ги смалява върху листа.",
                _viewModel.AddView, null);
            Tool(views, DetailTool.Fragment, "Фрагмент", "crop_free", ButtonSize.Large,
                "Фрагмент",
                "Посочва се участък от изглед и той се появява увеличен в друг мащаб, изрязан по "
                    + "рамката. Фрагментът следва изгледа - промените в него се виждат и тук.");
            Button(views, "Свойства", "tune", ButtonSize.Small,
                "Свойства на изгледа",
                "Заглавието, мащабът, мястото и размерът на чертожната площ. Отваря се и с двоен клик "
                    + "върху етикета ѝ. Площта се избира с щракване върху етикета или рамката ѝ - "
                    + "тогава се мести с влачене, преоразмерява се с дръжките и се трие с Delete.",
                _viewModel.EditView, HasView);
            Button(views, "Изтрий", "delete", ButtonSize.Small,
                "Изтрий изгледа",
                "Изтрива избраната (или активната) чертожна площ заедно с елементите ѝ.",
                _viewModel.DeleteView, HasView);

            RibbonGroup mats = Group(tab, "Материали и легенда");
            Button(mats, "Материали", "palette", ButtonSize.Large,
                "Материали и позиции",
                "Материалите на този детайл: запълване, шарка, обичайна дебелина на слоя, номер и "
                    + "текст в легендата. Оттук се записват и в общата база.",
                _viewModel.EditMaterials, null);
            Button(mats, "База", "database", ButtonSize.Large,
                "База с материали",
                "Общата база за всички детайли: вграденият каталог по категории и собствените ви "
                    + "материали. Избраните се добавят в този детайл.",
                () => _viewModel.AddFromLibrary(), null);
            Button(mats, "Номерирай", "format_list_numbered", ButtonSize.Small,
                "Номерирай позициите наново",
                "Номерата в легендата стават 1, 2, 3… по сегашния им ред; балончетата в чертежа се "
                    + "сменят сами.",
                _viewModel.Renumber, null);
            // The toggle's new state is ignored; the legend is simply toggled, and Update later
            // sets the check from Document.Legend.Visible.
            _legend = Toggle(mats, "Легенда", "list_alt",
                "Легенда",
                "Показва или скрива легендата. Подрежда се сама от материалите с номер; мести се с "
                    + "влачене.",
                value => _viewModel.ToggleLegend());

            RibbonGroup layers = Group(tab, "Слоеве");
            Button(layers, "Слоеве", "layers", ButtonSize.Large,
                "Слоеве на чертежа",
                "Всички слоеве в таблица: имена, показване, заключване, печат, подреждане, нови и "
                    + "изтрити. Бързите действия са в панела вдясно - окото и катинарът до всеки слой "
                    + "и менюто с трите точки.",
                _viewModel.EditLayers, null);

            RibbonGroup view = Group(tab, "Преглед");
            Button(view, "Целият лист", "fit_screen", ButtonSize.Large,
                "Целият лист",
                "Побира листа в прозореца. Колелцето увеличава, средният бутон мести.",
                () => e.ZoomToFit(), null);
            Button(view, "Изгледът", "crop", ButtonSize.Small,
                "Активният изглед на цял екран",
                "Увеличава така, че да се вижда целият активен изглед.",
                () => e.ZoomToView(), null);
            // 1.25 and 0.8 multiply to 1, so one zoom in followed by one zoom out returns to the
            // same zoom.
            Button(view, "Увеличи", "zoom_in", ButtonSize.Small,
                "Увеличи",
                "Увеличава изображението.",
                () => e.ZoomBy(1.25), null);
            Button(view, "Намали", "zoom_out", ButtonSize.Small,
                "Намали",
                "Намалява изображението.",
                () => e.ZoomBy(0.8), null);

            RibbonGroup aids = Group(tab, "Помощници");
            // These toggles write straight to the view model; Update reads the same properties
            // back, so a change made elsewhere, for example by F9 or F8, also shows here.
            _snap = Toggle(aids, "Прилепване", "highlight_alt",
                "Прилепване (F9)",
                "Курсорът прилепва към край, среда, пресечка, център и перпендикуляр, а водещите линии го "
                    + "подравняват с вече начертаното.",
                value => _viewModel.IsSnapEnabled = value);
            _grid = Toggle(aids, "Мрежа", "grid_on",
                "Мрежа",
                "Показва мрежата на активния изглед и закръгля точките към нея - в истински "
                    + "милиметри.",
                value => _viewModel.IsGridVisible = value);
            _ortho = Toggle(aids, "Орто", "open_with",
                "Орто (F8)",
                "Линиите се чертаят само хоризонтално и вертикално. Същото прави и натиснат Shift.",
                value => _viewModel.IsOrthoEnabled = value);

            return tab;
        }


        // DRAW TAB
        // -----------------------------------------------------

        private RibbonTab BuildDrawTab()
        {
            var tab = new RibbonTab { Header = "Чертане" };
            // Local shortcut used by the edit buttons, which call the editor directly rather than
            // the view model.
            DetailEditor e = _viewModel.Editor;

            RibbonGroup select = Group(tab, "Избор");
            Tool(select, DetailTool.Select, "Избор", "arrow_selector_tool", ButtonSize.Large,
                "Избор (Esc)",
                "Клик избира, Ctrl/Shift+клик добавя, влачене мести избраното или точката му. "
                    + "Правоъгълник отляво надясно избира обхванатото, отдясно наляво - и докоснатото. "
                    + "Заглавието мести целия изглед.");

            RibbonGroup geometry = Group(tab, "Геометрия");
            Tool(geometry, DetailTool.Band, "Слой", "layers", ButtonSize.Large,
                "Слой",
                "Лента с дебелина по начупена линия - мембрана, изолация, замазка, плоча. Чертае се "
                    + "долният ръб, дебелината и материалът са в панела вдясно. Число + Enter преди "
                    + "първата точка задава дебелината.");
            // Enabled when at least one item is selected.
            Button(geometry, "Слой отгоре", "vertical_align_top", ButtonSize.Large,
                "Слой отгоре",
                "Нов слой с текущия материал и дебелина, легнал точно върху избрания. Новият остава "
                    + "избран - следващият ляга върху него.",
                _viewModel.StackOn, () => _viewModel.Selection.Count > 0);
            Tool(geometry, DetailTool.Line, "Линия", "show_chart", ButtonSize.Small,
                "Линия",
                "Отсечка между две точки. Число + Enter задава точна дължина по посоката на курсора; "
                    + "„120<30“ - дължина и ъгъл; „50;20“ - отместване.");
            Tool(geometry, DetailTool.Polyline, "Полилиния", "polyline", ButtonSize.Small,
                "Полилиния",
                "Начупена линия: клик за всяка точка; Enter, двоен или десен клик приключва; Backspace "
                    + "връща последната точка.");
            Tool(geometry, DetailTool.Polygon, "Контур", "pentagon", ButtonSize.Small,
                "Контур",
                "Затворен многоъгълник - може със запълване, шарка или материал.");
            Tool(geometry, DetailTool.Rectangle, "Правоъгълник", "crop_square", ButtonSize.Small,
                "Правоъгълник",
                "Два срещуположни ъгъла - или първият ъгъл и „600x160“ + Enter за точни ширина и "
                    + "височина в mm. После размерите се сменят от панела или с щракване върху "
                    + "числата до избрания правоъгълник.");
            Tool(geometry, DetailTool.Circle, "Окръжност", "radio_button_unchecked", ButtonSize.Small,
                "Окръжност",
                "Център и точка от окръжността; число + Enter задава радиуса, „d100“ + Enter - "
                    + "диаметъра.");
            Tool(geometry, DetailTool.Arc, "Дъга", "refresh", ButtonSize.Small,
                "Дъга",
                "Начало, край и точка от дъгата.");
            // The drop-down has no click action of its own; inserting a block goes through the
            // menu items that RebuildBlocks fills in.
            var block = new RibbonDropDownButton { Text = "Блок", Size = ButtonSize.Large };
            Describe(block, "category", "Блок (символ)",
                "Готов елемент - воронка, листоуловител, тръба, дюбел, профил. Вмъква се с клик и "
                    + "после се мащабира, завърта и обръща от панела. Блок се прави и от избрани "
                    + "елементи.");
            // Created empty here and filled by the first Update after the tabs are built.
            _blocks = new ContextMenu { MinWidth = 260 };
            block.DropDownContent = _blocks;
            geometry.Items.Add(block);

            RibbonGroup edit = Group(tab, "Редакция");
            Tool(edit, DetailTool.Offset, "Отместване", "splitscreen", ButtonSize.Small,
                "Отместване",
                "Успоредно копие на линия, слой, правоъгълник или окръжност на зададено разстояние: "
                    + "изберете елемента, после страната. Число + Enter сменя разстоянието.");
            Tool(edit, DetailTool.Trim, "Отрежи", "content_cut", ButtonSize.Small,
                "Отрежи",
                "Щракнете частта от линия или слой, която да отпадне - реже се до най-близките "
                    + "пресичания с другите елементи.");
            Tool(edit, DetailTool.Extend, "Удължи", "last_page", ButtonSize.Small,
                "Удължи",
                "Щракнете близо до края на линия или слой - удължава се до първия елемент по "
                    + "посоката си.");
            Tool(edit, DetailTool.Fillet, "Закръгли", "join_inner", ButtonSize.Small,
                "Закръгли ъгъл",
                "Изберете две линии - ъгълът им се закръгля с радиуса. Число + Enter сменя радиуса; с "
                    + "радиус 0 линиите се събират в остър ъгъл.");
            Tool(edit, DetailTool.Chamfer, "Скоси", "call_split", ButtonSize.Small,
                "Скоси ъгъл",
                "Изберете две линии - ъгълът им се отрязва на зададеното разстояние от върха. Число + "
                    + "Enter го сменя.");
            Tool(edit, DetailTool.Mirror, "Огледало", "compare_arrows", ButtonSize.Small,
                "Огледало",
                "Огледално копие на избраното спрямо ос през две точки - симетричен детайл се чертае "
                    + "наполовина. С Ctrl оригиналът не остава.");
            // Uses 90, which the tooltip describes as a quarter turn counter-clockwise about the
            // selection's middle.
            Button(edit, "Завърти", "restart_alt", ButtonSize.Small,
                "Завърти на 90°",
                "Завърта избраното на 90° обратно на часовника около средата му.",
                () => e.RotateSelection(90), HasSelection);
            // Grouping needs at least two selected items, while ungrouping needs only one.
            Button(edit, "Групирай", "link", ButtonSize.Small,
                "Групирай (Ctrl+G)",
                "Избраните елементи стават група - избират се и се местят заедно.",
                e.GroupSelection, () => _viewModel.Selection.Count > 1);
            Button(edit, "Разгрупирай", "link_off", ButtonSize.Small,
                "Разгрупирай (Ctrl+Shift+G)",
                "Разделя групата на отделни елементи.",
                e.UngroupSelection, HasSelection);
            Button(edit, "Отпред", "flip_to_front", ButtonSize.Small,
                "Най-отпред",
                "Избраното се чертае над останалите елементи в изгледа.",
                () => e.Reorder(true), HasSelection);
            Button(edit, "Отзад", "flip_to_back", ButtonSize.Small,
                "Най-отзад",
                "Избраното се чертае под останалите елементи в изгледа.",
                () => e.Reorder(false), HasSelection);
            Button(edit, "Изтрий", "delete", ButtonSize.Small,
                "Изтрий (Delete)",
                "Изтрива избраните елементи.",
                e.DeleteSelection, HasSelection);

            RibbonGroup marks = Group(tab, "Означения");
            Tool(marks, DetailTool.Dimension, "Размер", "straighten", ButtonSize.Large,
                "Размер",
                "Две мерени точки и място на размерната линия. Дължината се смята от мащаба на "
                    + "изгледа; „Пред числото“ в панела слага ø, R или ≥.");
            Tool(marks, DetailTool.DimensionChain, "Верига", "segment", ButtonSize.Large,
                "Размерна верига",
                "Последователни размери на една линия: посочват се мерените точки, Enter, после "
                    + "мястото на линията.");
            Tool(marks, DetailTool.Position, "Позиция", "looks_one", ButtonSize.Large,
                "Позиция",
                "Балонче с номер и водач с точка. Номерът е на текущия материал от панела - при промяна в "
                    + "легендата се сменя сам.");
            Tool(marks, DetailTool.Level, "Кота", "vertical_align_bottom", ButtonSize.Small,
                "Кота",
                "Знак за ниво с надпис.");
            Tool(marks, DetailTool.Leader, "Надпис", "label", ButtonSize.Small,
                "Изнесен надпис",
                "Стрелка към точка и текст на рафт.");
            Tool(marks, DetailTool.Slope, "Наклон", "trending_up", ButtonSize.Small,
                "Наклон",
                "Стрелка по посоката на наклона с надпис - например „≥ 2 %“.");
            Tool(marks, DetailTool.BreakLine, "Прекъсване", "bolt", ButtonSize.Small,
                "Линия на прекъсване",
                "Линия със зигзаг - елементът продължава отвъд нея.");
            Tool(marks, DetailTool.Axis, "Ос", "more_horiz", ButtonSize.Small,
                "Осова линия",
                "Тънка щрих-пунктирна линия.");
            Tool(marks, DetailTool.Text, "Текст", "text_fields", ButtonSize.Small,
                "Текст",
                "Надпис в точка. Размерът на буквите е в милиметри върху листа.");
            Tool(marks, DetailTool.Notes, "Забележки", "notes", ButtonSize.Small,
                "Текстов блок",
                "Текст с пренасяне в зададена ширина - номерирани забележки в колона. Абзац с „1. “ "
                    + "се подравнява след номера.");

            return tab;
        }

        private void RebuildBlocks()
        {
            // Clearing and refilling on every Update keeps the menu in step with added, renamed or
            // removed blocks and with the current block choice.
            _blocks.Items.Clear();
            foreach (DetailBlock block in _viewModel.Document.Blocks)
            {
                // Copied into a local, so each menu item's handler keeps the id of its own block.
                string id = block.Id;
                var item = new MenuItem
                {
                    Header = block.Name,
                    IsChecked = id == _viewModel.Settings.Block,
                };
                item.Click += (sender, e) => _viewModel.SetBlock(id);
                _blocks.Items.Add(item);
            }

            // The separator and the "block from selection" item are always added last, even when
            // the document has no blocks.
            _blocks.Items.Add(new Separator());
            var define = new MenuItem { Header = "Блок от избраното…" };
            define.Click += (sender, e) => _viewModel.MakeBlock();
            _blocks.Items.Add(define);
        }

        private void Update()
        {
            foreach (var pair in _tools)
            {
                pair.Value.IsChecked = _viewModel.Tool == pair.Key;
            }

            foreach (var pair in _enabled)
            {
                // Every registered predicate runs again on each Update, so selection or view
                // changes reach the buttons through the view model's Changed event.
                pair.Key.IsEnabled = pair.Value();
            }

            _snap.IsChecked = _viewModel.IsSnapEnabled;
            _grid.IsChecked = _viewModel.IsGridVisible;
            _ortho.IsChecked = _viewModel.IsOrthoEnabled;
            // The legend toggle follows the document, so opening or undoing into a different
            // legend state updates the check.
            _legend.IsChecked = _viewModel.Document.Legend.Visible;
            RebuildBlocks();
        }
    }
}
