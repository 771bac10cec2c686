/*
 * Shows the start window's section of cards for running scripts. The constructor stacks a section
 * label over a wrap panel and ties Rebuild to the host's PluginsChanged event, running it once
 * right away. Each rebuild asks the host for the scripts registered for "СТАРТ", sorts them and
 * adds one card per script. The whole section collapses whenever that list is empty. Clicking a
 * card runs its script through the host with the same place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    ///   Раздел "Скриптове" на началния прозорец - по една карта за пускане на всеки скрипт
    ///   за старта. Скрит е, докато няма такива скриптове.
    /// </summary>
    public class StartPluginsView : UserControl
    {
        private readonly PluginHost _host;
        /// <summary>
        /// The panel holds only the cards; Rebuild clears and refills it, while the label above it
        /// stays fixed.
        /// </summary>
        private readonly WrapPanel _cards = new WrapPanel();

        public StartPluginsView(PluginHost host)
        {
            if (host == null)
                throw new ArgumentNullException("host");
            _host = host;

            var label = new TextBlock { Text = "СКРИПТОВЕ", Margin = new Thickness(2, 0, 0, 10) };
            label.SetResourceReference(StyleProperty, "PE.SectionLabel");

            var stack = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };
            stack.Children.Add(label);
            stack.Children.Add(_cards);
            Content = stack;

            // The handler captures this view, so the host keeps the view alive for as long as it
            // stays subscribed.
            _host.PluginsChanged += (_, __) => Rebuild();
            Rebuild();
        }

        private void Rebuild()
        {
            _cards.Children.Clear();
            // Scripts with a category come first (key 0 before 1). They are then sorted by
            // category and by name, both ignoring case in the current culture.
            var plugins = _host.PluginsFor("СТАРТ").OrderBy(x => x.Category.Length == 0 ? 1 : 0).ThenBy(x => x.Category, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (PluginInfo plugin in plugins)
                _cards.Children.Add(Card(plugin));
            // The whole section, label included, is hidden while there are no start scripts and
            // reappears on the next rebuild that finds some.
            Visibility = plugins.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private FrameworkElement Card(PluginInfo plugin)
        {
            var icon = new Border { Width = 36, Height = 36, CornerRadius = new CornerRadius(10), Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
            icon.SetResourceReference(Border.BackgroundProperty, "PE.Brush.IconTile");
            var glyph = new Icon { Kind = "bolt", Size = 20 };
            glyph.SetResourceReference(Icon.ForegroundProperty, "PE.Brush.Primary");
            icon.Child = glyph;

            var name = new TextBlock { Text = plugin.Name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };

            var text = new StackPanel { Width = 196 };
            text.Children.Add(name);
            // The description is preferred; without one, the version is used. A category is put in
            // front, so a card with category "X" and only version 2 reads "X · версия 2".
            string sub = plugin.Description.Length > 0 ? plugin.Description : (plugin.Version.Length > 0 ? "версия " + plugin.Version : string.Empty);
            if (plugin.Category.Length > 0)
                sub = sub.Length > 0 ? plugin.Category + " · " + sub : plugin.Category;
            if (sub.Length > 0)
            {
                // The muted line wraps but is capped at a height of 36, and text beyond that is
                // cut off with an ellipsis.
                var muted = new TextBlock { Text = sub, TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.CharacterEllipsis, MaxHeight = 36, Margin = new Thickness(0, 2, 0, 0) };
                muted.SetResourceReference(StyleProperty, "PE.Muted");
                text.Children.Add(muted);
            }

            var row = new DockPanel();
            DockPanel.SetDock(icon, Dock.Left);
            row.Children.Add(icon);
            row.Children.Add(text);

            var button = new System.Windows.Controls.Button
            {
                Content = row,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 12, 12),
                MinHeight = 72
            };
            // The tooltip repeats the name and adds the full description, which the card itself
            // may cut short.
            button.ToolTip = plugin.Description.Length > 0 ? plugin.Name + "\n" + plugin.Description : plugin.Name;
            Ui.SetCornerRadius(button, new CornerRadius(12));
            AutomationProperties.SetName(button, plugin.Name);
            PluginInfo captured = plugin;
            // Every card runs its own script with the fixed place "СТАРТ".
            button.Click += (_, __) => _host.Run(captured, "СТАРТ");
            return button;
        }
    }
}
