/*
 * A reusable tile that exposes a title, two description lines, button text, an image and a command
 * as dependency properties, so a host view can set or bind them like any WPF property. The
 * constructor loads the markup and makes the control itself the data context of its inner layout,
 * so the template can read those properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PECommon.Controls;

/// <summary>
/// Логика взаимодействия для ButtonItemControl.xaml
/// </summary>
public partial class ButtonItemControl : UserControl
{
    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    public string Description1
    {
        get { return (string)GetValue(Description1Property); }
        set { SetValue(Description1Property, value); }
    }

    public string Description2
    {
        get { return (string)GetValue(Description2Property); }
        set { SetValue(Description2Property, value); }
    }

    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }

    public ICommand ButtonCommand
    {
        get { return (ICommand)GetValue(ButtonCommandProperty); }
        set { SetValue(ButtonCommandProperty, value); }
    }

    public ImageSource ButtonImage
    {
        get { return (ImageSource)GetValue(ButtonImageProperty); }
        set { SetValue(ButtonImageProperty, value); }
    }

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(ButtonItemControl),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty Description1Property =
        DependencyProperty.Register(nameof(Description1), typeof(string), typeof(ButtonItemControl),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty Description2Property =
        DependencyProperty.Register(nameof(Description2), typeof(string), typeof(ButtonItemControl),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ButtonTextProperty =
        DependencyProperty.Register(nameof(ButtonText), typeof(string), typeof(ButtonItemControl),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ButtonImageProperty =
        DependencyProperty.Register(nameof(ButtonImage), typeof(ImageSource), typeof(ButtonItemControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ButtonCommandProperty =
        DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(ButtonItemControl), new UIPropertyMetadata(null));

    public ButtonItemControl()
    {
        InitializeComponent();
        // The context is set on the inner panel, not on the control. The control keeps the
        // DataContext it inherits from its host, so bindings the host places on these properties
        // still resolve against the host's data.
        this.ControlLayout.DataContext = this;
    }
}
