/*
 * A preview panel that holds one AnalisysModel in Source and makes the control itself the data
 * context of its grid.
 */
using PEDataBaseModel;
using System.Windows;
using System.Windows.Controls;

namespace PECommon.Controls;

/// <summary>
/// Логика взаимодействия для DataBaseAnalysisPreviewControl.xaml
/// </summary>
public partial class DataBaseAnalysisPreviewControl : UserControl
{
    public AnalisysModel Source
    {
        get { return (AnalisysModel)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    /// <summary>
    /// The default object in the metadata is one instance shared by every control whose Source has
    /// not been set.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register(nameof(Source), typeof(AnalisysModel), typeof(DataBaseAnalysisPreviewControl),
            new PropertyMetadata(new AnalisysModel()));

    public DataBaseAnalysisPreviewControl()
    {
        InitializeComponent();
        mainGrid.DataContext = this;
    }
}
