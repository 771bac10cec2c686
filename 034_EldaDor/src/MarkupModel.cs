/*
 * Represents one markup drawn on a PDF page and keeps user-interface bindings current as any part
 * of it changes. The constructor and the setters of Points, Style, Measurement and CustomValues
 * subscribe this object to the change events of the held objects and of every item in the held
 * collections. An edit deep inside them is then re-raised as a change of the owning property.
 * Quantity and Total are read through from the measurement and unit price, and shape flags are
 * read from Type.
 */
#region

using SysaRio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

#endregion

namespace EldaDor;

public class MarkupModel : QuantitiesObservable
{
    #region Fields

    /// <summary>
    /// A new Guid per instance; a loaded markup gets the saved value through the setter, replacing
    /// this one.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private int _pageNumber;

    private MarkupType _type;
    private ObservableCollection<PdfPointModel> _points = [];
    private MarkupStyleModel _style = new();
    private MeasurementResultModel _measurement = new();
    private string _subject = string.Empty;
    private string _layer = "Default";
    private string _space = string.Empty;
    private string _drawingName = string.Empty;
    private string _unit = string.Empty;
    private double _unitPrice;
    private string _notes = string.Empty;
    private string _text = string.Empty;
    private List<RebarShapeModel>? _rebarShapes;
    private List<AreaHoleModel>? _holes;
    private double _height;
    private double _width;
    private double _step;
    private SeriesDirection _direction;
    private MarkupMaterial _material;
    private string _profile = string.Empty;
    private string _grade = string.Empty;
    private string _mark = string.Empty;
    private double _density;
    private SteelResult? _steel;
    private MarkupSlopeModel? _slope;
    private bool _isVisible = true;
    private ObservableCollection<MarkupCustomValueModel> _customValues = [];
    private Guid _toolTemplateId = Guid.Empty;
    private DateTime _createdOn = DateTime.UtcNow;

    #endregion


    #region Methods

    /// <summary>
    /// Hooks the objects and collections created by the field initializers; without this, edits
    /// made before any setter runs would raise nothing. Items added to these collections later are
    /// hooked by the CollectionChanged handlers.
    /// </summary>
    public MarkupModel()
    {
        HookPoints(_points);
        HookStyle(_style);
        HookMeasurement(_measurement);
        HookCustomValues(_customValues);
    }

    #endregion


    #region Properties

    #region Identity

    [XmlAttribute]
    public Guid Id
    {
        get => _id;
        set => Set(ref _id, value);
    }

    [XmlAttribute]
    public int PageNumber
    {
        get => _pageNumber;
        set => Set(ref _pageNumber, value);
    }

    #endregion

    #region Drawing

    [XmlAttribute]
    public MarkupType Type
    {
        get => _type;
        set
        {
            // IsAreaMarkup, IsClosedShape and IsSeries are computed from Type, so they are raised
            // only when Set reports that Type changed.
            if (Set(ref _type, value))
            {
                Raise(nameof(IsAreaMarkup));
                Raise(nameof(IsClosedShape));
                Raise(nameof(IsSeries));
            }
        }
    }

    /// <summary>
    /// The markup's points. ObservableCollection so that added and removed points are tracked.
    /// </summary>
    [XmlArrayItem("P")]
    public ObservableCollection<PdfPointModel> Points
    {
        get => _points;
        set
        {
            ObservableCollection<PdfPointModel> old = _points;
            // A null value is replaced by an empty collection, so Points and PointCount never see
            // null. If Set reports no change, as with the same instance, nothing is rehooked.
            if (!Set(ref _points, value ?? new ObservableCollection<PdfPointModel>()))
                return;

            // The old collection is unhooked after the swap so its later edits stop raising Points
            // here; the new one is hooked even if it arrives already filled.
            UnhookPoints(old);
            HookPoints(_points);
            Raise(nameof(PointCount));
        }
    }

    /// <summary>
    /// The markup's drawing style.
    /// </summary>
    public MarkupStyleModel Style
    {
        get => _style;
        set
        {
            MarkupStyleModel old = _style;
            // Null falls back to a new default style; the old style loses its handler before the
            // new one gets it.
            if (!Set(ref _style, value ?? new MarkupStyleModel()))
                return;

            old.PropertyChanged -= Style_PropertyChanged;
            HookStyle(_style);
        }
    }

    #endregion

    #region Measurement

