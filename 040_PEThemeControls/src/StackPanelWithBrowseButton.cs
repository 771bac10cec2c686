/*
 * A read-only path box with a browse button beside it: the box shows TextBoxText, the button runs
 * BrowseButtonCommand. Its look is the StackPanelWithBrowseButton style of the theme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// Carries only values for its template: a command, the path text and three tooltip slots. All
    /// are registered with null defaults and no change callbacks, so what the button does and what
    /// the box shows depend wholly on the theme template's bindings. The control itself never
    /// writes TextBoxText, so whoever owns BrowseButtonCommand must set the chosen path back. With
    /// a null command, the button has no action.
    /// </summary>
    public class StackPanelWithBrowseButton : Control
    {
        public static readonly DependencyProperty BrowseButtonCommandProperty = DependencyProperty.Register(
            "BrowseButtonCommand", typeof(ICommand), typeof(StackPanelWithBrowseButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Registered without the BindsTwoWayByDefault flag, so a binding to TextBoxText is one-way
        /// unless the binding asks for TwoWay.
        /// </summary>
        public static readonly DependencyProperty TextBoxTextProperty = DependencyProperty.Register(
            "TextBoxText", typeof(string), typeof(StackPanelWithBrowseButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ButtonToolTipProperty = DependencyProperty.Register(
            "ButtonToolTip", typeof(object), typeof(StackPanelWithBrowseButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Kept separate from ButtonToolTip, so the button and the text on it can carry different
        /// tooltips; like them, it is typed object, so a string or any element fits.
        /// </summary>
        public static readonly DependencyProperty ButtonTextTooltipProperty = DependencyProperty.Register(
            "ButtonTextTooltip", typeof(object), typeof(StackPanelWithBrowseButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TextBoxToolTipProperty = DependencyProperty.Register(
            "TextBoxToolTip", typeof(object), typeof(StackPanelWithBrowseButton), new FrameworkPropertyMetadata(null));

        static StackPanelWithBrowseButton()
        {
            // Without this override the control would use Control's style, and the theme style
            // keyed by this type would not apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StackPanelWithBrowseButton),
                new FrameworkPropertyMetadata(typeof(StackPanelWithBrowseButton)));
        }

        public ICommand BrowseButtonCommand
        {
            get { return (ICommand)GetValue(BrowseButtonCommandProperty); }
            set { SetValue(BrowseButtonCommandProperty, value); }
        }

        public string TextBoxText
        {
            get { return (string)GetValue(TextBoxTextProperty); }
            set { SetValue(TextBoxTextProperty, value); }
        }

        public object ButtonToolTip
        {
            get { return GetValue(ButtonToolTipProperty); }
            set { SetValue(ButtonToolTipProperty, value); }
        }

        /// <summary>Tooltip of the text on the button.</summary>
        public object ButtonTextTooltip
        {
            get { return GetValue(ButtonTextTooltipProperty); }
            set { SetValue(ButtonTextTooltipProperty, value); }
        }

        public object TextBoxToolTip
        {
            get { return GetValue(TextBoxToolTipProperty); }
            set { SetValue(TextBoxToolTipProperty, value); }
        }
    }
}
