/*
 * Holds the results computed for a markup: quantity, length, area, count, volume, framing, a unit
 * and a display string. Nothing here computes them; they are set from outside and saved as XML
 * attributes with the markup. MarkupModel listens to this object's changes and re-raises its own
 * Quantity and Total. Total is Quantity multiplied by the unit price.
 */
#region

using System.Xml.Serialization;

#endregion

namespace EldaDor;

public class MeasurementResultModel : QuantitiesObservable
{
    #region Fields

    private double _quantity;
    private double _length;
    private double _area;
    private int _count;
    private double _volume;
    private double _framing;
    private string _measurementUnit = string.Empty;
    private string _displayValue = string.Empty;

    #endregion

    #region Properties

    [XmlAttribute]
    public double Quantity
    {
        get => _quantity;
        set => Set(ref _quantity, value);
    }

    [XmlAttribute]
    public double Length
    {
        get => _length;
        set => Set(ref _length, value);
    }

    [XmlAttribute]
    public double Area
    {
        get => _area;
        set => Set(ref _area, value);
    }

    [XmlAttribute]
    public int Count
    {
        get => _count;
        set => Set(ref _count, value);
    }

    [XmlAttribute]
    public double Volume
    {
        get => _volume;
        set => Set(ref _volume, value);
    }

    [XmlAttribute]
    public double Framing
    {
        get => _framing;
        set => Set(ref _framing, value);
    }

    [XmlAttribute]
    public string MeasurementUnit
    {
        get => _measurementUnit;
        set => Set(ref _measurementUnit, value);
    }

    [XmlAttribute]
    public string DisplayValue
    {
        get => _displayValue;
        set => Set(ref _displayValue, value);
    }

    #endregion
}