    public MeasurementResultModel Measurement
    {
        get => _measurement;
        set
        {
            MeasurementResultModel old = _measurement;
            // Null falls back to an empty result. Replacing the result changes Quantity and Total
            // even though no field of this class changed, so both are raised.
            if (!Set(ref _measurement, value ?? new MeasurementResultModel()))
                return;

            old.PropertyChanged -= Measurement_PropertyChanged;
            HookMeasurement(_measurement);
            RaiseMeasurementDependentProperties();
        }
    }

    [XmlAttribute]
    public string Subject
    {
        get => _subject;
        set => Set(ref _subject, value);
    }

    [XmlAttribute]
    public string Layer
    {
        get => _layer;
        set => Set(ref _layer, value);
    }

    [XmlAttribute]
    public string Space
    {
        get => _space;
        set => Set(ref _space, value);
    }

    [XmlAttribute]
    public string DrawingName
    {
        get => _drawingName;
        set => Set(ref _drawingName, value);
    }

    [XmlAttribute]
    public string Unit
    {
        get => _unit;
        set => Set(ref _unit, value);
    }

    /// <summary>
    /// Price per unit; <see cref="Total"/> is the quantity times this price.
    /// </summary>
    [XmlAttribute]
    public double UnitPrice
    {
        get => _unitPrice;
        set
        {
            // Total is derived, so it is raised with each real change; quantity 12.5 and price 40
            // give a Total of 500.
            if (Set(ref _unitPrice, value))
                Raise(nameof(Total));
        }
    }

    public string Notes
    {
        get => _notes;
        set => Set(ref _notes, value);
    }

    [XmlAttribute]
    public string Text
    {
        get => _text;
        set => Set(ref _text, value ?? string.Empty);
    }

    [XmlArrayItem("Shape")]
    public List<RebarShapeModel>? RebarShapes
    {
        get => _rebarShapes;
        // A plain List, so adding or removing shapes inside it raises nothing; only assigning a
        // new list notifies.
        set => Set(ref _rebarShapes, value);
    }

    [XmlArrayItem("Hole")]
    public List<AreaHoleModel>? Holes
    {
        get => _holes;
        set => Set(ref _holes, value);
    }

    [XmlIgnore]
    public bool HasHoles => _holes != null && _holes.Count > 0;
    /// <summary>
    /// XmlSerializer finds ShouldSerializeHoles and ShouldSerializeRebarShapes by naming
    /// convention; a null or empty list is left out of the saved XML rather than written as an
    /// empty element.
    /// </summary>
    public bool ShouldSerializeHoles() => HasHoles;

    public bool ShouldSerializeRebarShapes() => _rebarShapes != null && _rebarShapes.Count > 0;

    [XmlIgnore]
    public bool HasRebarSketch =>
        _type == MarkupType.Text
        && _rebarShapes is
            {
                Count: > 0
            }
        && RebarNotation.TryParse(_text, out List<RebarItem> items)
        && Enumerable.Range(0, items.Count).All(position => _rebarShapes.Any(x => x.Position == position));

    [XmlAttribute]
    public double Height
    {
        get => _height;
        set => Set(ref _height, value);
    }

    [XmlAttribute]
    public double Width
    {
        get => _width;
        set => Set(ref _width, value);
    }

    [XmlAttribute]
    [DefaultValue(0.0)]
    public double Step
    {
        get => _step;
        set => Set(ref _step, value);
    }

    [XmlAttribute]
    [DefaultValue(SeriesDirection.Across)]
    public SeriesDirection Direction
    {
        get => _direction;
        set => Set(ref _direction, value);
    }

    [XmlAttribute]
    [DefaultValue(MarkupMaterial.None)]
    public MarkupMaterial Material
    {
        get => _material;
        set => Set(ref _material, value);
    }

    [XmlAttribute]
    [DefaultValue("")]
    public string Profile
    {
        get => _profile;
        // Null is stored as empty, so the value matches the empty-string DefaultValue and is left
        // out when saved.
        set => Set(ref _profile, value ?? string.Empty);
    }

    [XmlAttribute]
    [DefaultValue("")]
    public string Grade
    {
        get => _grade;
        set => Set(ref _grade, value ?? string.Empty);
    }

    [XmlAttribute]
    [DefaultValue("")]
    public string Mark
    {
        get => _mark;
        set => Set(ref _mark, value ?? string.Empty);
    }

