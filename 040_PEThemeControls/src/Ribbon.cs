/*
 * Implements a ribbon as a Selector whose items are tabs. Selecting a tab publishes that tab's
 * Items through SelectedGroups, marks only that tab as selected and resets the horizontal
 * scroller. The template shows the groups in a ScrollViewer whose overflow is reached by the mouse
 * wheel or by two template buttons, which CanScrollLeft and CanScrollRight enable. Opening the
 * backstage puts the Backstage object into the owning PEWindow's OverlayContent, recolours that
 * window's title bar and listens for Esc on that window until the backstage closes. RibbonTab
 * reports clicks back through Ribbon.Select, and RibbonGroupPanel packs each group's buttons into
 * large columns and stacks of three compact ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PETheme.Controls
{
    /// <summary>
    /// Лента — верхняя полоса окна. Содержит вкладки, каждая с группами, внутри которых кнопки
    /// раскладываются на крупные и мелкие. Ряд групп выбранной вкладки прокручивается по горизонтали.
    /// Кнопка приложения открывает закулисье поверх окна; ленту можно свернуть до ряда вкладок.
    /// </summary>
    [TemplatePart(Name = "PART_GroupsScroller", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_ScrollLeft", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_ScrollRight", Type = typeof(ButtonBase))]
    public class Ribbon : Selector
    {
        /// <summary>
        /// Template parts captured in OnApplyTemplate. Each may be null when the template lacks it,
        /// and their handlers are detached before a new template is read.
        /// </summary>
        private ScrollViewer _scroller;
        private ButtonBase _left, _right;

        /// <summary>
        /// The style is found under the Ribbon type key. Cycle makes arrow-key navigation wrap from
        /// the last element in the ribbon back to the first instead of leaving the ribbon.
        /// </summary>
        static Ribbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(
                typeof(Ribbon), new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }

        /// <summary>
        /// Binds the three routed commands on the ribbon itself, so descendants or template
        /// elements that issue them reach these handlers as the commands route upward.
        /// </summary>
        public Ribbon()
        {
            CommandBindings.Add(new CommandBinding(OpenBackstageCommand, (d, e) => IsBackstageOpen = true));
            CommandBindings.Add(new CommandBinding(CloseBackstageCommand, (d, e) => IsBackstageOpen = false));
            CommandBindings.Add(new CommandBinding(ToggleMinimizedCommand, (d, e) => IsMinimized = !IsMinimized));
            // Loaded runs once the ribbon sits in a window, which is when Window.GetWindow can
            // find a PEWindow. A title set earlier is pushed to the window here, and if nothing is
            // selected the first visible tab is selected.
            Loaded += (d, e) =>
            {
                if (SelectedIndex < 0)
                    SelectFirstVisible();
                ApplyTitle();
            };
        }

        #region Зависимые свойства и способы команд

        /// <summary>
        /// OnTitleChanged forwards every change to the hosting PEWindow. While the ribbon is not
        /// yet in such a window, the value is only stored until Loaded applies it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Ribbon),
                new FrameworkPropertyMetadata(null, OnTitleChanged));

        /// <summary>Заголовок, передаваемый окну.</summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Default content is a fixed string, shown on the application button when nothing else is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ApplicationButtonContentProperty =
            DependencyProperty.Register(nameof(ApplicationButtonContent), typeof(object), typeof(Ribbon),
                new FrameworkPropertyMetadata("Файл"));

        /// <summary>Содержимое кнопки приложения, открывающей закулисье.</summary>
        public object ApplicationButtonContent
        {
            get => GetValue(ApplicationButtonContentProperty);
            set => SetValue(ApplicationButtonContentProperty, value);
        }

        /// <summary>
        /// OnBackstageChanged moves the backstage in and out of the ribbon's logical tree and sets
        /// its Owner.
        /// </summary>
        public static readonly DependencyProperty BackstageProperty =
            DependencyProperty.Register(nameof(Backstage), typeof(Backstage), typeof(Ribbon),
                new FrameworkPropertyMetadata(null, OnBackstageChanged));

        /// <summary>Закулисье; кнопка приложения открывает его.</summary>
        public Backstage Backstage
        {
            get => (Backstage)GetValue(BackstageProperty);
            set => SetValue(BackstageProperty, value);
        }

        /// <summary>
        /// Two-way by default, so a binding can both open the backstage and see Esc close it. The
        /// overlay and title-bar changes happen only in OnIsBackstageOpenChanged.
        /// </summary>
        public static readonly DependencyProperty IsBackstageOpenProperty =
            DependencyProperty.Register(nameof(IsBackstageOpen), typeof(bool), typeof(Ribbon),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsBackstageOpenChanged));

        /// <summary>Открыто ли закулисье (закрывается Esc или командой закрытия).</summary>
        public bool IsBackstageOpen
        {
            get => (bool)GetValue(IsBackstageOpenProperty);
            set => SetValue(IsBackstageOpenProperty, value);
        }

        /// <summary>
        /// A tab click or a keyboard tab selection sets it to false, and ToggleMinimizedCommand
        /// flips it. Nothing in this class reads it to change its own layout.
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty =
            DependencyProperty.Register(nameof(IsMinimized), typeof(bool), typeof(Ribbon),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Свёрнута ли лента до ряда вкладок.
        /// </summary>
        public bool IsMinimized
        {
            get => (bool)GetValue(IsMinimizedProperty);
            set => SetValue(IsMinimizedProperty, value);
        }

        /// <summary>
        /// Read-only flags written only by Scroller_ScrollChanged through their keys. Other code
        /// can read or bind them but cannot set them.
        /// </summary>
        private static readonly DependencyPropertyKey CanScrollLeftKey =
            DependencyProperty.RegisterReadOnly(nameof(CanScrollLeft), typeof(bool), typeof(Ribbon),
                new FrameworkPropertyMetadata(false));

        private static readonly DependencyPropertyKey CanScrollRightKey =
            DependencyProperty.RegisterReadOnly(nameof(CanScrollRight), typeof(bool), typeof(Ribbon),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CanScrollLeftProperty = CanScrollLeftKey.DependencyProperty;
        public static readonly DependencyProperty CanScrollRightProperty = CanScrollRightKey.DependencyProperty;

        /// <summary>Кнопки прокрутки групп видны, когда есть куда прокручивать.</summary>
        public bool CanScrollLeft => (bool)GetValue(CanScrollLeftProperty);

        /// <summary>Кнопки прокрутки групп видны, когда есть куда прокручивать.</summary>
        public bool CanScrollRight => (bool)GetValue(CanScrollRightProperty);

        /// <summary>
        /// Holds the Items of the selected RibbonTab. It is null when nothing is selected or when
        /// the selected item is not itself a RibbonTab, and it is written only in
        /// OnSelectionChanged.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedGroupsKey =
            DependencyProperty.RegisterReadOnly(nameof(SelectedGroups), typeof(IEnumerable), typeof(Ribbon),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SelectedGroupsProperty = SelectedGroupsKey.DependencyProperty;

        /// <summary>Группы выбранной вкладки — лента их показывает.</summary>
        public IEnumerable SelectedGroups => (IEnumerable)GetValue(SelectedGroupsProperty);

        /// <summary>Команда кнопки приложения — открыть закулисье.</summary>
        public static readonly RoutedCommand OpenBackstageCommand = new RoutedCommand("OpenBackstage", typeof(Ribbon));

        /// <summary>Команда закрытия закулисья.</summary>
        public static readonly RoutedCommand CloseBackstageCommand = new RoutedCommand("CloseBackstage", typeof(Ribbon));

        /// <summary>Команда переключателя — свернуть или развернуть ленту.</summary>
        public static readonly RoutedCommand ToggleMinimizedCommand = new RoutedCommand("ToggleMinimized", typeof(Ribbon));

        #endregion

        #region Вкладки и группы

        /// <summary>
        /// Логические дети ленты вместе с закулисьем, если оно задано.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            // Copies the base enumeration and then appends the assigned backstage. This keeps the
            // reported children in step with the AddLogicalChild and RemoveLogicalChild calls in
            // OnBackstageChanged.
            get
            {
                var children = new ArrayList();
                var normal = base.LogicalChildren;
                if (normal != null)
                    while (normal.MoveNext())
                        children.Add(normal.Current);
                if (Backstage != null)
                    children.Add(Backstage);
                return children.GetEnumerator();
            }
        }

        /// <summary>
        /// RibbonTab items serve as their own containers. Any other item is wrapped in a new
        /// RibbonTab from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RibbonTab;

        protected override DependencyObject GetContainerForItemOverride() => new RibbonTab();

        // Группы выбранной вкладки.
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The base call runs first, so SelectedItem already holds the new selection when it is
            // read below.
            base.OnSelectionChanged(e);
            var tab = SelectedItem as RibbonTab;
            SetValue(SelectedGroupsKey, tab?.Items);
            // Each RibbonTab in Items gets IsSelected true only if it is the selected tab, so at
            // most one tab shows as selected.
            foreach (var item in Items)
                if (item is RibbonTab t)
                    t.IsSelected = t == tab; // при пустом выборе все убираются
            // The new tab's groups start at the left edge instead of at the previous tab's offset.
            if (_scroller != null)
                _scroller.ScrollToHorizontalOffset(0);
            // Выбор вкладки с клавиатуры разворачивает свёрнутую ленту.
            if (tab != null && IsMinimized && IsKeyboardFocusWithin)
                IsMinimized = false;
        }

        public override void OnApplyTemplate()
        {
            // Detaches handlers from the previous template's parts before replacing them. Without
            // this, reapplying a template would leave handlers on stale parts or attach them
            // twice.
            if (_scroller != null) _scroller.ScrollChanged -= Scroller_ScrollChanged;
            if (_left != null) _left.Click -= Left_Click;
            if (_right != null) _right.Click -= Right_Click;
            base.OnApplyTemplate();

            // as yields null for a missing or differently typed part, and the null checks below
            // then skip wiring it.
            _scroller = GetTemplateChild("PART_GroupsScroller") as ScrollViewer;
            _left = GetTemplateChild("PART_ScrollLeft") as ButtonBase;
            _right = GetTemplateChild("PART_ScrollRight") as ButtonBase;

            if (_scroller != null) _scroller.ScrollChanged += Scroller_ScrollChanged;
            if (_left != null) _left.Click += Left_Click;
            if (_right != null) _right.Click += Right_Click;
        }

        // Колесо мыши прокручивает ряд групп — без полос прокрутки ряд был бы недоступен.
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Acts only when the pointer is over a scroller that has overflow, so the wheel
            // elsewhere keeps its normal effect. As a preview handler, it sees the wheel before
            // the ribbon's descendants do.
            base.OnPreviewMouseWheel(e);
            if (_scroller != null && _scroller.IsMouseOver && _scroller.ScrollableWidth > 0)
            {
                // Moves by half the wheel delta in pixels. One standard notch of 120 moves the row
                // 60 pixels, and a positive delta moves toward the left end.
                _scroller.ScrollToHorizontalOffset(_scroller.HorizontalOffset - e.Delta / 2d);
                e.Handled = true;
            }
        }

        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The 0.5 tolerance absorbs fractional offsets. With ScrollableWidth 300, an offset of
            // 299.7 already counts as fully right, and an offset of 0.3 counts as fully left.
            SetValue(CanScrollLeftKey, _scroller.HorizontalOffset > 0.5);
            SetValue(CanScrollRightKey, _scroller.HorizontalOffset < _scroller.ScrollableWidth - 0.5);
        }

        /// <summary>
        /// Each click moves 60% of the visible width. With a 500-pixel viewport the row shifts 300
        /// pixels, so 200 pixels of the previous view stay on screen; ScrollViewer keeps the offset
        /// within its range at either end.
        /// </summary>
        private void Left_Click(object sender, RoutedEventArgs e) =>
            _scroller.ScrollToHorizontalOffset(_scroller.HorizontalOffset - _scroller.ViewportWidth * 0.6);

        private void Right_Click(object sender, RoutedEventArgs e) =>
            _scroller.ScrollToHorizontalOffset(_scroller.HorizontalOffset + _scroller.ViewportWidth * 0.6);

        /// <summary>
        /// Only a PEWindow host receives the title. In any other window, or with no window yet, the
        /// call does nothing.
        /// </summary>
        private void ApplyTitle()
        {
            if (Window.GetWindow(this) is PEWindow w)
                w.TitleText = Title;
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Ribbon)d).ApplyTitle();
        }

        /// <summary>
        /// The old backstage leaves the logical tree before the new one joins it, and the new one
        /// gets this ribbon as Owner. Setting the property to null only removes the old one.
        /// </summary>
        private static void OnBackstageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = (Ribbon)d;
            if (e.OldValue != null)
                ribbon.RemoveLogicalChild(e.OldValue);
            if (e.NewValue is Backstage b)
            {
                ribbon.AddLogicalChild(b);
                b.Owner = ribbon;
            }
        }

        /// <summary>
        /// Показывает закулисье поверх содержимого окна или убирает его и меняет фон заголовка окна.
        /// </summary>
        private static void OnIsBackstageOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without a PEWindow host or a Backstage, the flag still changes but nothing is shown
            // or hidden.
            var ribbon = (Ribbon)d;
            if (!(Window.GetWindow(ribbon) is PEWindow window) || ribbon.Backstage == null)
                return;
            if ((bool)e.NewValue)
            {
                // OnOpening is called before the backstage is placed into the overlay.
                ribbon.Backstage.OnOpening();
                window.OverlayContent = ribbon.Backstage;
                // A resource reference rather than a fixed brush, so the title bar follows later
                // changes to that key. Closing restores the PE.Brush.Primary reference.
                window.SetResourceReference(PEWindow.TitleBarBackgroundProperty, "PE.Brush.TitleBarBackstage");
                // Фокус клавиатуры — закулисью, чтобы не оставлять его спрятанному за ним элементу.
                ribbon.Backstage.Focus();
                // Removing before adding keeps exactly one subscription, even if this branch runs
                // again for the same window.
                window.KeyDown -= ribbon.Window_KeyDown;
                window.KeyDown += ribbon.Window_KeyDown;
            }
            else
            {
                // Esc handling stops as soon as the backstage closes, whichever way it was closed.
                window.KeyDown -= ribbon.Window_KeyDown;
                window.OverlayContent = null;
                window.SetResourceReference(PEWindow.TitleBarBackgroundProperty, "PE.Brush.Primary");
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Skips keys that an element inside the window has already handled, so a control that
            // uses Esc itself keeps it.
            if (!e.Handled && e.Key == Key.Escape && IsBackstageOpen)
            {
                IsBackstageOpen = false;
                e.Handled = true;
            }
        }

        #endregion

        #region Выбор вкладки и отрисовка

        /// <summary>Выбирает первую видимую вкладку.</summary>
        public void SelectFirstVisible()
        {
            // Only UIElement items can qualify, so plain data items are never chosen. If no item
            // is visible, the selection stays as it was.
            foreach (var item in Items)
            {
                if (item is UIElement element && element.Visibility == Visibility.Visible)
                {
                    SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Called by RibbonTab clicks. Setting SelectedItem goes through Selector and ends in
        /// OnSelectionChanged.
        /// </summary>
        internal void Select(RibbonTab tab)
        {
            SelectedItem = tab;
        }

        #endregion
    }

    #region Вкладка и её панель

    /// <summary>
    /// Вкладка ленты. Содержит группы и выбирается щелчком по заголовку на строке вкладок.
    /// </summary>
    public class RibbonTab : HeaderedItemsControl
    {
        /// <summary>
        /// Tabs are made non-focusable, so keyboard focus never stops on the tab element itself.
        /// </summary>
        static RibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
            FocusableProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(false));
        }

        /// <summary>Создаёт вкладку и берёт для неё стиль из ресурсов по её типу.</summary>
        public RibbonTab()
        {
            // A dynamic reference, so a RibbonTab style that is added or replaced in resources
            // later is picked up.
            SetResourceReference(StyleProperty, typeof(RibbonTab));
        }

        /// <summary>Выбрана ли вкладка.</summary>
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Reuses Selector.IsSelectedProperty, so the ribbon's writes and any Selector-aware
        /// binding use the same property. Two-way by default and journaled.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(RibbonTab),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                OnIsSelectedChanged));

        /// <summary>
        /// Element children such as groups are hosted directly. Only non-element items get a
        /// generated container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is UIElement;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // ItemsControlFromItemContainer yields the ribbon only when this tab is one of its
            // item containers. A tab hosted elsewhere ignores the click and leaves it unhandled.
            if (ItemsControl.ItemsControlFromItemContainer(this) is Ribbon ribbon)
            {
                ribbon.Select(this);
                // Щелчок по вкладке на свёрнутой ленте разворачивает её.
                if (ribbon.IsMinimized)
                    ribbon.IsMinimized = false;
                // Marking the click handled keeps ancestors from acting on it again.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raises Selected or Unselected from the tab, so ancestors, the ribbon included, see every
        /// change, whether it comes from Ribbon.OnSelectionChanged or from a binding.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = (RibbonTab)d;
            tab.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? Selector.SelectedEvent : Selector.UnselectedEvent, tab));
        }
    }

    /// <summary>
    /// Группа ленты — набор кнопок с подписью.
    /// </summary>
    public class RibbonGroup : HeaderedItemsControl
    {
        static RibbonGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonGroup), new FrameworkPropertyMetadata(typeof(RibbonGroup)));
            // Groups are non-focusable, so focus never lands on the group element itself.
            FocusableProperty.OverrideMetadata(typeof(RibbonGroup), new FrameworkPropertyMetadata(false));
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is UIElement;
    }

    /// <summary>
    /// Панель содержимого группы. Крупные кнопки стоят отдельными столбцами, мелкие складываются
    /// по три в столбце.
    /// </summary>
    public class RibbonGroupPanel : Panel
    {
        /// <summary>
        /// At most three compact buttons share a column, and a fourth starts a new column.
        /// </summary>
        private const int RowsPerColumn = 3;
        /// <summary>
        /// Space in pixels between neighbouring columns; no gap remains after the last one.
        /// </summary>
        private const double Gap = 2;

        /// <summary>Мелкая ли кнопка: размер задан и не крупный.</summary>
        private static bool IsCompact(UIElement child)
        {
            // A child that does not implement IRibbonSized counts as large and takes a column of
            // its own, as does any child whose Size is Large.
            return child is IRibbonSized s && s.Size != ButtonSize.Large;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Compact children build up an open column (columnWidth, columnHeight, row). That
            // column is added to width when it fills, when a large child arrives, or at the end.
            double width = 0, groupHeight = 0, columnWidth = 0, columnHeight = 0;
            int row = 0;
            // Children may take any width but at most the available height.
            var childSize = new Size(double.PositiveInfinity, availableSize.Height);
            foreach (UIElement child in InternalChildren)
            {
                if (child == null || child.Visibility == Visibility.Collapsed)
                    continue;
                child.Measure(childSize);
                if (IsCompact(child))
                {
                    // Example: a 40-wide large button, four compact ones 60 wide and 20 high, then
                    // another 40-wide large one. Width grows by 42, by 62 when the fourth compact
                    // arrives, by 62 when the last large arrives, then by 42, giving 208; minus
                    // the trailing Gap that is 206.
                    if (row == RowsPerColumn)
                    {
                        width += columnWidth + Gap;
                        groupHeight = Math.Max(groupHeight, columnHeight);
                        columnWidth = columnHeight = 0;
                        row = 0;
                    }
                    columnWidth = Math.Max(columnWidth, child.DesiredSize.Width);
                    columnHeight += child.DesiredSize.Height;
                    row++;
                }
                else
                {
                    // A large child first closes any open column of compact ones, so a compact
                    // column never spans across it.
                    if (row > 0)
                    {
                        width += columnWidth + Gap;
                        groupHeight = Math.Max(groupHeight, columnHeight);
                        columnWidth = columnHeight = 0;
                        row = 0;
                    }
                    width += child.DesiredSize.Width + Gap;
                    groupHeight = Math.Max(groupHeight, child.DesiredSize.Height);
                }
            }
            if (row > 0)
            {
                width += columnWidth + Gap;
                groupHeight = Math.Max(groupHeight, columnHeight);
            }
            // Removes the Gap added after the last column. With no visible children, width is 0
            // and Math.Max keeps the result at 0. Height is that of the tallest column or large
            // child.
            return new Size(Math.Max(0, width - Gap), groupHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Repeats MeasureOverride's column rules with positions instead of sums, so each child
            // lands where its width was counted. Both passes must change together.
            double left = 0, top = 0, columnWidth = 0;
            int row = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null || child.Visibility == Visibility.Collapsed)
                    continue;
                if (IsCompact(child))
                {
                    if (row == RowsPerColumn)
                    {
                        left += columnWidth + Gap;
                        top = 0;
                        columnWidth = 0;
                        row = 0;
                    }
                    // Compact children keep their DesiredSize and stack downward from the top of
                    // the current column.
                    child.Arrange(new Rect(left, top, child.DesiredSize.Width, child.DesiredSize.Height));
                    columnWidth = Math.Max(columnWidth, child.DesiredSize.Width);
                    top += child.DesiredSize.Height;
                    row++;
                }
                else
                {
                    if (row > 0)
                    {
                        left += columnWidth + Gap;
                        top = 0;
                        columnWidth = 0;
                        row = 0;
                    }
                    // Large children sit at the top with their DesiredSize and do not stretch to
                    // the panel height.
                    child.Arrange(new Rect(left, 0, child.DesiredSize.Width, child.DesiredSize.Height));
                    left += child.DesiredSize.Width + Gap;
                }
            }
            // Reports the whole final size, however much of it the columns used.
            return finalSize;
        }
    }

    #endregion
}
