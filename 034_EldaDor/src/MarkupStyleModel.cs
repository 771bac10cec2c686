/*
 * Holds a markup's stroke and fill colors, stroke thickness and point size as XML attributes, each
 * change raising a notification that MarkupModel re-raises as a Style change. Colors are kept as
 * strings and are not checked here.
 */
#region

using System.Xml.Serialization;

#endregion

namespace EldaDor;

public class MarkupStyleModel : QuantitiesObservable
{
    #region Fields

    private string _strokeColor = "#FF0F6CBD";
    private string _fillColor = "#330F6CBD";
    private double _strokeThickness = 2;
    private double _pointSize = 6;

    #endregion



    #region Properties

    [XmlAttribute]
    public string StrokeColor
    {
        get => _strokeColor;
        set => Set(ref _strokeColor, value);
    }

    [XmlAttribute]
    public string FillColor
    {
        get => _fillColor;
        set => Set(ref _fillColor, value);
    }

    [XmlAttribute]
    public double StrokeThickness
    {
        get => _strokeThickness;
        set => Set(ref _strokeThickness, value);
    }

    [XmlAttribute]
    public double PointSize
    {
        get => _pointSize;
        set => Set(ref _pointSize, value);
    }

    #endregion



    #region Methods

    /// <summary>
    /// Copies the four values into a new instance with no subscribers, so a markup that takes the
    /// copy hooks it without sharing events with the source.
    /// </summary>
    public MarkupStyleModel Clone() =>
        new()
        {
            StrokeColor = _strokeColor,
            FillColor = _fillColor,
            StrokeThickness = _strokeThickness,
            PointSize = _pointSize
        };

    #endregion
}
