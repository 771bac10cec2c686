/*
 * Builds, entirely in code, a resizable dialog for the script set held by a PluginHost. It shows a
 * row for each script folder with its actions, then one grid row per script file, grouped by
 * category when any category is set, and a footer summary. Every action in the dialog calls the
 * host and does not change the view directly. The view changes only when the host raises
 * PluginsChanged, which schedules one full teardown and rebuild of both panels. The constructor
 * subscribes to that event and OnClosed unsubscribes, so the host never drives a closed window.
 */
using SysaRio;
using PETheme;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
namespace SysaRioView;
/// <summary>
/// Скриптовете (.pex): папки (Документи + фирмена), списък с категория, включване в
/// списъка, разрешение за Запис. Пускането става от модулите, посочени в КЪДЕ -
/// тук се управлява само наборът и достъпът.
/// </summary>
public class PluginManagerWindow : DialogWindow
{
    /// <summary>
    /// The source of folders, scripts and settings, and the target of every action. It is required,
    /// so the constructor throws on null.
    /// </summary>
    readonly PluginHost _host;
    /// <summary>
    /// Kept as a field so that OnClosed can detach the exact delegate instance that the constructor
    /// attached.
    /// </summary>
    readonly EventHandler _onChanged;
    /// <summary>
    /// True from the moment a rebuild is queued until its callback starts, so a burst of change
    /// events queues only one rebuild.
    /// </summary>
    bool _isRebuildPending;
    /// <summary>
    /// Holds the folder rows. BuildFolders clears and refills it.
    /// </summary>
    readonly StackPanel _folders = new StackPanel();
    /// <summary>
    /// Holds the column header, the optional empty-state block, the category rows and the script
    /// rows. BuildList clears and refills it.
    /// </summary>
    readonly StackPanel _list = new StackPanel();
    /// <summary>
    /// The footer text that BuildList sets to the file, enabled and error counts.
    /// </summary>
    readonly TextBlock _summary = new TextBlock();

    /// <summary>
    /// Lays out the folders on top, the scrolling list card and the footer, then subscribes to
    /// PluginsChanged and builds the first view. The subscription comes before the first Rebuild,
    /// so a change raised after construction is never missed.
    /// </summary>
    public PluginManagerWindow(PluginHost host)
    {
        _host = host ?? throw new ArgumentNullException(nameof(host));

        Header = "Скриптове";
        Subtitle = "ПЕ Скрипт · включване, права за запис и грешки при зареждане";
        IconKind = "tune";

        HideMaximizeButton = false;
        ResizeMode = ResizeMode.CanResize;
        SizeToContent = SizeToContent.Manual;
        Width = 980;
        Height = 640;
        MinWidth = 720;
        MinHeight = 420;

        var surface = new Border { Child = _list };
        // Makes the shared-size groups of every row grid inside _list, the header included, agree
        // on one width. The Version, Places and Folder columns then line up across all rows.
        Grid.SetIsSharedSizeScope(_list, true);
        var scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = surface
        };
        // Clips the scroller to the rounded card, so content does not paint past its edges.
        var card = new Border { Padding = new Thickness(0), ClipToBounds = true, Child = scroller };
        card.SetResourceReference(StyleProperty, "PE.Card");

        var content = new DockPanel { Margin = new Thickness(22, 18, 22, 18) };
        // Only the folders are docked to the top. The card is added last and fills the remaining
        // space as the DockPanel's last child.
        DockPanel.SetDock(_folders, Dock.Top);
        _folders.Margin = new Thickness(0, 0, 0, 14);
        content.Children.Add(_folders);
        content.Children.Add(card);
        Content = content;

        var refresh = new Button { Content = "Обнови", MinWidth = 110, Margin = new Thickness(0, 0, 8, 0) };
        Ui.SetIcon(refresh, "refresh");
        // Only asks the host to reload. The list changes here only if the host then raises
        // PluginsChanged.
        refresh.Click += (c, e) => _host.Reload();
        var closeButton = new Button { Content = "Затвори", MinWidth = 110, IsCancel = true };
        closeButton.SetResourceReference(StyleProperty, "PE.Button.Primary");
        closeButton.Click += (c, e) => Close();
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        buttons.Children.Add(refresh);
        buttons.Children.Add(closeButton);

