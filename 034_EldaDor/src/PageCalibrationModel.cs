/*
 * Stores a measured PDF distance with the real distance the user gave for it and derives the page
 * scale from the two. Each setter of either distance raises ScaleFactor. ScaleFactor has no
 * setter, so it is computed on read rather than saved.
 */
#region

using System.Xml.Serialization;

#endregion

namespace EldaDor;

/// <summary>
/// The scale of one page: real distance per PDF unit.
/// </summary>
public class PageCalibrationModel : QuantitiesObservable
{
    #region Fields

    private int _pageNumber;
    private double _pdfDistance;
    private double _realDistance;
    private string _unit = "m";

    #endregion



    #region Properties

    /// <summary>
    /// The page this calibration is used on.
    /// </summary>
    [XmlAttribute]
    public int PageNumber
    {
        get => _pageNumber;
        set => Set(ref _pageNumber, value);
    }

    [XmlAttribute]
    public double PdfDistance
    {
        get => _pdfDistance;
        set
        {
            if (Set(ref _pdfDistance, value))
                Raise(nameof(ScaleFactor));
        }
    }
    
    /// <summary>
    /// The real distance the user gave for the measured PDF distance. <br></br>
    /// The scale factor is:
    /// <code>realDistance / pdfDistance</code>
    /// </summary>
    [XmlAttribute]
    public double RealDistance
    {
        get => _realDistance;
        set
        {
            if (Set(ref _realDistance, value))
                Raise(nameof(ScaleFactor));
        }
    }

    [XmlAttribute]
    public string Unit
    {
        get => _unit;
        set => Set(ref _unit, value);
    }

    /// <summary>
    /// A PDF distance of zero or less yields 0 rather than a division by zero. 200 PDF units
    /// measured as 5 m gives 0.025 m per unit.
    /// </summary>
    public double ScaleFactor => _pdfDistance <= double.Epsilon ? 0 : _realDistance / _pdfDistance;

    #endregion



    #region Methods

    /// <summary>
    /// Copies all four saved values into a new instance.
    /// </summary>
    public PageCalibrationModel Clone() =>
        new()
        {
            PageNumber = _pageNumber,
            PdfDistance = _pdfDistance,
            RealDistance = _realDistance,
            Unit = _unit
        };

    #endregion
}