    [XmlAttribute]
    [DefaultValue(0.0)]
    public double Density
    {
        get => _density;
        set => Set(ref _density, value);
    }

    /// <summary>
    /// The results of a reinforcement markup. Never saved.
    /// </summary>
    [XmlIgnore]
    public SteelResult? Steel
    {
        get => _steel;
        set => Set(ref _steel, value);
    }

    /// <summary>
    /// The material slope of a linear markup. Null --
    /// the length is the length as drawn.
    /// </summary>
    public MarkupSlopeModel? Slope
    {
        get => _slope;
        set
        {
            // SlopeText and SlopeFactor are read from the slope, so they are raised whenever the
            // slope object is replaced. Edits to an existing MarkupSlopeModel raise nothing,
            // because that class has no change notification.
            if (Set(ref _slope, value))
            {
                Raise(nameof(SlopeText));
                Raise(nameof(SlopeFactor));
            }
        }
    }

    [XmlIgnore]
    public string SlopeText
    {
        get => _slope == null ? string.Empty : _slope.ToString();
        set
        {
            // Input is dropped for markup types that CanHaveSlope rejects, leaving Slope as it
            // was.
            if (!CanHaveSlope)
                return;

            string text = (value ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                // Clearing the text removes the slope, so SlopeFactor falls back to 1.
                Slope = null;
            }
            else if (
                MarkupSlopeModel.TryParse(text.Replace('.', ','), SlopeKind.Angle, out MarkupSlopeModel? model)
                || MarkupSlopeModel.TryParse(text.Replace(',', '.'), SlopeKind.Angle, out model)
            )
            {
                Slope = model;
            }

            // Raised even when parsing fails and Slope is kept, so a bound text box shows the kept
            // slope again instead of the rejected input.
            Raise(nameof(SlopeText));
        }
    }

    [XmlIgnore]
    public double SlopeFactor => _slope == null ? 1 : _slope.Factor;

    [XmlIgnore]
    public bool CanHaveSlope =>
        _type == MarkupType.Length
        || _type == MarkupType.Polyline
        || _type == MarkupType.PolygonArea
        || _type == MarkupType.Series;

    #endregion

    #region Optional

    [XmlAttribute]
    public bool IsVisible
    {
        get => _isVisible;
        set => Set(ref _isVisible, value);
    }

    /// <summary>
    /// Values for the custom columns, keyed by column key.
    /// </summary>
    [XmlArrayItem("Value")]
    public ObservableCollection<MarkupCustomValueModel> CustomValues
    {
        get => _customValues;
        set
        {
            ObservableCollection<MarkupCustomValueModel> old = _customValues;
            if (!Set(ref _customValues, value ?? new ObservableCollection<MarkupCustomValueModel>()))
                return;

            UnhookCustomValues(old);
            HookCustomValues(_customValues);
            // Item[] is the name WPF bindings listen to for indexer changes, so every column bound
            // through this[columnKey] refreshes after the swap.
            Raise("Item[]");
        }
    }

    [XmlAttribute]
    public Guid ToolTemplateId
    {
        get => _toolTemplateId;
        set => Set(ref _toolTemplateId, value);
    }

    [XmlAttribute]
    public DateTime CreatedOn
    {
        get => _createdOn;
        set => Set(ref _createdOn, value);
    }

    /// <summary>
    /// Lets a grid column bind to a custom value by its column key.
    /// </summary>
    public string this[string columnKey]
    {
        get => GetCustomValue(columnKey);
        set => SetCustomValue(columnKey, value);
    }

    #endregion

    #region Passive

    [XmlIgnore]
    public double Quantity => _measurement.Quantity;

    [XmlIgnore]
    public double Total => Quantity * _unitPrice;

    [XmlIgnore]
    public int PointCount => _points.Count;

    [XmlIgnore]
    public bool IsAreaMarkup => _type == MarkupType.PolygonArea || _type == MarkupType.Space;

    [XmlIgnore]
    public bool IsClosedShape => IsAreaMarkup || _type == MarkupType.Series;

    [XmlIgnore]
    public bool IsSeries => _type == MarkupType.Series;

    #endregion

    #endregion


    #region Methods

    public string GetCustomValue(string columnKey)
    {
        // A blank key and a key with no entry both yield an empty string. With duplicate keys the
        // first entry wins.
        if (string.IsNullOrWhiteSpace(columnKey))
            return string.Empty;

        MarkupCustomValueModel? value = _customValues.FirstOrDefault(x => x.ColumnKey == columnKey);
        return value == null ? string.Empty : value.Value ?? string.Empty;
    }