        _summary.VerticalAlignment = VerticalAlignment.Center;
        _summary.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");

        var footer = new DockPanel();
        // The buttons dock to the right, and the summary, added last, takes the remaining width on
        // the left.
        DockPanel.SetDock(buttons, Dock.Right);
        footer.Children.Add(buttons);
        footer.Children.Add(_summary);
        Footer = footer;

        // Change events are coalesced here instead of calling Rebuild directly.
        _onChanged = (c, e) => ScheduleRebuild();
        _host.PluginsChanged += _onChanged;
        Rebuild();
    }

    /// <summary>
    /// Detaches from the host before closing. Without this, the host's event would keep a reference
    /// to this window and keep scheduling work for it.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        _host.PluginsChanged -= _onChanged;
        base.OnClosed(e);
    }

    /// <summary>
    /// Queues at most one Rebuild at Background priority, so it runs after pending input and layout
    /// work. For example, three PluginsChanged events raised in one pass queue one callback and
    /// cause one Rebuild. The flag is cleared before the rebuild runs, so a change raised during or
    /// after it queues a new one. The IsLoaded check skips the rebuild for a window that is not
    /// loaded, such as one already closed.
    /// </summary>
    void ScheduleRebuild()
    {
        if (_isRebuildPending) return;
        _isRebuildPending = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                _isRebuildPending = false;
                if (IsLoaded) Rebuild();
            }));
    }

    /// <summary>
    /// Always rebuilds both panels from the current host state. No control is kept or patched
    /// between rebuilds.
    /// </summary>
    void Rebuild()
    {
        BuildFolders();
        BuildList();
    }

    /// <summary>
    /// Папките: лична (Документи), фирмена и примери (ако ги има), всяка със своите бутони.
    /// </summary>
    void BuildFolders()
    {
        _folders.Children.Clear();

        var personal = FolderRow("Лична папка", _host.PersonalFolder,
            "Скриптовете само за вас.");
        var openPersonal = SmallButton("Отвори", "folder_open", "Отваря папката в Explorer");
        openPersonal.Click += (c, e) => _host.OpenPersonalFolder();
        AddRight(personal, openPersonal);
        _folders.Children.Add(personal);

        // An empty or null company path counts as not set. In that case only the choose button is
        // shown.
        var company = _host.Settings.CompanyFolder;
        var hasCompany = !string.IsNullOrEmpty(company);
        var companyRow = FolderRow("Фирмена папка",
            hasCompany ? company! : "не е зададена",
            hasCompany ? "Общите скриптове на фирмата (например в мрежова папка)."
                : "Общите скриптове на фирмата - например мрежова папка, обща за всички.");
        if (hasCompany)
        {
            var detach = SmallButton("Махни", "close", "Скриптовете от фирмената папка вече не се зареждат");
            // Passing null makes the host stop using the company folder.
            detach.Click += (c, e) => _host.SetCompanyFolder(null);
            AddRight(companyRow, detach);

            var openCompany = SmallButton("Отвори", "folder_open", "Отваря папката в Explorer");
            // Reads the setting again at click time instead of capturing the local, so the button
            // opens whatever folder is current.
            openCompany.Click += (c, e) => PluginHost.OpenFolder(_host.Settings.CompanyFolder);
            AddRight(companyRow, openCompany);
        }
        // Buttons docked to the right stack inward in the order they are added. So, when a company
        // folder is set, "Махни" sits at the far right, "Отвори" to its left, and this button
        // leftmost.
        var choose = SmallButton(hasCompany ? "Смени…" : "Избери…", "create_new_folder",
            "Избира фирмената папка със скриптове");
        // The choose button is disabled when the host has no PickFolder set.
        choose.IsEnabled = _host.PickFolder != null;
        choose.Click += (c, e) => _host.ChooseCompanyFolder();
        AddRight(companyRow, choose);
        _folders.Children.Add(companyRow);

        // The samples row appears only when the host reports samples.
        if (_host.HasSamples)
        {
            var samples = FolderRow("Примери", _host.SamplesFolder,
                "Идват с програмата и се обновяват с нея. Изключват се тук; за промени отворете копие в модула „Скриптове“.");
            var open = SmallButton("Отвори", "folder_open", "Отваря папката в Explorer");
            open.Click += (c, e) => PluginHost.OpenFolder(_host.SamplesFolder);
            AddRight(samples, open);
            _folders.Children.Add(samples);
        }
    }

    /// <summary>
    /// Builds a row with a fixed 130-unit bold label docked left. The path-and-hint stack is not
    /// added yet; it is parked in Tag for AddRight. The caller must call AddRight at least once, or
    /// the path and hint never appear.
    /// </summary>
    static DockPanel FolderRow(string name, string path, string hint)
    {
        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 8), LastChildFill = true };
        var label = new TextBlock { Text = name, Width = 130, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(label, Dock.Left);
        row.Children.Add(label);

        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        // A long path is cut with an ellipsis, and the tooltip keeps the full path readable.
        var pathText = new TextBlock { Text = path, TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = path };
        pathText.SetResourceReference(TextBlock.FontFamilyProperty, "PE.Font.Mono");
        pathText.SetResourceReference(TextBlock.FontSizeProperty, "PE.FontSize.Mono");
        var hintText = new TextBlock { Text = hint, TextTrimming = TextTrimming.CharacterEllipsis };
        hintText.SetResourceReference(StyleProperty, "PE.Muted");
        stack.Children.Add(pathText);
        stack.Children.Add(hintText);
        row.Tag = stack;
        return row;
    }

    /// <summary>
    /// Takes the parked stack out, docks the new button right, and then adds the stack back as the
    /// last child. That way the stack stays the fill element between the label and the buttons. The
    /// cast assumes the row came from FolderRow.
    /// </summary>
    static void AddRight(DockPanel row, FrameworkElement button)
    {
        var stack = (FrameworkElement)row.Tag;
        row.Children.Remove(stack);
        button.Margin = new Thickness(8, 0, 0, 0);
        DockPanel.SetDock(button, Dock.Right);
        row.Children.Add(button);
        row.Children.Add(stack);
    }

    /// <summary>
    /// Builds a tool-styled button with an icon and a tooltip, centred vertically within its row.
    /// </summary>
    static Button SmallButton(string text, string icon, string tip)
    {
        var button = new Button { Content = text, ToolTip = tip, VerticalAlignment = VerticalAlignment.Center };
        button.SetResourceReference(StyleProperty, "PE.Button.Tool");
        Ui.SetIcon(button, icon);
        return button;
    }

    /// <summary>
    /// Clears the list and always adds the header first, even when there are no scripts. The
    /// empty-state block does not return early: the grouping below then yields no groups, and the
    /// summary is set to an empty string.
    /// </summary>
    void BuildList()
    {
        _list.Children.Clear();
        var plugins = _host.AllPlugins;
        _list.Children.Add(HeaderRow());

        if (plugins.Count == 0)
        {
            var empty = new StackPanel { Margin = new Thickness(18, 34, 18, 38), HorizontalAlignment = HorizontalAlignment.Center };
            var icon = new Icon { Kind = "bolt", Size = 28 };
            icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.InkFaint");
            var title = new TextBlock
            {
                Text = "Няма скриптове",
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 4)
            };
            var hint = new TextBlock
            {
                Text = "Сложете .pex файл в личната или във фирмената папка - ще се появи тук и в таба „Скриптове“ на модулите от КЪДЕ.",
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 420
            };
            hint.SetResourceReference(StyleProperty, "PE.Muted");
            empty.Children.Add(icon);
            empty.Children.Add(title);
            empty.Children.Add(hint);
            _list.Children.Add(empty);
        }

        // Групиране по категория, но само когато има зададени такива - иначе плоският списък.
        var groups = plugins
            .GroupBy(x => x.Category, StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(x => x.Key.Length == 0 ? 1 : 0)
            .ThenBy(x => x.Key, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // Category rows appear only if at least one script has a category. Otherwise one flat list
        // is shown with no headings.
        var grouped = groups.Any(x => x.Key.Length > 0);
        foreach (var group in groups)
        {
            if (grouped)
                _list.Children.Add(CategoryRow(group.Key.Length > 0 ? group.First().Category : "Без категория",
                    group.Count()));
            foreach (var info in group) _list.Children.Add(PluginRow(info));
        }

        // Counts every file with errors. Only error-free files whose header marks them as plugins
        // and that the settings enable count as active. For example, 5 files with 1 errored and 3
        // enabled plugins give "Файлове: 5 · включени скриптове: 3 · с грешки: 1". The error part
        // is left out when there are no errors.
        var bad = plugins.Count(x => x.HasErrors);
        var active = plugins.Count(x => !x.HasErrors && x.Header.IsPlugin && _host.Settings.IsEnabled(x));
        _summary.Text = plugins.Count == 0 ? string.Empty
            : $"Файлове: {plugins.Count} · включени скриптове: {active}{(bad > 0 ? " · с грешки: " + bad : string.Empty)}";
    }

    /// <summary>
    /// Builds a shaded category heading with the file count. A count of 1 gives "1 файл", and any
    /// other count gives "N файла". The automation name lets screen readers announce the category.
    /// </summary>
    static FrameworkElement CategoryRow(string name, int count)
    {
        var icon = new Icon { Kind = "category", Size = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Primary");
        var label = new TextBlock { Text = name, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        var meta = new TextBlock { Text = "  ·  " + (count == 1 ? "1 файл" : count + " файла"), VerticalAlignment = VerticalAlignment.Center };
        meta.SetResourceReference(TextBlock.StyleProperty, "PE.Muted");
        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        stack.Children.Add(icon);
        stack.Children.Add(label);
        stack.Children.Add(meta);
        var border = new Border
        {
            Padding = new Thickness(18, 10, 18, 8),
            Child = stack,
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        border.SetResourceReference(Border.BackgroundProperty, "PE.Brush.SurfaceAlt");
        border.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Divider");
        AutomationProperties.SetName(border, "Категория " + name);
        return border;
    }

    // Колони: вкл/изкл · скрипт · версия · на кои модули работи · права · папка.
    static Grid RowGrid()
        => new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(64) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 220 },
                new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Version" },
                new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Places" },
                new ColumnDefinition { Width = new GridLength(230) },
                new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Folder" }
            }
        };

    /// <summary>
    /// Uses the same RowGrid as the script rows, so each label sits over its column. The six names
    /// match the six column definitions in order.
    /// </summary>
    static FrameworkElement HeaderRow()
    {
        var grid = RowGrid();
        string[] names = { "ВКЛ.", "СКРИПТ", "ВЕРСИЯ", "КЪДЕ", "ПРАВА", "ПАПКА" };
        for (var i = 0; i < names.Length; i++)
        {
            var cell = new TextBlock { Text = names[i], Margin = new Thickness(0, 0, 18, 0) };
            cell.SetResourceReference(StyleProperty, "PE.SectionLabel");
            Grid.SetColumn(cell, i);
            grid.Children.Add(cell);
        }
        var border = new Border
        {
            Padding = new Thickness(18, 12, 18, 12),
            Child = grid,
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        border.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Divider");
        return border;
    }

    /// <summary>
    /// Builds one six-column grid row for a script. Its toggle, rights button and reveal button
    /// call the host directly, and the row is replaced on the next rebuild.
    /// </summary>
    FrameworkElement PluginRow(PluginInfo plugin)
    {
        var grid = RowGrid();
        var isPlugin = plugin.Header.IsPlugin;

        // Колона 0 - само управлението.
        if (!isPlugin || plugin.IsReplaced)
            Add(grid, Body("—"), 0);
        else if (plugin.HasErrors)
        {
            var error = new Icon
            {
                Kind = "error",
                Size = 18,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(6, 1, 18, 0),
                ToolTip = "С грешки - не се зарежда, докато не се поправи"
            };
            error.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Danger");
            Add(grid, error, 0);
        }
        else
        {
            var check = new CheckBox
            {
                IsChecked = _host.Settings.IsEnabled(plugin),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 18, 0),
                ToolTip = "Включен - бутонът му е в таба „Скриптове“ на модулите от КЪДЕ"
            };
            check.SetResourceReference(StyleProperty, "PE.Switch");
            AutomationProperties.SetName(check, "Включен: " + plugin.Name);
            // Checked and Unchecked each call the host. The switch's initial value is set in the
            // initializer, before these handlers are attached, so setting it does not call the
            // host.
            check.Checked += (c, e) => _host.SetEnabled(plugin, true);
            check.Unchecked += (c, e) => _host.SetEnabled(plugin, false);
            Add(grid, check, 0);
        }

        // Колона 1 - име, описание, бележки и грешки.
        var name = new StackPanel { Margin = new Thickness(0, 0, 18, 0) };
        name.Children.Add(new TextBlock
        {
            Text = plugin.Name,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        if (plugin.Description.Length > 0) name.Children.Add(Muted(plugin.Description, true));
        // The note about running only from the Скриптове module is shown only when there are no
        // errors; the errors take its place.
        if (!isPlugin && !plugin.HasErrors)
            name.Children.Add(Muted("Без СКРИПТ „Име“ в главата - пуска се само от модула „Скриптове“.", true));
        if (plugin.IsReplaced)
            name.Children.Add(Muted("Примерът е заменен от скрипт със същото име в личната или фирмената папка.", true));
        // At most three errors are listed, and the rest are summed up below. For example, 5 errors
        // give three lines plus "… и още 2 грешки".
        foreach (var error in plugin.Errors.Take(3))
        {
            var line = new DockPanel { Margin = new Thickness(0, 4, 0, 0) };
            var icon = new Icon { Kind = "error", Size = 15, Margin = new Thickness(0, 1, 6, 0), VerticalAlignment = VerticalAlignment.Top };
            icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Danger");
            DockPanel.SetDock(icon, Dock.Left);
            var text = new TextBlock { Text = error.ToString(), TextWrapping = TextWrapping.Wrap };
            text.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Danger");
            line.Children.Add(icon);
            line.Children.Add(text);
            name.Children.Add(line);
        }
        if (plugin.Errors.Count > 3) name.Children.Add(Muted($"… и още {plugin.Errors.Count - 3} грешки", false));
        Add(grid, name, 1);

        // An empty version shows as a dash.
        Add(grid, Body(plugin.Version.Length > 0 ? plugin.Version : "—"), 2);
        Add(grid, Body(Places(plugin)), 3);
        Add(grid, Rights(plugin), 4);

        // Колона 5 - файлът със своя бутон: показва го в Explorer, за да се провери,
        // а не да се гадае откъде идва при два скрипта с еднакво име.
        var source = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
        // The file's origin name is shown next to a button that opens Explorer at the file. The
        // button's tooltip carries the full path.
        source.Children.Add(Body(plugin.OriginName));
        var reveal = new Button
        {
            ToolTip = "Показва файла в Explorer:\n" + plugin.FilePath,
            Margin = new Thickness(6, -6, 0, 0)
        };
        reveal.SetResourceReference(StyleProperty, "PE.Button.Icon");
        Ui.SetIcon(reveal, "folder_open");
        AutomationProperties.SetName(reveal, "Покажи файла: " + plugin.Name);
        reveal.Click += (c, e) => PluginHost.ShowFile(plugin.FilePath);
        source.Children.Add(reveal);
        Add(grid, source, 5);

        var row = new Border
        {
            Padding = new Thickness(18, 12, 18, 12),
            Child = grid,
            BorderThickness = new Thickness(0, 0, 0, 1),
            ToolTip = plugin.FilePath
        };
        row.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Divider");
        // A row with errors gets the danger background, on top of its error icon and red error
        // lines.
        if (plugin.HasErrors) row.SetResourceReference(Border.BackgroundProperty, "PE.Brush.DangerBack");
        return row;
    }

    // На кои модули скриптът работи: всички, няколко или само „Скриптове“.
    static string Places(PluginInfo plugin)
    {
        if (!plugin.Header.IsPlugin) return "—";
        var names = plugin.Header.Where.Select(PluginHost.PlaceName).ToList();
        return names.Count <= 0 ? "само в „Скриптове“" : string.Join(", ", names);
    }

    /// <summary>
    /// A script that needs no approval shows only "Четене", with no button. For other scripts, the
    /// state text and the button depend on the write grant as read at build time.
    /// </summary>
    FrameworkElement Rights(PluginInfo plugin)
    {
        var stack = new StackPanel { Margin = new Thickness(0, 0, 18, 0) };
        if (!plugin.NeedsApproval)
        {
            stack.Children.Add(Body("Четене"));
            return stack;
        }

        var granted = _host.Settings.IsWriteGranted(plugin);
        var what = plugin.RightsText;
        // Chooses plural wording when more than one right is requested, or when file use is the
        // only right requested. For example, estimate writing alone gives singular "разрешен".
        // Estimate plus schedule, or files alone, give plural "разрешени".
        var several = (plugin.CanWriteEstimate == true ? 1 : 0)
            + (plugin.CanWriteSchedule == true ? 1 : 0)
            + (plugin.CanUseFiles == true ? 1 : 0) > 1
            || plugin.CanUseFiles && !plugin.CanWriteEstimate && !plugin.CanWriteSchedule;
        var state = new StackPanel { Orientation = Orientation.Horizontal };
        var icon = new Icon
        {
            Kind = granted ? "lock_open" : "lock",
            Size = 15,
            Margin = new Thickness(0, 1, 6, 0),
            VerticalAlignment = VerticalAlignment.Top
        };
        icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, granted ? "PE.Brush.Primary" : "PE.Brush.Warn");
        state.Children.Add(icon);
        // Capitalises the first letter of RightsText, which assumes the text is non-empty whenever
        // approval is needed.
        state.Children.Add(Body(char.ToUpper(what[0]) + what.Substring(1) + " - " +
            (granted ? (several ? "разрешени" : "разрешен") : (several ? "не са разрешени" : "не е разрешен"))));
        stack.Children.Add(state);

        var button = SmallButton(
            granted ? (several ? "Забрани правата" : "Забрани записа") : (several ? "Разреши правата" : "Разреши записа"),
            granted ? "block" : "verified",
            granted ? "Скриптът остава само с четене" : "Разрешава на скрипта: " + what + " (след бутон, с потвърждение)");
        button.HorizontalAlignment = HorizontalAlignment.Left;
        button.Margin = new Thickness(0, 6, 0, 0);
        // A script with errors cannot have its rights changed.
        button.IsEnabled = !plugin.HasErrors;
        // The branch uses the grant state captured when the row was built. The row is correct
        // again only after the host reports the change and the list is rebuilt.
        button.Click += (c, e) => { if (granted) _host.RevokeWrite(plugin); else _host.GrantWrite(plugin); };
        stack.Children.Add(button);
        return stack;
    }

    /// <summary>
    /// Places an element in a grid column and adds it, the one step shared by all row cells.
    /// </summary>
    static void Add(Grid grid, UIElement element, int column)
    {
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }

    /// <summary>
    /// Builds wrapping body text with the right-hand gap that separates columns.
    /// </summary>
    static TextBlock Body(string text)
    {
        var block = new TextBlock { Text = text, Margin = new Thickness(0, 0, 18, 0), TextWrapping = TextWrapping.Wrap };
        block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
        return block;
    }

    /// <summary>
    /// Builds muted secondary text. Wrapping is optional, and the error-overflow line uses no
    /// wrapping.
    /// </summary>
    static TextBlock Muted(string text, bool wrap)
    {
        var block = new TextBlock { Text = text, Margin = new Thickness(0, 2, 0, 0) };
        if (wrap) block.TextWrapping = TextWrapping.Wrap;
        block.SetResourceReference(StyleProperty, "PE.Muted");
        return block;
    }
}
