/*
 * A menu separator subclass that carries a Header string, so its theme style can show a small
 * group title where a separator line would otherwise appear.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.Controls
{
    /// <summary>
    /// A Word/Excel-style non-interactive group header inside menus and drop-down lists
    /// ("Основные", "Печать", ...). Renders as a small caption instead of a full-height separator.
    /// </summary>
    public class MenuHeader : Separator
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(MenuHeader), new FrameworkPropertyMetadata(null));

        static MenuHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuHeader),
                new FrameworkPropertyMetadata(typeof(MenuHeader)));
        }

        /// <summary>
        /// A local resource reference outranks implicit and theme styles, so the style keyed by
        /// this type applies whenever that resource is in scope.
        /// </summary>
        public MenuHeader()
        {
            SetResourceReference(StyleProperty, typeof(MenuHeader));
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
