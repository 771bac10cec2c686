/*
 * Builds the ribbon tabs of the script editor: "Скрипт" with running, editing, new scripts from
 * templates and examples, and the user's scripts; and "Помощ" with the language reference, which
 * is the last tab, so the host can add its own help group to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>Лентите на редактора на скриптове.</summary>
    public static class ScriptIdeTabs
    {
        /// <summary>
        /// The examples go to openSample; templates and the user's scripts go through the editor's
        /// NewRequested and OpenRequested.
        /// </summary>
        public static IList<RibbonTab> Create(ScriptIde ide, Action<ScriptSample> openSample)
        {
            if (ide == null)
                throw new ArgumentNullException("ide");

            var script = new RibbonTab { Header = "Скрипт" };
            var run = new RibbonGroup { Header = "Изпълнение" };
            run.Items.Add(Button("Изпълни", "bolt", ButtonSize.Large, "Изпълни (F5)", "Пуска скрипта в прегледа върху избраните данни.", ide.RunCommand));
            var edit = new RibbonGroup { Header = "Редактиране" };
            edit.Items.Add(Button("Назад", "undo", ButtonSize.Small, "Назад (Ctrl+Z)", "Отменя последната промяна в текста.", ide.UndoCommand));
            edit.Items.Add(Button("Напред", "redo", ButtonSize.Small, "Напред (Ctrl+Y)", "Връща отменената промяна.", ide.RedoCommand));
            edit.Items.Add(Button("Търси", "search", ButtonSize.Small, "Търси (Ctrl+F)", "Търси в текста; F3 - следващото.", new ActionCommand(() => ide.ShowFind(false), null)));
            edit.Items.Add(Button("Замени", "edit", ButtonSize.Small, "Замени (Ctrl+H)", "Търси и заменя в текста.", new ActionCommand(() => ide.ShowFind(true), null)));
            edit.Items.Add(Button("Коментар", "edit_note", ButtonSize.Small, "Коментар (Ctrl+/)", "Слага или маха # пред избраните редове.", new ActionCommand(ide.ToggleComment, null)));
            var samples = new RibbonGroup { Header = "Нов" };
            samples.Items.Add(SampleButton("Шаблони", "description", "Нов скрипт от шаблон", ScriptTemplates.Templates, ide.RequestNew));
            samples.Items.Add(SampleButton("Примери", "school", "Пример като нов скрипт", ScriptTemplates.Examples, openSample));
            var scripts = new RibbonGroup { Header = "Скриптове" };
            scripts.Items.Add(OpenButton(ide));
            scripts.Items.Add(Button("Папка", "folder_open", ButtonSize.Small, "Папката със скриптове", "Отваря личната папка със скриптове.",
                new ActionCommand(() => ide.PluginHost.OpenPersonalFolder(), () => ide.PluginHost != null)));
            scripts.Items.Add(Button("Мениджър", "tune", ButtonSize.Small, "Мениджър на скриптовете", "Включване и изключване, права за запис, папките.",
                new ActionCommand(() => ide.PluginHost.ShowManager(), () => ide.PluginHost != null)));
            script.Items.Add(run);
            script.Items.Add(edit);
            script.Items.Add(samples);
            script.Items.Add(scripts);

            var help = new RibbonTab { Header = "Помощ" };
            var reference = new RibbonGroup { Header = "Език" };
            reference.Items.Add(Button("Справочник", "help", ButtonSize.Large, "Справочник (F1)", "Думите, функциите и таблиците на езика, с примери.", new ActionCommand(ide.ShowReference, null)));
            help.Items.Add(reference);

            return new List<RibbonTab> { script, help };
        }

        private static RibbonButton Button(string text, string icon, ButtonSize size, string tipTitle, string tipDescription, ICommand command)
        {
            var button = new RibbonButton { Text = text, Size = size, Command = command };
            Ui.SetIcon(button, icon);
            ScreenTip.SetTitle(button, tipTitle);
            ScreenTip.SetDescription(button, tipDescription);
            return button;
        }

        private static RibbonDropDownButton SampleButton(string text, string icon, string tipTitle, IList<ScriptSample> samples, Action<ScriptSample> pick)
        {
            var menu = new ContextMenu();
            foreach (ScriptSample sample in samples)
            {
                ScriptSample captured = sample;
                var item = new MenuItem { Header = sample.Name, ToolTip = sample.Description };
                item.Click += (_, __) => { if (pick != null) pick(captured); };
                menu.Items.Add(item);
            }
            var button = new RibbonDropDownButton { Text = text, Size = ButtonSize.Large, DropDownContent = menu };
            Ui.SetIcon(button, icon);
            ScreenTip.SetTitle(button, tipTitle);
            ScreenTip.SetDescription(button, string.Join(", ", samples.Select(x => x.Name)));
            return button;
        }

        /// <summary>The scripts of the catalog, listed afresh each time the menu opens.</summary>
        private static RibbonDropDownButton OpenButton(ScriptIde ide)
        {
            var menu = new ContextMenu();
            menu.Opened += (_, __) =>
            {
                menu.Items.Clear();
                var plugins = ide.PluginHost != null ? ide.PluginHost.AllPlugins : new List<PluginInfo>();
                foreach (PluginInfo plugin in plugins)
                {
                    string path = plugin.FilePath;
                    var item = new MenuItem { Header = plugin.Name + " (" + plugin.OriginName + ")", ToolTip = path };
                    item.Click += (s, e) => ide.RequestOpen(path);
                    menu.Items.Add(item);
                }
                if (menu.Items.Count == 0)
                    menu.Items.Add(new MenuItem { Header = "Няма скриптове в папките", IsEnabled = false });
            };
            var button = new RibbonDropDownButton { Text = "Отвори", Size = ButtonSize.Large, DropDownContent = menu };
            Ui.SetIcon(button, "file_open");
            ScreenTip.SetTitle(button, "Отвори скрипт");
            ScreenTip.SetDescription(button, "Скриптовете от личната, фирмената папка и примерите.");
            return button;
        }
    }
}
