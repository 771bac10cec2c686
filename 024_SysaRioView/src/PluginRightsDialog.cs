/*
 * Builds two windows in code: a modal dialog that asks whether a script may get write or file
 * rights, and a settings card that shows the personal and company script folders and how many
 * scripts loaded. The dialog is built entirely in its private constructor from the three rights
 * flags of a PluginInfo and is reached only through Ask, which hands back the DialogResult. The
 * card keeps a PluginHost and sends its buttons to host methods. It rereads all host state in
 * Refresh, once when it is built and again on every PluginsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SysaRio;
using PETheme;
using PETheme.Controls;
using TextBox = System.Windows.Controls.TextBox;

namespace SysaRioView
{
    /// <summary>
    /// Диалогът за правата на скрипт: какво иска скриптът, какво става при запис и откъде е зареден.
    /// Фокусът е на „Само четене".
    /// </summary>
    public class PluginRightsDialog : DialogWindow
    {
        /// <summary>
        /// Builds the whole dialog from the plugin's flags; nothing is updated later, so the text
        /// reflects the rights as they were when Ask was called.
        /// </summary>
        private PluginRightsDialog(PluginInfo plugin)
        {
            Header = "Права на скрипта";
            Subtitle = plugin.Name;
            IconKind = "security";
            SizeToContent = SizeToContent.Height;
            Width = 520;
            ResizeMode = ResizeMode.NoResize;

            var body = new StackPanel { Margin = new Thickness(22, 18, 22, 20) };
            var abilities = new List<string>();
            var boxes = new List<string>();
            // Each granted right adds a phrase and a capitalised label in the same order, so the
            // lead sentence lists them in parallel; estimate and files together give phrases
            // joined by "и" and labels "ЗАПИС В СМЕТКА; ФАЙЛОВЕ". With no flag set both lists stay
            // empty and the joins produce empty text.
            if (plugin.CanWriteEstimate) { abilities.Add("да добавя и променя редове в сметката"); boxes.Add("ЗАПИС В СМЕТКА"); }
            if (plugin.CanWriteSchedule) { abilities.Add("да мести задачи в графика"); boxes.Add("ЗАПИС В ГРАФИК"); }
            if (plugin.CanUseFiles) { abilities.Add("да чете файлове на компютъра и да ги преобразува"); boxes.Add("ФАЙЛОВЕ"); }
            body.Children.Add(Paragraph(string.Format(CultureInfo.InvariantCulture,
                "Скриптът „{0}“ иска право {1} (ПРАВА {2}).",
                plugin.Name, string.Join(" и ", abilities), string.Join("; ", boxes)), true));
            // One explanatory paragraph per granted right follows the lead sentence, in the same
            // order as the lists above.
            if (plugin.CanWriteEstimate)
            {
                body.Children.Add(Paragraph("Скриптът пише само след бутон в него. Преди запис виждате редовете или промените (сега → ново) и потвърждавате, а всеки запис е една стъпка в „Назад“.", false));
            }
            if (plugin.CanWriteSchedule)
            {
                body.Children.Add(Paragraph(
                    "Задачите се местят само след бутон: преди запис виждате задачите със сегашното и новото начало и потвърждавате. "
                    + "Началата се налагат с организационни връзки (в „Предшественици“ - с „орг“), а записът е една стъпка в „Назад“.", false));
            }
            if (plugin.CanUseFiles)
            {
                body.Children.Add(Paragraph(
                    "Файловете се записват само след бутон и с готовите преобразувания на програмата (стари формати, Excel, количества, график): преди запис виждате списъка и потвърждавате, "
                    + "източниците не се променят, а заменен файл остава до новия като „.bak“.", false));
            }
            // The closing sentence depends only on the file right: when files are requested, it
            // also states that the script stays with the document it was started from.
            body.Children.Add(Paragraph(
                plugin.CanUseFiles
                    ? "Без правата скриптът работи само с документа, от който е пуснат, и само с четене."
                    : "Без правото скриптът работи само с четене.", false));

            var details = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
            // Version and Author are read through Length, so both must be non-null; the row
            // appears when either of them has text.
            if (plugin.Version.Length > 0 || plugin.Author.Length > 0)
            {
                details.Children.Add(Detail("Версия и автор", Join(plugin.Version, plugin.Author)));
            }
            // The source label prefers IsSample over IsCompany and falls back to the personal
            // folder; the full path is shown and wraps.
            details.Children.Add(Detail(plugin.IsSample ? "Примери" : plugin.IsCompany ? "Фирмена папка" : "Лична папка", plugin.FilePath));
            body.Children.Add(details);
            Content = body;

            Button readOnly = new Button { Content = "Само четене", MinWidth = 120, Margin = new Thickness(0, 0, 8, 0) };
            // Setting DialogResult closes the modal window; closing it any other way leaves
            // DialogResult null, which Ask passes on.
            readOnly.Click += delegate { DialogResult = false; };

            // The label is the short "Разреши" when files or schedule rights are requested, and
            // "Разреши записа" only when the estimate right is the only one.
            Button allow = new Button
            {
                Content = plugin.CanUseFiles || plugin.CanWriteSchedule ? "Разреши" : "Разреши записа",
                MinWidth = 140,
                IsDefault = true
            };
            allow.SetResourceReference(StyleProperty, "PE.Button.Primary");
            allow.Click += delegate { DialogResult = true; };

            StackPanel buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            buttons.Children.Add(readOnly);
            buttons.Children.Add(allow);
            Footer = buttons;

            // Focus is set on Loaded because an element cannot take keyboard focus before the
            // window is shown.
            Loaded += delegate { readOnly.Focus(); };
        }

        /// <summary>
        /// Показва диалога. Връща true при разрешение, false при отказ, null ако е затворен без решение.
        /// </summary>
        public static bool? Ask(PluginInfo plugin, Window owner)
        {
            // Ask is the only way to get this dialog, because the constructor is private.
            PluginRightsDialog dialog = new PluginRightsDialog(plugin);
            // An owner is attached only when it is already loaded, since WPF throws when Owner is
            // set to a window that has not been shown; a null or unloaded owner leaves the dialog
            // unowned at its default position.
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            dialog.ShowDialog();
            // Returns true or false only when one of the two buttons set it, and null otherwise.
            return dialog.DialogResult;
        }

        /// <summary>
        /// Formats the version and author detail: author only gives the author, version "1.2" only
        /// gives "версия 1.2", and both give "версия 1.2 · " followed by the author. Neither
        /// argument may be null.
        /// </summary>
        private static string Join(string first, string second)
        {
            if (first.Length == 0)
            {
                return second;
            }
            return second.Length == 0 ? "версия " + first : "версия " + first + " · " + second;
        }

        /// <summary>
        /// The lead paragraph is semibold in the default colour; the others take the body ink
        /// brush, which as a resource reference follows later theme changes.
        /// </summary>
        private static TextBlock Paragraph(string text, bool isLead)
        {
            TextBlock tb = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, LineHeight = 20, Margin = new Thickness(0, 0, 0, 10) };
            if (isLead)
            {
                tb.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                tb.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
            }
            return tb;
        }

        /// <summary>
        /// Builds a label and value row with a fixed 130-unit label column; the value takes the
        /// remaining width and wraps long paths.
        /// </summary>
        private static FrameworkElement Detail(string name, string value)
        {
            Grid grid = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            TextBlock left = new TextBlock { Text = name };
            left.SetResourceReference(StyleProperty, "PE.Muted");
            TextBlock right = new TextBlock { Text = value, TextWrapping = TextWrapping.Wrap };
            right.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
            Grid.SetColumn(right, 1);
            grid.Children.Add(left);
            grid.Children.Add(right);
            return grid;
        }
    }

    /// <summary>
    /// Картата „Скриптове" в настройките: личната и фирмената папка и броят на заредените скриптове.
    /// </summary>
    public class PluginSettingsCard : UserControl
    {
        /// <summary>
        /// The host is the only data source; the text blocks and the two company-folder buttons are
        /// fields because Refresh rewrites them.
        /// </summary>
        private readonly PluginHost _host;
        private readonly TextBlock _personal = new TextBlock();
        private readonly TextBlock _company = new TextBlock();
        private readonly TextBlock _count = new TextBlock();
        private readonly Button _choose = new Button();
        private readonly Button _remove = new Button();

        /// <summary>
        /// Lays out a header row with the manager button and then three rows built by Row; button
        /// handlers call the host directly, and results come back through PluginsChanged.
        /// </summary>
        public PluginSettingsCard(PluginHost host)
        {
            if (host == null)
            {
                // The host is required up front because every handler and Refresh use it.
                throw new ArgumentNullException("host");
            }
            _host = host;

            Border card = new Border { Padding = new Thickness(0) };
            card.SetResourceReference(StyleProperty, "PE.Card");
            StackPanel body = new StackPanel();

            Button manage = new Button { Content = "Скриптове…", VerticalAlignment = VerticalAlignment.Center };
            Ui.SetIcon(manage, "tune");
            manage.Click += delegate { _host.ShowManager(); };
            TextBlock head = new TextBlock { Text = "СКРИПТОВЕ (ПЕ СКРИПТ)", VerticalAlignment = VerticalAlignment.Center };
            head.SetResourceReference(StyleProperty, "PE.SectionLabel");
            DockPanel headRow = new DockPanel { Margin = new Thickness(22, 16, 22, 14) };
            DockPanel.SetDock(manage, Dock.Right);
            headRow.Children.Add(manage);
            headRow.Children.Add(head);
            body.Children.Add(headRow);

            Button openPersonal = new Button { Content = "Отвори" };
            Ui.SetIcon(openPersonal, "folder_open");
            openPersonal.Click += delegate { _host.OpenPersonalFolder(); };
            body.Children.Add(Row("Лична папка", _personal, "Скриптовете само за вас.", openPersonal));

            // The choose and remove buttons are fields because their label and visibility depend
            // on whether a company folder is set; remove clears the folder by passing null.
            _choose.Click += delegate { _host.ChooseCompanyFolder(); };
            Ui.SetIcon(_choose, "create_new_folder");
            _remove.Content = "Махни";
            _remove.Margin = new Thickness(0, 0, 8, 0);
            _remove.Click += delegate { _host.SetCompanyFolder(null); };
            StackPanel actions = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            actions.Children.Add(_remove);
            actions.Children.Add(_choose);
            body.Children.Add(Row("Фирмена папка", _company, "Общите скриптове на фирмата - например мрежова папка.", actions));

            _count.VerticalAlignment = VerticalAlignment.Center;
            // The count row has no action, so Row leaves its third column empty.
            body.Children.Add(Row("Заредени", _count, "Обновява се сам при промяна на файловете в папките.", null));

            card.Child = body;
            Content = card;

            // Refresh fills the rows now and runs again whenever the host raises PluginsChanged.
            host.PluginsChanged += delegate { Refresh(); };
            Refresh();
        }

        /// <summary>
        /// Builds a three-column row: a fixed 220-unit label, a star-width value with its hint
        /// below it, and an auto-width action. It changes the given TextBlock to trim with an
        /// ellipsis, so long paths are cut and the tooltip set in Refresh shows them in full.
        /// </summary>
        private static FrameworkElement Row(string name, TextBlock value, string hint, FrameworkElement action)
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TextBlock n = new TextBlock { Text = name, FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 18, 0) };
            grid.Children.Add(n);
            StackPanel text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 18, 0) };
            value.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Children.Add(value);
            TextBlock h = new TextBlock { Text = hint, TextWrapping = TextWrapping.Wrap };
            h.SetResourceReference(StyleProperty, "PE.Muted");
            text.Children.Add(h);
            Grid.SetColumn(text, 1);
            grid.Children.Add(text);
            if (action != null)
            {
                action.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(action, 2);
                grid.Children.Add(action);
            }
            Border row = new Border
            {
                Padding = new Thickness(22, 12, 22, 12),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Child = grid
            };
            // Each row draws only a top border, so stacked rows are separated by a single divider
            // line.
            row.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Divider");
            return row;
        }

        /// <summary>
        /// Reads the folders and plugin list from the host and rewrites every changing part of the
        /// card.
        /// </summary>
        private void Refresh()
        {
            _personal.Text = _host.PersonalFolder;
            _personal.ToolTip = _host.PersonalFolder;
            string folder = _host.Settings.CompanyFolder;
            bool has = !string.IsNullOrEmpty(folder);
            _company.Text = has ? folder : "не е зададена";
            _company.ToolTip = has ? folder : null;
            _choose.Content = has ? "Смени…" : "Избери…";
            // Choosing is disabled whenever the host has no PickFolder, whether or not a folder is
            // already set.
            _choose.IsEnabled = _host.PickFolder != null;
            // Remove is collapsed while no company folder is set, so it never offers to clear an
            // empty setting.
            _remove.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
            IList<PluginInfo> all = _host.AllPlugins;
            // Working scripts must have IsPlugin and no errors, while broken counts every entry
            // with errors; an entry without IsPlugin and without errors counts in neither but
            // still makes the list non-empty. Three working and one broken give "скриптове: 3 · с
            // грешки: 1"; an empty list gives "няма скриптове".
            int plugins = System.Linq.Enumerable.Count(all, x => x.Header.IsPlugin && !x.HasErrors);
            int broken = System.Linq.Enumerable.Count(all, x => x.HasErrors);
            _count.Text = all.Count == 0
                ? "няма скриптове"
                : string.Format(CultureInfo.InvariantCulture, "скриптове: {0}{1}", plugins, broken > 0 ? " · с грешки: " + broken : string.Empty);
        }
    }
}
