/*
 * Declares the ribbon's button types: plain, toggle, split and drop-down, each deriving from a
 * button class and implementing IRibbonSized. Their shared properties are registered once as
 * attached properties on RibbonButtonProperties. Each class re-exposes them through AddOwner, so
 * all four use the same property objects, defaults and metadata. Each constructor binds the
 * automation name to Text. Because Size affects parent measure, a RibbonGroupPanel regroups its
 * columns whenever a button switches between large and compact.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace PETheme.Controls
{
    #region Свойства состояния

    /// <summary>Общие свойства кнопок ленты: текст, размер, картинки и признак основной кнопки.</summary>
    internal static class RibbonButtonProperties
    {
        /// <summary>
        /// No default. The same value drives the button's automation name through
        /// BindAutomationName.
        /// </summary>
        internal static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RibbonButtonProperties),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Default Large means a button with no Size set is laid out as large. AffectsParentMeasure
        /// makes a change invalidate the parent panel's measure.
        /// </summary>
        internal static readonly DependencyProperty SizeProperty =
            DependencyProperty.RegisterAttached("Size", typeof(ButtonSize), typeof(RibbonButtonProperties),
                new FrameworkPropertyMetadata(ButtonSize.Large, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Image for the large size; SmallImage below is its counterpart. Nothing in this file
        /// chooses between them.
        /// </summary>
        internal static readonly DependencyProperty LargeImageProperty =
            DependencyProperty.RegisterAttached("LargeImage", typeof(ImageSource), typeof(RibbonButtonProperties),
                new FrameworkPropertyMetadata(null));

        internal static readonly DependencyProperty SmallImageProperty =
            DependencyProperty.RegisterAttached("SmallImage", typeof(ImageSource), typeof(RibbonButtonProperties),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Default false. It is only stored here and has no behaviour in this file.
        /// </summary>
        internal static readonly DependencyProperty IsPrimaryProperty =
            DependencyProperty.RegisterAttached("IsPrimary", typeof(bool), typeof(RibbonButtonProperties),
                new FrameworkPropertyMetadata(false));

        // Текст кнопки — её имя для вспомогательной технологии: кнопки в ленте без видимого текста
        // (без него они были бы безымянными для читалок с экрана).
        internal static void BindAutomationName(FrameworkElement button)
        {
            // The binding's source is the button itself and its path is the shared Text property,
            // which every button class owns through AddOwner, so the name follows Text on all
            // four. A local AutomationProperties.Name set later replaces this binding.
            button.SetBinding(System.Windows.Automation.AutomationProperties.NameProperty,
                new System.Windows.Data.Binding { Path = new PropertyPath(TextProperty), Source = button });
        }
    }

    #endregion

    #region Кнопки

    /// <summary>Простая кнопка ленты — крупная или тонкая.</summary>
    public class RibbonButton : Button, IRibbonSized
    {
        /// <summary>
        /// The style is looked up under this class's type key instead of Button's.
        /// </summary>
        static RibbonButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonButton), new FrameworkPropertyMetadata(typeof(RibbonButton)));
        }

        /// <summary>
        /// Bound once here, so the automation name tracks Text for the button's whole lifetime.
        /// </summary>
        public RibbonButton()
        {
            RibbonButtonProperties.BindAutomationName(this);
        }

        /// <summary>
        /// Wrappers over the AddOwner fields below. These fields are the same property objects
        /// registered in RibbonButtonProperties.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ButtonSize Size { get => (ButtonSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public ImageSource LargeImage { get => (ImageSource)GetValue(LargeImageProperty); set => SetValue(LargeImageProperty, value); }
        public ImageSource SmallImage { get => (ImageSource)GetValue(SmallImageProperty); set => SetValue(SmallImageProperty, value); }
        public bool IsPrimary { get => (bool)GetValue(IsPrimaryProperty); set => SetValue(IsPrimaryProperty, value); }

        /// <summary>
        /// AddOwner without new metadata keeps the Large default and AffectsParentMeasure.
        /// </summary>
        public static readonly DependencyProperty TextProperty = RibbonButtonProperties.TextProperty.AddOwner(typeof(RibbonButton));
        public static readonly DependencyProperty SizeProperty = RibbonButtonProperties.SizeProperty.AddOwner(typeof(RibbonButton));
        public static readonly DependencyProperty LargeImageProperty = RibbonButtonProperties.LargeImageProperty.AddOwner(typeof(RibbonButton));
        public static readonly DependencyProperty SmallImageProperty = RibbonButtonProperties.SmallImageProperty.AddOwner(typeof(RibbonButton));
        public static readonly DependencyProperty IsPrimaryProperty = RibbonButtonProperties.IsPrimaryProperty.AddOwner(typeof(RibbonButton));
    }

    /// <summary>Кнопка-переключатель ленты.</summary>
    public class RibbonToggleButton : ToggleButton, IRibbonSized
    {
        /// <summary>
        /// Its own style key gives toggle buttons their own template.
        /// </summary>
        static RibbonToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonToggleButton), new FrameworkPropertyMetadata(typeof(RibbonToggleButton)));
        }

        /// <summary>
        /// Same automation-name binding as the plain button.
        /// </summary>
        public RibbonToggleButton()
        {
            RibbonButtonProperties.BindAutomationName(this);
        }

        /// <summary>
        /// Text, Size and the two images. Size is the value that RibbonGroupPanel reads through
        /// IRibbonSized.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ButtonSize Size { get => (ButtonSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public ImageSource LargeImage { get => (ImageSource)GetValue(LargeImageProperty); set => SetValue(LargeImageProperty, value); }
        public ImageSource SmallImage { get => (ImageSource)GetValue(SmallImageProperty); set => SetValue(SmallImageProperty, value); }

        /// <summary>
        /// Shared property objects again, so a Size change here re-measures the parent panel like
        /// any other ribbon button.
        /// </summary>
        public static readonly DependencyProperty TextProperty = RibbonButtonProperties.TextProperty.AddOwner(typeof(RibbonToggleButton));
        public static readonly DependencyProperty SizeProperty = RibbonButtonProperties.SizeProperty.AddOwner(typeof(RibbonToggleButton));
        public static readonly DependencyProperty LargeImageProperty = RibbonButtonProperties.LargeImageProperty.AddOwner(typeof(RibbonToggleButton));
        public static readonly DependencyProperty SmallImageProperty = RibbonButtonProperties.SmallImageProperty.AddOwner(typeof(RibbonToggleButton));
    }

    /// <summary>Кнопка ленты с основным действием и меню.</summary>
    [ContentProperty("Items")]
    public class RibbonSplitButton : SplitButton, IRibbonSized
    {
        /// <summary>Пункты меню, объявленные в XAML внутри кнопки.</summary>
        public ItemCollection Items => DropDownSupport.MenuItems(DropDownContent, content => DropDownContent = content);

        /// <summary>
        /// Replaces the SplitButton style key with this class's own.
        /// </summary>
        static RibbonSplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonSplitButton), new FrameworkPropertyMetadata(typeof(RibbonSplitButton)));
        }

        /// <summary>
        /// The name binding applies to the split button as a whole.
        /// </summary>
        public RibbonSplitButton()
        {
            RibbonButtonProperties.BindAutomationName(this);
        }

        /// <summary>
        /// Same five wrappers as the plain button, IsPrimary included.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ButtonSize Size { get => (ButtonSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public ImageSource LargeImage { get => (ImageSource)GetValue(LargeImageProperty); set => SetValue(LargeImageProperty, value); }
        public ImageSource SmallImage { get => (ImageSource)GetValue(SmallImageProperty); set => SetValue(SmallImageProperty, value); }
        public bool IsPrimary { get => (bool)GetValue(IsPrimaryProperty); set => SetValue(IsPrimaryProperty, value); }

        /// <summary>
        /// Shared objects, so attached values set through RibbonButtonProperties and values set
        /// here are the same value.
        /// </summary>
        public static readonly DependencyProperty TextProperty = RibbonButtonProperties.TextProperty.AddOwner(typeof(RibbonSplitButton));
        public static readonly DependencyProperty SizeProperty = RibbonButtonProperties.SizeProperty.AddOwner(typeof(RibbonSplitButton));
        public static readonly DependencyProperty LargeImageProperty = RibbonButtonProperties.LargeImageProperty.AddOwner(typeof(RibbonSplitButton));
        public static readonly DependencyProperty SmallImageProperty = RibbonButtonProperties.SmallImageProperty.AddOwner(typeof(RibbonSplitButton));
        public static readonly DependencyProperty IsPrimaryProperty = RibbonButtonProperties.IsPrimaryProperty.AddOwner(typeof(RibbonSplitButton));
    }

    /// <summary>Кнопка ленты, открывающая меню.</summary>
    [ContentProperty("Items")]
    public class RibbonDropDownButton : DropDownButton, IRibbonSized
    {
        /// <summary>Пункты меню, объявленные в XAML внутри кнопки.</summary>
        public ItemCollection Items => DropDownSupport.MenuItems(DropDownContent, content => DropDownContent = content);

        /// <summary>
        /// Элементы меню из привязанного списка: каждый показывается по ItemTemplate во
        /// всплывающем списке кнопки.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RibbonDropDownButton),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(RibbonDropDownButton),
                new FrameworkPropertyMetadata(null));

        /// <summary>Шаблон по елемент, когато ItemTemplate не е зададен (напр. разделител за null).</summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(RibbonDropDownButton),
                new FrameworkPropertyMetadata(null));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplateSelector ItemTemplateSelector { get => (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); set => SetValue(ItemTemplateSelectorProperty, value); }

        // Список создаётся один раз и следует за ItemsSource и ItemTemplate кнопки.
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (RibbonDropDownButton)d;
            if (button.DropDownContent != null)
                return;
            var list = new ItemsControl();
            list.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(ItemsSource)) { Source = button });
            list.SetBinding(ItemsControl.ItemTemplateProperty, new System.Windows.Data.Binding(nameof(ItemTemplate)) { Source = button });
            list.SetBinding(ItemsControl.ItemTemplateSelectorProperty, new System.Windows.Data.Binding(nameof(ItemTemplateSelector)) { Source = button });
            button.DropDownContent = list;
        }

        /// <summary>
        /// Own style key, separate from DropDownButton's.
        /// </summary>
        static RibbonDropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonDropDownButton), new FrameworkPropertyMetadata(typeof(RibbonDropDownButton)));
        }

        /// <summary>
        /// The name binding gives the menu button a readable name from Text.
        /// </summary>
        public RibbonDropDownButton()
        {
            RibbonButtonProperties.BindAutomationName(this);
        }

        /// <summary>
        /// Same five wrappers, backed by the shared properties below.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ButtonSize Size { get => (ButtonSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public ImageSource LargeImage { get => (ImageSource)GetValue(LargeImageProperty); set => SetValue(LargeImageProperty, value); }
        public ImageSource SmallImage { get => (ImageSource)GetValue(SmallImageProperty); set => SetValue(SmallImageProperty, value); }
        public bool IsPrimary { get => (bool)GetValue(IsPrimaryProperty); set => SetValue(IsPrimaryProperty, value); }

        /// <summary>
        /// As with the other classes, AddOwner keeps the shared defaults, including Large for Size.
        /// </summary>
        public static readonly DependencyProperty TextProperty = RibbonButtonProperties.TextProperty.AddOwner(typeof(RibbonDropDownButton));
        public static readonly DependencyProperty SizeProperty = RibbonButtonProperties.SizeProperty.AddOwner(typeof(RibbonDropDownButton));
        public static readonly DependencyProperty LargeImageProperty = RibbonButtonProperties.LargeImageProperty.AddOwner(typeof(RibbonDropDownButton));
        public static readonly DependencyProperty SmallImageProperty = RibbonButtonProperties.SmallImageProperty.AddOwner(typeof(RibbonDropDownButton));
        public static readonly DependencyProperty IsPrimaryProperty = RibbonButtonProperties.IsPrimaryProperty.AddOwner(typeof(RibbonDropDownButton));
    }

    #endregion
}
