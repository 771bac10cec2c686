/*
 * A setting control that carries a title, a description and an integer value as dependency
 * properties. The constructor makes the control the data context of its layout grid, so the markup
 * can read them while the control keeps its host's context.
 */
using System.Windows;
using System.Windows.Controls;

namespace PECommon.Controls;

/// <summary>
/// Логика взаимодействия для NumberSettingControl.xaml
/// </summary>
public partial class NumberSettingControl : UserControl
{
    public string ControlTitle
    {
        get { return (string)GetValue(ControlTitleProperty); }
        set { SetValue(ControlTitleProperty, value); }
    }

    public int IntValue
    {
        get { return (int)GetValue(IntValueProperty); }
        set { SetValue(IntValueProperty, value); }
    }

    public string ControlDescription
    {
        get { return (string)GetValue(ControlDescriptionProperty); }
        set { SetValue(ControlDescriptionProperty, value); }
    }


    public static readonly DependencyProperty ControlTitleProperty =
        DependencyProperty.Register(nameof(ControlTitle), typeof(string), typeof(NumberSettingControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Starts at 0. Being an int, it never holds null, so a control that was never given a value
    /// reports zero.
    /// </summary>
    public static readonly DependencyProperty IntValueProperty =
        DependencyProperty.Register(nameof(IntValue), typeof(int), typeof(NumberSettingControl),
            new PropertyMetadata(0));

    public static readonly DependencyProperty ControlDescriptionProperty =
        DependencyProperty.Register(nameof(ControlDescription), typeof(string), typeof(NumberSettingControl),
            new PropertyMetadata(string.Empty));
    public NumberSettingControl()
    {
        InitializeComponent();
        // This must come after InitializeComponent, because GridLayout is only assigned there.
        this.GridLayout.DataContext = this;
    }
}
