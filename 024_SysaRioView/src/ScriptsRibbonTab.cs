/*
 * Builds the "Скриптове" ribbon tab for one module of the program. The constructor adds a group
 * for that module's scripts and a fixed management group, then ties Rebuild to the host's
 * PluginsChanged event and runs it once. From then on the scripts group is refilled from
 * PluginsFor(place) after every change. Scripts that have a category are folded into one drop-down
 * button per category, and the rest become plain buttons; every one of them calls Run on the host
 * with the tab's place. Describe builds each script's tooltip, and PlaceWord names the module in
 * the message shown when there are no scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    ///   Раздел "Скриптове" на лентата за един модул на програмата: група със скриптовете на
    ///   модула и група за управление - мениджъра, папката и обновяването. Скриптовете с
    ///   категория се събират в падащо меню на един бутон.
    /// </summary>
    public class ScriptsRibbonTab : RibbonTab
    {
        // Кога скриптовете на един раздел са повече, всеки става на бутон по-дребен, за да остане
        // ивицата прочетима (макс. ~6 големи бутона).
        private const int LargeButtonLimit = 6;

        private readonly PluginHost _host;
        private readonly string _place;
        /// <summary>
        /// This is the only group that changes after construction: Rebuild empties and refills it,
        /// while the management group stays as it was built.
        /// </summary>
        private readonly RibbonGroup _pluginsGroup = new RibbonGroup { Header = "Скриптове" };

        public ScriptsRibbonTab(PluginHost host, string place)
        {
            // Every button and every Rebuild call into the host, so a null host is rejected here
            // rather than failing later on a click.
            if (host == null)
                throw new ArgumentNullException("host");
            _host = host;
            _place = place;
            Header = "Скриптове";

            var manage = new RibbonGroup { Header = "Управление" };
            manage.Items.Add(Button("Мениджър", "tune", ButtonSize.Large,
                "Мениджър на скриптовете", "Включване и изключване, версии, права за запис, грешки при зареждане и папките.", (_, __) => _host.ShowManager()));
            manage.Items.Add(Button("Папка", "folder_open", ButtonSize.Small,
                "Папката със скриптове", "Отваря личната папка (%AppData%\\PE\\Скриптове). Сложете там .pex файл и той излиза тук.", (_, __) => _host.OpenPersonalFolder()));
            manage.Items.Add(Button("Обнови", "refresh", ButtonSize.Small,
                "Обнови", "Чете папките със скриптове наново. Обикновено не е нужно - промените се виждат сами.", (_, __) => _host.Reload()));

            // The scripts group is added before the management group, so the module's scripts show
            // first on the tab.
            Items.Add(_pluginsGroup);
            Items.Add(manage);

            // The handler is attached before the first Rebuild, so no change can slip in unseen.
            // Because the handler captures this tab, the host keeps the tab alive for as long as
            // the subscription stands.
            _host.PluginsChanged += (_, __) => Rebuild();
            Rebuild();
        }

        public string Place { get { return _place; } }

        private void Rebuild()
        {
            // Clearing first keeps each rebuild from stacking a second copy of the buttons on top
            // of the old ones.
            _pluginsGroup.Items.Clear();
            var plugins = _host.PluginsFor(_place);

            // With no scripts for this place, a muted wrapped hint takes the place of the buttons
            // and the method returns early. For an unknown place the hint reads "този модул".
            if (plugins.Count == 0)
            {
                var empty = new TextBlock
                {
                    Text = "Няма скриптове за " + PlaceWord(_place) + ". Сложете .pex файл в папката със скриптове.",
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 230,
                    VerticalAlignment = VerticalAlignment.Center
                };
                empty.SetResourceReference(FrameworkElement.StyleProperty, "PE.Muted");
                _pluginsGroup.Items.Add(new Border { Height = 72, Padding = new Thickness(8, 0, 8, 0), Child = empty });
                return;
            }

            // С много скриптове всеки става по-дребен, за да остане ивицата прочетима.
            var grouped = plugins.Where(x => x.Category.Length > 0).GroupBy(x => x.Category, StringComparer.CurrentCultureIgnoreCase).OrderBy(x => x.Key, StringComparer.CurrentCultureIgnoreCase).ToList();
            var alone = plugins.Where(x => x.Category.Length == 0).ToList();
            // The limit counts buttons, not scripts: a whole category counts once. For example, 2
            // categories plus 4 standalone scripts make 6 buttons, so all stay large; a seventh
            // standalone script turns every button small.
            var size = grouped.Count + alone.Count <= LargeButtonLimit ? ButtonSize.Large : ButtonSize.Small;

            // Categories are grouped and sorted ignoring case. The label takes the spelling of the
            // first script in the group, so "Отчети" and "отчети" share one button labelled by
            // whichever comes first.
            foreach (var category in grouped)
                _pluginsGroup.Items.Add(CategoryButton(category.First().Category, category.ToList(), size));

            foreach (var plugin in alone)
            {
                PluginInfo captured = plugin;
                // Standalone scripts keep the order PluginsFor returned them in. Each button runs
                // its own script with this tab's place.
                _pluginsGroup.Items.Add(Button(plugin.Name, "bolt", size, plugin.Name, Describe(plugin), (_, __) => _host.Run(captured, _place)));
            }
        }

        /// <summary>
        ///   Скриптовете на една категория в падащо меню на един бутон - лентата не расте, щом
        ///   се добавят нови. Самостоятелните остават изправени бутони.
        /// </summary>
        private RibbonDropDownButton CategoryButton(string category, IList<PluginInfo> plugins, ButtonSize size)
        {
            // Each menu item runs its script with the tab's place, and its tooltip comes from the
            // same Describe text that standalone buttons use.
            var menu = new ContextMenu();
            foreach (PluginInfo plugin in plugins)
            {
                PluginInfo captured = plugin;
                var item = new MenuItem { Header = plugin.Name, Icon = new Icon { Kind = "bolt", Size = 16 }, ToolTip = Describe(plugin) };
                item.Click += (_, __) => _host.Run(captured, _place);
                menu.Items.Add(item);
            }

            var button = new RibbonDropDownButton { Text = category, Size = size, DropDownContent = menu };
            Ui.SetIcon(button, "category");
            ScreenTip.SetTitle(button, category);
            // The tooltip counts and lists the scripts, for example "3 скрипта: A, B, C". The
            // singular wording "1 скрипт: " is used only when the count is one.
            ScreenTip.SetDescription(button, (plugins.Count == 1 ? "1 скрипт: " : plugins.Count.ToString() + " скрипта: ") + string.Join(", ", plugins.Select(x => x.Name)));
            System.Windows.Automation.AutomationProperties.SetName(button, category);
            return button;
        }

        private static RibbonButton Button(string text, string icon, ButtonSize size, string tipTitle, string tipDescription, RoutedEventHandler click)
        {
            var button = new RibbonButton { Text = text, Size = size };
            Ui.SetIcon(button, icon);
            ScreenTip.SetTitle(button, tipTitle);
            ScreenTip.SetDescription(button, tipDescription);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Returns the description, if there is one, followed by a line of facts joined with " · ".
        /// For example, version 1.2 with estimate-write rights and no author gives "версия 1.2 ·
        /// може да добавя и променя редове в сметката · личен".
        /// </summary>
        private static string Describe(PluginInfo plugin)
        {
            var text = new StringBuilder();
            if (plugin.Description.Length > 0)
                text.Append(plugin.Description);
            var parts = new List<string>();
            if (plugin.Version.Length > 0)
                parts.Add("версия " + plugin.Version);
            if (plugin.Author.Length > 0)
                parts.Add(plugin.Author);
            if (plugin.CanWriteEstimate)
                parts.Add("може да добавя и променя редове в сметката");
            if (plugin.CanWriteSchedule)
                parts.Add("мести задачи в графика");
            if (plugin.CanUseFiles)
                parts.Add("чете и преобразува файлове");
            // The origin is always added last, so the facts line is never empty. A sample script
            // wins over a company one, and everything else counts as personal.
            parts.Add(plugin.IsSample ? "пример с програмата" : (plugin.IsCompany ? "фирмен" : "личен"));
            // The line break is added only when a description came first, so scripts without a
            // description show just the facts line.
            if (text.Length > 0) text.Append('\n');
            text.Append(string.Join(" · ", parts));
            return text.ToString();
        }

        private static string PlaceWord(string place)
        {
            // The match is exact and case-sensitive; any place not listed here falls back to "този
            // модул".
            switch (place)
            {
                case "СМЕТКА": return "сметката";
                case "ГРАФИК": return "графика";
                case "КОЛИЧЕСТВА": return "количествата";
                case "БАЗА": return "базата";
                default: return "този модул";
            }
        }
    }
}
