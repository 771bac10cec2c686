/*
 * Fills the gallery window at start-up. It binds the sorted icon names to the icon list, loads a
 * sample tree of GalleryRow objects into the tree grid, and handles the grid's RowsDropped event
 * by moving the dropped rows inside that same collection. Each of the four dialog buttons builds
 * or calls a dialog and writes its outcome into DialogResultText, so all the demos report to that
 * one text block. GalleryRow supplies the sample data, the recursive parent lookup that the drop
 * handler relies on, and change notification for IsExpanded so the tree can open a group after a
 * drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PETheme.Controls
{
    /// <summary>
    /// Галерия: ресурсите, иконите, числовият индикатор и таблото.
    /// </summary>
    public partial class DesignGallery : PEWindow
    {
        public DesignGallery()
        {
            // Must run first, because the named elements used below stay null until the markup is
            // loaded.
            InitializeComponent();

            // The keys are sorted with OrderBy and copied into a List, so the list shows a fixed,
            // ordered snapshot rather than the dictionary's own order.
            IconList.ItemsSource = IconGlyphs.Map.Keys.OrderBy(k => k).ToList();

            // Sample returns an ObservableCollection, and the drop handler casts RootItemsSource
            // back to that type; giving the grid another collection type would make that cast
            // throw InvalidCastException.
            GalleryTree.RootItemsSource = GalleryRow.Sample();

            // Демо за пренареждане.
            GalleryTree.RowsDropped += (sender, e) =>
            {
                var roots = (System.Collections.ObjectModel.ObservableCollection<GalleryRow>)
                    GalleryTree.RootItemsSource;
                var target = (GalleryRow)e.Target;
                // The target's parent is found before any row is detached, so it reflects the tree
                // as it was when the drop happened.
                var targetParent = GalleryRow.FindParent(roots, target);

                // Each dropped row is first detached from its current parent, so it never sits in
                // two places at once; a top-level row has no parent and is removed from the roots.
                foreach (GalleryRow item in e.Items)
                {
                    var parent = GalleryRow.FindParent(roots, item);
                    if (parent != null) parent.Items.Remove(item);
                    else roots.Remove(item);
                }

                // Inside appends the rows as the target's last children and expands the target;
                // the IsExpanded setter raises PropertyChanged so the grid can show them.
                if (e.Position == RowDropPosition.Inside)
                {
                    foreach (GalleryRow item in e.Items) target.Items.Add(item);
                    target.IsExpanded = true;
                }
                else
                {
                    var siblings = targetParent != null ? targetParent.Items : roots;
                    // The index is taken after the removals. Example: the target is at index 2 and
                    // the drop is After, so pos is 3 and two dropped rows go to 3 and 4, keeping
                    // their order in e.Items; with Before they go to 2 and 3.
                    int pos = siblings.IndexOf(target) +
                              (e.Position == RowDropPosition.After ? 1 : 0);
                    foreach (GalleryRow item in e.Items)
                        siblings.Insert(pos++, item);
                }

                // e.Target is formatted through GalleryRow.ToString, so the summary shows the
                // target's Num.
                Title = $"Drop {e.Items.Count} {e.Position} {e.Target}";
                DialogResultText.Text = Title;
            };

        }

        /// <summary>
        /// Builds the profit dialog entirely in code: a body with a kind selector and a percent
        /// NumericUpDown, and a footer with cancel and accept buttons. The entered value is never
        /// read back; only acceptance is reported.
        /// </summary>
        private void ProfitDialog_Click(object sender, RoutedEventArgs e)
        {
            // With a fixed Width and SizeToContent.Height, the dialog's height follows its content
            // while its width stays at 480.
            var dialog = new DialogWindow
            {
                Header = "Дефиниране на печалба",
                Subtitle = "Прилага се към цялата сметка",
                Width = 480,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize
            };

            var content = new StackPanel
            {
                Margin = new Thickness(22, 20, 22, 20)
            };
            content.Children.Add(new Label { Content = "Вид на печалбата" });
            var kindBox = new ComboBox
            {
                MinHeight = 38,
                Margin = new Thickness(0, 0, 0, 16)
            };
            kindBox.Items.Add("Стандартна дефиниция");
            kindBox.SelectedIndex = 0;
            content.Children.Add(kindBox);
            content.Children.Add(new Label { Content = "Печалба" });
            content.Children.Add(new NumericUpDown
            {
                Value = 10,
                Unit = "%",
                MinHeight = 38,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold
            });
            dialog.Content = content;

            var footer = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            // IsCancel lets Esc or this button close the modal dialog with a false result without
            // any handler.
            var cancel = new Button
            {
                Content = "Откажи",
                IsCancel = true,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Ui.SetIcon(cancel, "undo");
            var accept = new Button
            {
                Content = "Приеми",
                IsDefault = true
            };
            Ui.SetIcon(accept, "check");
            // A resource reference rather than a direct lookup, so the style is resolved from the
            // theme resources once the button is in the dialog's tree and follows later changes to
            // that resource.
            accept.SetResourceReference(StyleProperty, "PE.Button.Primary");
            // IsDefault only makes Enter press this button; setting DialogResult is what closes a
            // window shown with ShowDialog.
            accept.Click += (s, args) => dialog.DialogResult = true;
            footer.Children.Add(cancel);
            footer.Children.Add(accept);
            dialog.Footer = footer;

            // Attached before ShowDialog, which blocks until the dialog closes; any result other
            // than true is reported as refused.
            dialog.Closed += (s, args) =>
                DialogResultText.Text = "Печалба: " +
                    (dialog.DialogResult == true ? "приета" : "отказана");

            dialog.ShowDialog();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The result has three states: true, false, or any other value, which is reported as
            // the dialog being closed without an answer.
            var result = MessageDialog.Confirm(
                "Във файла има незаписани корекции. Желаете ли да ги запаметите?",
                "Внимание");
            DialogResultText.Text =
                "Отговор: " + (result == true ? "Да" : result == false ? "Не" : "затворен");
        }

        private void Alert_Click(object sender, RoutedEventArgs e)
        {
            MessageDialog.Alert("Файлът е записан успешно.", "Запис");
        }

        private void Prompt_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageDialog.Prompt(
                "Име на папката (групата с бази):", "Нова папка", "Моите бази");
            // A null result is shown as a refusal; any returned string, even an empty one, is
            // shown as the name.
            DialogResultText.Text = "Име: " + (result ?? "(отказ)");
        }

    }

    /// <summary>
    /// Ред за демото на таблицата: смесица от група (заглавие + междинна
    /// сума) и обикновен ред с числа.
    /// </summary>
    public class GalleryRow : INotifyPropertyChanged
    {
        public string Num { get; set; }
        public string Basis { get; set; }
        public string Desc { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Group rows leave Qty and Price null, while plain rows get both from Item.
        /// </summary>
        public double? Qty { get; set; }
        public double? Price { get; set; }
        /// <summary>
        /// Never computed from the children: group totals are fixed values set in Sample.
        /// </summary>
        public double Total { get; set; }

        /// <summary>
        /// Created in the constructor, so Sample can fill it with nested collection initializers,
        /// which call Add on the existing collection despite the private setter.
        /// </summary>
        public ObservableCollection<GalleryRow> Items { get; private set; }

        private bool _isExpanded;
        /// <summary>
        /// Only this property raises PropertyChanged; changes to the other properties after binding
        /// do not refresh the grid.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GalleryRow() { Items = new ObservableCollection<GalleryRow>(); }

        public override string ToString() { return Num; }

        /// <summary>
        /// Total is qty times price; for I03, 1250 × 16.18 gives 20225.
        /// </summary>
        private static GalleryRow Item(string num, string basis, string desc,
                                string unit, double qty, double price)
        {
            return new GalleryRow
            {
                Num = num, Basis = basis, Desc = desc, Unit = unit,
                Qty = qty, Price = price, Total = qty * price
            };
        }

        /// <summary>Родителят на елемент, търсен рекурсивно в дървото.</summary>
        public static GalleryRow FindParent(IEnumerable<GalleryRow> rows, GalleryRow child)
        {
            // Depth-first: a row's direct children are checked before its subtree. Contains
            // compares references here, so identical-looking rows are not confused. A top-level
            // row, or one not in the tree, gives null.
            foreach (var row in rows)
            {
                if (row.Items.Contains(child)) return row;
                var found = FindParent(row.Items, child);
                if (found != null) return found;
            }
            return null;
        }

        public static ObservableCollection<GalleryRow> Sample()
        {
            // Each call returns a new tree: one root row holding three section groups, with only
            // the root and the first section expanded.
            return new ObservableCollection<GalleryRow>
            {
                new GalleryRow
                {
                    Num = "",
                    Desc = "Обект: Енергийно обновяване на МЖС сграда на ул. Примерна № 1, гр. Примерово",
                    Total = 627747.71,
                    IsExpanded = true,
                    Items =
                    {
                        new GalleryRow
                        {
                            Num = "I.", Desc = "ЕСМ1 — Топлоизолиране на външни стени",
                            Total = 394105.36, IsExpanded = true,
                            Items =
                            {
                                Item("I01.", "0", "Протокол обр № 2", "", 1, 0),
                                Item("I02.", "", "Подготвителни дейности, мобилизация Мерки по ПБЗ", "", 1, 250.80),
                                Item("I03.", "1/14 61 02", "Доставка и монтаж на Рамково фасадно скеле, включително монтирана стълба, парапети и предпазна фасадна мрежа", "м2", 1250, 16.18),
                                Item("I04.", "2/14-61 05", "Демонтаж на Рамково фасадно скеле, включително извозване", "м2", 1250, 5.50),
                                Item("I05.", "3/14-63 02", "Монтаж на Двуколонна подемна платформа с размери 15/24; шир. 15 м; (до 8 етажа)", "бр", 1, 715.00),
                                Item("I06.", "4/14 63 03", "Немна цена за ползване на Двуколонна подемна платформа с размери 15/24 м. (30 дни) 80 €/ден", "м2", 820, 4.24)
                            }
                        },
                        new GalleryRow
                        {
                            Num = "II.", Desc = "ЕСМ2 — Топлоизолиране на покрив", Total = 78358.56,
                            Items =
                            {
                                Item("II01.", "11/07 22 15", "Доставка и полагане на EPS 5 см.", "м2", 650, 76.91)
                            }
                        },
                        new GalleryRow
                        {
                            Num = "III.", Desc = "ЕСМ3 — Топлоизолиране на под", Total = 34887.15,
                            Items =
                            {
                                Item("III01.", "12/09 24 11", "Доставка и полагане на мазилка по фасади", "м2", 1450, 30.72)
                            }
                        }
                    }
                }
            };
        }

    }

}