    public void SetCustomValue(string columnKey, string value)
    {
        if (string.IsNullOrWhiteSpace(columnKey))
            return;

        // Null is stored as empty. A new key adds an entry, which the CollectionChanged handler
        // hooks and reports; an existing key is updated in place and reported through
        // CustomValue_PropertyChanged.
        string safeValue = value ?? string.Empty;
        MarkupCustomValueModel? old = _customValues.FirstOrDefault(x => x.ColumnKey == columnKey);
        if (old == null)
        {
            _customValues.Add(
                new MarkupCustomValueModel
                {
                    ColumnKey = columnKey,
                    Value = safeValue
                }
            );
            return;
        }

        old.Value = safeValue;
    }

    private void HookPoints(ObservableCollection<PdfPointModel> points)
    {
        // Removing before adding makes hooking repeatable: hooking the same collection or item
        // twice still leaves exactly one handler.
        points.CollectionChanged -= Points_CollectionChanged;
        points.CollectionChanged += Points_CollectionChanged;

        foreach (PdfPointModel point in points)
        {
            point.PropertyChanged -= Point_PropertyChanged;
            point.PropertyChanged += Point_PropertyChanged;
        }
    }

    private void UnhookPoints(ObservableCollection<PdfPointModel> points)
    {
        points.CollectionChanged -= Points_CollectionChanged;
        foreach (PdfPointModel point in points)
        {
            point.PropertyChanged -= Point_PropertyChanged;
        }
    }

    private void HookStyle(MarkupStyleModel style)
    {
        style.PropertyChanged -= Style_PropertyChanged;
        style.PropertyChanged += Style_PropertyChanged;
    }

    private void HookMeasurement(MeasurementResultModel measurement)
    {
        measurement.PropertyChanged -= Measurement_PropertyChanged;
        measurement.PropertyChanged += Measurement_PropertyChanged;
    }

    private void HookCustomValues(ObservableCollection<MarkupCustomValueModel> values)
    {
        values.CollectionChanged -= CustomValues_CollectionChanged;
        values.CollectionChanged += CustomValues_CollectionChanged;
        foreach (MarkupCustomValueModel value in values)
        {
            value.PropertyChanged -= CustomValue_PropertyChanged;
            value.PropertyChanged += CustomValue_PropertyChanged;
        }
    }

    private void UnhookCustomValues(ObservableCollection<MarkupCustomValueModel> values)
    {
        values.CollectionChanged -= CustomValues_CollectionChanged;
        foreach (MarkupCustomValueModel value in values)
        {
            value.PropertyChanged -= CustomValue_PropertyChanged;
        }
    }

    private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Added points are subscribed so that moving one raises Points; removed points are
        // unsubscribed so they stop notifying this markup.
        if (e.NewItems != null)
        {
            foreach (PdfPointModel point in e.NewItems)
            {
                point.PropertyChanged += Point_PropertyChanged;
            }
        }

        if (e.OldItems != null)
        {
            foreach (PdfPointModel point in e.OldItems.Cast<PdfPointModel>())
            {
                point.PropertyChanged -= Point_PropertyChanged;
            }
        }

        Raise(nameof(PointCount));
        Raise(nameof(Points));
    }

    private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e) => Raise(nameof(Points));

    private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e) => Raise(nameof(Style));

    private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
        RaiseMeasurementDependentProperties();

    private void CustomValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (MarkupCustomValueModel value in e.NewItems.Cast<MarkupCustomValueModel>())
            {
                value.PropertyChanged += CustomValue_PropertyChanged;
            }
        }

        if (e.OldItems != null)
        {
            foreach (MarkupCustomValueModel value in e.OldItems.Cast<MarkupCustomValueModel>())
            {
                value.PropertyChanged -= CustomValue_PropertyChanged;
            }
        }

        Raise(nameof(CustomValues));
        Raise("Item[]");
    }

    private void CustomValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        Raise(nameof(CustomValues));
        Raise("Item[]");
    }

    /// <summary>
    /// Quantity comes from the measurement and Total from Quantity, so both are raised together
    /// whenever the measurement changes or is replaced.
    /// </summary>
    private void RaiseMeasurementDependentProperties()
    {
        Raise(nameof(Quantity));
        Raise(nameof(Total));
    }

    #endregion
}
