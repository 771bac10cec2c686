/*
 * Holds the saved state of a quantity takeoff document, plus the geometry and text helpers it
 * relies on. QuantitiesDocumentModel is the XML root. It owns the pages, calibrations, markups,
 * columns, templates, steel marks and profiles, the estimate and the embedded PDF files, and each
 * page points into a file by FileId. Most classes derive from QuantitiesObservable, whose Set
 * raises PropertyChanged only on a real change, so bound views refresh. RebarShapeModel turns a
 * shape kind and up to three dimensions into segments and a developed length, and
 * PdfRectangleModel supplies the trim arithmetic that QuantityPageModel uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Linq;

namespace EldaDor
{
    /// <summary>
    /// One bending shape of a rebar position. Kind selects the layout, and of A, B and C only as
    /// many as ParameterNames lists for the kind are meaningful.
    /// </summary>
    public class RebarShapeModel
    {
        [XmlAttribute]
        public int Position { get; set; }

        [XmlAttribute]
        public RebarShapeKind Kind { get; set; }

        [XmlAttribute]
        public double A { get; set; }

        [XmlAttribute]
        public double B { get; set; }

        [XmlAttribute]
        public double C { get; set; }

        /// <summary>
        /// Both components of this pair equal sqrt(0.5), so the pair has length 1 at 45 degrees.
        /// StairX and StairY below are cos and sin of 30 degrees, which also form a pair of length
        /// 1.
        /// </summary>
        private static readonly double Diagonal = Math.Sqrt(.5);
        private static readonly double StairX = Math.Cos(30 * Math.PI / 180);
        private static readonly double StairY = Math.Sin(30 * Math.PI / 180);

        /// <summary>
        /// Returns the dimension labels a kind uses, and so decides how many of A, B and C IsValid
        /// checks. Any kind not listed here, such as Bracket or Stirrup, takes all three.
        /// </summary>
        public static IList<string> ParameterNames(RebarShapeKind kind)
        {
            switch (kind)
            {
                case RebarShapeKind.Straight: return new[] { "a" };
                case RebarShapeKind.Hook:
                case RebarShapeKind.Link:
                case RebarShapeKind.Stair:
                case RebarShapeKind.SSpacer: return new[] { "a", "b" };
                default: return new[] { "a", "b", "c" };
            }
        }

        /// <summary>
        /// Each segment pairs a unit-length pair of numbers with the index of the dimension (0 for
        /// A, 1 for B, 2 for C) that gives its length, which Length reads back through
        /// ParameterIndex. A dimension may serve several segments: Stirrup uses C, A, B, A, B, C,
        /// so its developed length is 2A + 2B + 2C. Unknown kinds fall back to a single segment of
        /// A.
        /// </summary>
        public static IList<RebarSegment> Segments(RebarShapeKind kind)
        {
            switch (kind)
            {
                case RebarShapeKind.Hook: return new[] { new RebarSegment(0, -1, 0), new RebarSegment(1, 0, 1) };
                case RebarShapeKind.Bracket: return new[] { new RebarSegment(0, -1, 0), new RebarSegment(1, 0, 1), new RebarSegment(0, 1, 2) };
                case RebarShapeKind.Step: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(0, 1, 1), new RebarSegment(1, 0, 2) };
                case RebarShapeKind.Stirrup: return new[] { new RebarSegment(-Diagonal, -Diagonal, 2), new RebarSegment(1, 0, 0), new RebarSegment(0, 1, 1), new RebarSegment(-1, 0, 0), new RebarSegment(0, -1, 1), new RebarSegment(Diagonal, Diagonal, 2) };
                case RebarShapeKind.BentUp: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(Diagonal, -Diagonal, 1), new RebarSegment(1, 0, 2), new RebarSegment(Diagonal, Diagonal, 1), new RebarSegment(1, 0, 0) };
                case RebarShapeKind.Cranked: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(Diagonal, Diagonal, 1), new RebarSegment(1, 0, 2), new RebarSegment(Diagonal, -Diagonal, 1), new RebarSegment(1, 0, 0) };
                case RebarShapeKind.Chair: return new[] { new RebarSegment(Diagonal, -Diagonal, 2), new RebarSegment(0, -1, 1), new RebarSegment(1, 0, 0), new RebarSegment(0, 1, 1), new RebarSegment(Diagonal, Diagonal, 2) };
                case RebarShapeKind.Link: return new[] { new RebarSegment(-Diagonal, -Diagonal, 1), new RebarSegment(1, 0, 0), new RebarSegment(-Diagonal, -Diagonal, 1) };
                case RebarShapeKind.Trough: return new[] { new RebarSegment(-1, 0, 2), new RebarSegment(0, 1, 1), new RebarSegment(1, 0, 0), new RebarSegment(0, -1, 1), new RebarSegment(-1, 0, 2) };
                case RebarShapeKind.LyingU: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(0, 1, 1), new RebarSegment(-1, 0, 2) };
                case RebarShapeKind.Stair: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(StairX, -StairY, 1) };
                case RebarShapeKind.StairHook: return new[] { new RebarSegment(1, 0, 0), new RebarSegment(StairX, -StairY, 1), new RebarSegment(StairY, StairX, 2) };
                case RebarShapeKind.SSpacer: return new[] { new RebarSegment(0, -1, 0), new RebarSegment(1, 0, 1) };
                default: return new[] { new RebarSegment(1, 0, 0) };
            }
        }

        /// <summary>
        /// Splits a total length over the kind's dimensions by fixed ratios, chosen so that Length
        /// of the result returns the input before rounding. For BentUp at length 100 the ratios
        /// give A = 20, B = 15 and C = 30, and its segments A, B, C, B, A sum to 100.
        /// </summary>
        public static RebarShapeModel CreateDefault(int position, RebarShapeKind kind, double length)
        {
            double[] ratios;
            switch (kind)
            {
                case RebarShapeKind.Hook: ratios = new[] { .15, .85 }; break;
                case RebarShapeKind.Bracket: ratios = new[] { .1, .8, .1 }; break;
                case RebarShapeKind.Step: ratios = new[] { .4, .2, .4 }; break;
                case RebarShapeKind.Stirrup: ratios = new[] { .2, .25, .05 }; break;
                case RebarShapeKind.BentUp:
                case RebarShapeKind.Cranked: ratios = new[] { .2, .15, .3 }; break;
                case RebarShapeKind.Chair: ratios = new[] { .34, .2, .13 }; break;
                case RebarShapeKind.Link: ratios = new[] { .7, .15 }; break;
                case RebarShapeKind.Trough: ratios = new[] { .5, .2, .05 }; break;
                case RebarShapeKind.LyingU: ratios = new[] { .45, .1, .45 }; break;
                case RebarShapeKind.Stair: ratios = new[] { .4, .6 }; break;
                case RebarShapeKind.StairHook: ratios = new[] { .35, .55, .1 }; break;
                // SSpacer ignores the length and gets fixed dimensions, since it has no developed
                // length for a ratio split to match.
                case RebarShapeKind.SSpacer: return new RebarShapeModel { Position = position, Kind = kind, A = 15, B = 12.5 };
                default: ratios = new[] { 1.0 }; break;
            }
            // Lengths below 30 are raised to 30, and each value is rounded with Math.Round's
            // default banker's rounding and kept at least 1. For Hook at length 10: 30 × 0.15 =
            // 4.5 rounds to 4, and 30 × 0.85 = 25.5 rounds to 26, still summing to 30.
            var values = ratios.Select(x => Math.Max(1, Math.Round(Math.Max(length, 30) * x))).ToArray();
            // Dimensions the kind does not use stay 0.
            return new RebarShapeModel { Position = position, Kind = kind, A = values[0], B = values.Length > 1 ? values[1] : 0, C = values.Length > 2 ? values[2] : 0 };
        }

        /// <summary>
        /// Any index other than 0 or 1, including a negative one, returns C.
        /// </summary>
        public double Parameter(int index) { return index == 0 ? A : index == 1 ? B : C; }

        public static bool HasDevelopedLength(RebarShapeKind kind)
        {
            return kind != RebarShapeKind.SSpacer;
        }

        [XmlIgnore]
        public double Length
        {
            get
            {
                // SSpacer reports 0 here. Every other kind sums its segments, counting each
                // dimension as often as segments refer to it and counting negative dimensions as
                // 0.
                if (!HasDevelopedLength(Kind)) return 0;
                return Segments(Kind).Sum(x => Math.Max(0, Parameter(x.ParameterIndex)));
            }
        }

        [XmlIgnore]
        public bool IsValid
        {
            // Only the dimensions the kind names must be positive. A Straight bar with A = 5 is
            // valid even when B and C are 0 or negative.
            get { return Enumerable.Range(0, ParameterNames(Kind).Count).All(x => Parameter(x) > 0); }
        }

        public RebarShapeModel Clone()
        {
            return new RebarShapeModel { Position = Position, Kind = Kind, A = A, B = B, C = C };
        }

        /// <summary>
        /// Unlike CreateDefault, this stores the length as given, with no minimum and no rounding.
        /// </summary>
        public static RebarShapeModel Straight(int position, double length)
        {
            return new RebarShapeModel { Position = position, Kind = RebarShapeKind.Straight, A = length };
        }
    }

    /// <summary>
    /// A steel profile entry kept in the document. The DefaultValue attributes let XmlSerializer
    /// omit Shape, A, AL and T when they equal their defaults. The constructor gives the string
    /// properties the same empty values that an omitted attribute leaves on load.
    /// </summary>
    public class SteelProfileRecord
    {
        public SteelProfileRecord()
        {
            Family = string.Empty;
            Name = string.Empty;
            Shape = string.Empty;
        }

        [XmlAttribute] public string Family { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute, System.ComponentModel.DefaultValue("")] public string Shape { get; set; }
        [XmlAttribute, System.ComponentModel.DefaultValue(0.0)] public double A { get; set; }
        [XmlAttribute] public double G { get; set; }
        [XmlAttribute, System.ComponentModel.DefaultValue(0.0)] public double AL { get; set; }
        [XmlAttribute, System.ComponentModel.DefaultValue(0.0)] public double T { get; set; }

        /// <summary>
        /// Builds a JSON object by hand using invariant culture, so decimal points never turn into
        /// commas, and the R format, which round-trips doubles. The doubled braces in the format
        /// string are literal braces. Shape is never written, and AL and t appear only when
        /// positive: A = 5 and G = 3.9 with no AL or T yield
        /// {"family":"x","name":"y","A":5,"G":3.9}.
        /// </summary>
        internal string ToJson()
        {
            var c = CultureInfo.InvariantCulture;
            return string.Format(c, "{{\"family\":{0},\"name\":{1},\"A\":{2},\"G\":{3}{4}{5}}}",
                Quote(Family), Quote(Name), A.ToString("R", c), G.ToString("R", c),
                AL > 0 ? ",\"AL\":" + AL.ToString("R", c) : string.Empty,
                T > 0 ? ",\"t\":" + T.ToString("R", c) : string.Empty);
        }

        /// <summary>
        /// Wraps the text in double quotes after escaping backslashes first and quotes second, so
        /// the backslash added before a quote is not doubled again. Null becomes an empty quoted
        /// string.
        /// </summary>
        internal static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>
    /// A named steel mark with a piece count; the document's MarkCount looks marks up by this name.
    /// </summary>
    public class SteelMarkModel : QuantitiesObservable
    {
        private string _name = string.Empty;
        private int _count = 1;
        private string _notes = string.Empty;

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            // Null is stored as an empty string, so Name and Notes never return null.
            set { Set(ref _name, value ?? string.Empty); }
        }

        [XmlAttribute, System.ComponentModel.DefaultValue(1)]
        public int Count
        {
            get { return _count; }
            // Count is clamped to at least 1, matching the DefaultValue(1) that keeps the
            // attribute out of the XML when it is 1.
            set { Set(ref _count, value < 1 ? 1 : value); }
        }

        [XmlAttribute, System.ComponentModel.DefaultValue("")]
        public string Notes
        {
            get { return _notes; }
            set { Set(ref _notes, value ?? string.Empty); }
        }
    }

    /// <summary>
    /// A point in page coordinates that notifies listeners when X or Y changes.
    /// </summary>
    public class PdfPointModel : QuantitiesObservable
    {
        private double _x;
        private double _y;

        public PdfPointModel() { }

        public PdfPointModel(double x, double y)
        {
            // The constructor writes the fields directly, so construction raises no change events.
            _x = x;
            _y = y;
        }

        [XmlAttribute]
        public double X
        {
            get { return _x; }
            set { Set(ref _x, value); }
        }

        [XmlAttribute]
        public double Y
        {
            get { return _y; }
            set { Set(ref _y, value); }
        }

        public PdfPointModel Clone()
        {
            return new PdfPointModel(_x, _y);
        }

        public override string ToString()
        {
            // Formats with invariant culture, at most two decimals and a semicolon between the
            // values: (10.5, 3) gives "10.5; 3".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##}; {1:0.##}", _x, _y);
        }
    }

    /// <summary>
    /// A plain rectangle that does not notify. Y grows toward Bottom, because Bottom = Y + Height,
    /// and a width or height of zero or less makes it empty.
    /// </summary>
    public class PdfRectangleModel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

        /// <summary>
        /// Normalizes two opposite corners, given in any order, into a rectangle of non-negative
        /// size: (10, 20) and (4, 5) give X 4, Y 5, Width 6 and Height 15.
        /// </summary>
        public static PdfRectangleModel FromPoints(PdfPointModel first, PdfPointModel second)
        {
            return new PdfRectangleModel
            {
                X = Math.Min(first.X, second.X),
                Y = Math.Min(first.Y, second.Y),
                Width = Math.Abs(second.X - first.X),
                Height = Math.Abs(second.Y - first.Y)
            };
        }

        /// <summary>
        /// Returns the overlap of the two rectangles. Negative extents are clamped to zero, so
        /// disjoint inputs give an empty rectangle rather than a negative one. For (0, 0, 10, 10)
        /// and (5, 5, 10, 10) the result is (5, 5, 5, 5).
        /// </summary>
        public PdfRectangleModel Intersect(PdfRectangleModel other)
        {
            double left = Math.Max(X, other.X);
            double top = Math.Max(Y, other.Y);
            double right = Math.Min(Right, other.Right);
            double bottom = Math.Min(Bottom, other.Bottom);
            return new PdfRectangleModel
            {
                X = left,
                Y = top,
                Width = Math.Max(0, right - left),
                Height = Math.Max(0, bottom - top)
            };
        }
    }

    /// <summary>
    /// Root of the saved document. Each collection setter replaces null with an empty collection,
    /// so readers can enumerate the collections without null checks after deserialization or
    /// assignment.
    /// </summary>
    [XmlRoot("QuantitiesDocument")]
    public class QuantitiesDocumentModel : QuantitiesObservable
    {
        /// <summary>
        /// The file extension, without the leading dot.
        /// </summary>
        public const string Extension = "peq";
        /// <summary>
        /// Written into FormatVersion. A file that lacks the attribute loads with this value, since
        /// the field starts from it.
        /// </summary>
        public const int CurrentFormatVersion = 1;

        private int _formatVersion = CurrentFormatVersion;
        private string _title = string.Empty;
        private ObservableCollection<QuantityPageModel> _pages = new ObservableCollection<QuantityPageModel>();
        private ObservableCollection<PageCalibrationModel> _calibrations = new ObservableCollection<PageCalibrationModel>();
        private ObservableCollection<MarkupModel> _markups = new ObservableCollection<MarkupModel>();
        private ObservableCollection<CustomColumnModel> _customColumns = new ObservableCollection<CustomColumnModel>();
        private ObservableCollection<ToolTemplateModel> _toolTemplates = new ObservableCollection<ToolTemplateModel>();
        /// <summary>
        /// Starts as Guid.Empty.
        /// </summary>
        private Guid _lastUsedToolTemplateId = Guid.Empty;
        private SpecificationVisibility _rebarSpecification;
        private SpecificationVisibility _timberSpecification;
        private SpecificationVisibility _steelSpecification;
        private bool _steelPlateEdges;
        private ObservableCollection<SteelMarkModel> _steelMarks = new ObservableCollection<SteelMarkModel>();
        private List<SteelProfileRecord> _steelProfiles = new List<SteelProfileRecord>();
        private QuantityEstimateModel _estimate = new QuantityEstimateModel();
        private List<PdfFileModel> _files = new List<PdfFileModel>();

        [XmlAttribute]
        public int FormatVersion
        {
            get { return _formatVersion; }
            set { Set(ref _formatVersion, value); }
        }

        [XmlAttribute]
        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        [XmlArrayItem("Page")]
        public ObservableCollection<QuantityPageModel> Pages
        {
            get { return _pages; }
            set { Set(ref _pages, value ?? new ObservableCollection<QuantityPageModel>()); }
        }

        [XmlArrayItem("Calibration")]
        public ObservableCollection<PageCalibrationModel> Calibrations
        {
            get { return _calibrations; }
            set { Set(ref _calibrations, value ?? new ObservableCollection<PageCalibrationModel>()); }
        }

        [XmlArrayItem("Markup")]
        public ObservableCollection<MarkupModel> Markups
        {
            get { return _markups; }
            set { Set(ref _markups, value ?? new ObservableCollection<MarkupModel>()); }
        }

        [XmlArrayItem("Column")]
        public ObservableCollection<CustomColumnModel> CustomColumns
        {
            get { return _customColumns; }
            set { Set(ref _customColumns, value ?? new ObservableCollection<CustomColumnModel>()); }
        }

        [XmlArrayItem("Template")]
        public ObservableCollection<ToolTemplateModel> ToolTemplates
        {
            get { return _toolTemplates; }
            set { Set(ref _toolTemplates, value ?? new ObservableCollection<ToolTemplateModel>()); }
        }

        [XmlAttribute]
        public Guid LastUsedToolTemplateId
        {
            get { return _lastUsedToolTemplateId; }
            set { Set(ref _lastUsedToolTemplateId, value); }
        }

        [XmlAttribute, DefaultValue(SpecificationVisibility.Auto)]
        public SpecificationVisibility RebarSpecification
        {
            get { return _rebarSpecification; }
            set { Set(ref _rebarSpecification, value); }
        }

        [XmlAttribute, DefaultValue(SpecificationVisibility.Auto)]
        public SpecificationVisibility TimberSpecification
        {
            get { return _timberSpecification; }
            set { Set(ref _timberSpecification, value); }
        }

        [XmlAttribute, DefaultValue(SpecificationVisibility.Auto)]
        public SpecificationVisibility SteelSpecification
        {
            get { return _steelSpecification; }
            set { Set(ref _steelSpecification, value); }
        }

        [XmlAttribute, DefaultValue(false)]
        public bool SteelPlateEdges
        {
            get { return _steelPlateEdges; }
            set { Set(ref _steelPlateEdges, value); }
        }

        [XmlArrayItem("Mark")]
        public ObservableCollection<SteelMarkModel> SteelMarks
        {
            get { return _steelMarks; }
            set { Set(ref _steelMarks, value ?? new ObservableCollection<SteelMarkModel>()); }
        }

        /// <summary>
        /// XmlSerializer calls a ShouldSerialize method named after a property to decide whether to
        /// write that property. An empty list of marks is left out of the file here, and the same
        /// holds below for profiles and for an estimate without sections.
        /// </summary>
        public bool ShouldSerializeSteelMarks()
        {
            return _steelMarks.Count > 0;
        }

        [XmlArrayItem("Profile")]
        public List<SteelProfileRecord> SteelProfiles
        {
            get { return _steelProfiles; }
            set { Set(ref _steelProfiles, value ?? new List<SteelProfileRecord>()); }
        }

        public bool ShouldSerializeSteelProfiles()
        {
            return _steelProfiles.Count > 0;
        }

        /// <summary>
        /// Looks up a piece count by mark name, trimming both names and comparing them
        /// case-insensitively under the current culture. A blank name or a name with no matching
        /// mark counts as 1, the first match wins when names repeat, and the result is never below
        /// 1. With a mark named " B1 " and count 4, MarkCount("b1") returns 4.
        /// </summary>
        public int MarkCount(string mark)
        {
            string key = (mark ?? string.Empty).Trim();
            if (key.Length == 0) return 1;
            var item = _steelMarks.FirstOrDefault(x => string.Equals((x.Name ?? string.Empty).Trim(), key, StringComparison.CurrentCultureIgnoreCase));
            return item == null ? 1 : Math.Max(1, item.Count);
        }

        [XmlElement("Estimate")]
        public QuantityEstimateModel Estimate
        {
            get { return _estimate; }
            set { Set(ref _estimate, value ?? new QuantityEstimateModel()); }
        }

        public bool ShouldSerializeEstimate()
        {
            return _estimate.Sections.Count > 0;
        }

        /// <summary>
        /// Unlike the other collections, this setter raises no change notification.
        /// </summary>
        [XmlArrayItem("File")]
        public List<PdfFileModel> Files
        {
            get { return _files; }
            set { _files = value ?? new List<PdfFileModel>(); }
        }

        [XmlIgnore]
        public bool HasPages { get { return _pages.Count > 0; } }

        /// <summary>
        /// These finders return the first match, or null when nothing matches; duplicate ids or
        /// page numbers are not rejected here.
        /// </summary>
        public PdfFileModel FindFile(Guid id)
        {
            return _files.FirstOrDefault(x => x.Id == id);
        }

        public QuantityPageModel FindPage(int pageNumber)
        {
            return _pages.FirstOrDefault(x => x.PageNumber == pageNumber);
        }

        public PageCalibrationModel FindCalibration(int pageNumber)
        {
            return _calibrations.FirstOrDefault(x => x.PageNumber == pageNumber);
        }

        /// <summary>
        /// Removes every embedded file that no page refers to by FileId and returns how many it
        /// removed. A file is kept only while some page in Pages refers to it at the moment of the
        /// call.
        /// </summary>
        public int RemoveUnusedFiles()
        {
            var used = new HashSet<Guid>(_pages.Select(x => x.FileId));
            return _files.RemoveAll(x => !used.Contains(x.Id));
        }
    }

    /// <summary>
    /// Base for the notifying models; subclasses route their property setters through Set.
    /// </summary>
    public abstract class QuantitiesObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with the type's default equality and, only when the value differs, stores it
        /// and raises PropertyChanged for the caller's property name, which CallerMemberName
        /// supplies. The bool result lets a setter raise further notifications only on a real
        /// change, as QuantityPageModel does for PageLabel.
        /// </summary>
        protected bool Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            Raise(propertyName);
            return true;
        }

        protected void Raise(string propertyName)
        {
            // Copying the handler to a local first keeps a concurrent unsubscribe between the null
            // check and the call from causing a NullReferenceException.
            var changed = PropertyChanged;
            if (changed != null) changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class QuantitiesText
    {
        /// <summary>
        /// Returns the text of the enum value's DescriptionAttribute, or its ToString name when it
        /// has none. A value with no matching field, such as an undefined number or a combination
        /// of flags, also falls back to ToString, and a null Description gives an empty string.
        /// </summary>
        public static string Describe(Enum value)
        {
            if (value == null) return string.Empty;
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            var attribute = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
                .OfType<System.ComponentModel.DescriptionAttribute>()
                .FirstOrDefault();
            return attribute == null ? value.ToString() : attribute.Description ?? string.Empty;
        }

        /// <summary>
        /// Tries the current culture first and then the invariant culture, so in a culture with a
        /// comma decimal separator both "1,5" and "1.5" read as 1.5. Blank or unparsable input
        /// gives 0, which is indistinguishable from a typed zero.
        /// </summary>
        public static double ParseNumber(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0;
            double parsed;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed)) return parsed;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
        }

        /// <summary>
        /// Uses up to four decimals in the current culture and drops trailing zeros: 1.23456
        /// becomes 1.2346, and 2.0 becomes 2.
        /// </summary>
        public static string FormatNumber(double value)
        {
            return value.ToString("0.####", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// One page of the takeoff. It points into an embedded PDF through FileId and SourcePageIndex
    /// and carries the page's size, rotation and optional trim rectangle. The XmlAttribute names
    /// Number, SourcePage, Source and Name differ from the property names, and saved files depend
    /// on them.
    /// </summary>
    public class QuantityPageModel : QuantitiesObservable
    {
        private int _pageNumber;
        private Guid _fileId;
        private int _sourcePageIndex;
        private string _sourceDocumentName = string.Empty;
        private string _displayName = string.Empty;
        private double _width;
        private double _height;
        private int _rotation;
        private bool _isTrimmed;
        private double _trimX;
        private double _trimY;
        private double _trimWidth;
        private double _trimHeight;

        [XmlAttribute("Number")]
        public int PageNumber
        {
            get { return _pageNumber; }
            set
            {
                // PageLabel is derived from the page number and the display name, so a change to
                // either also announces PageLabel.
                if (Set(ref _pageNumber, value))
                    Raise("PageLabel");
            }
        }

        [XmlAttribute]
        public Guid FileId
        {
            get { return _fileId; }
            set { Set(ref _fileId, value); }
        }

        [XmlAttribute("SourcePage")]
        public int SourcePageIndex
        {
            get { return _sourcePageIndex; }
            set { Set(ref _sourcePageIndex, value); }
        }

        [XmlAttribute("Source")]
        public string SourceDocumentName
        {
            get { return _sourceDocumentName; }
            set { Set(ref _sourceDocumentName, value); }
        }

        [XmlAttribute("Name")]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (Set(ref _displayName, value))
                    Raise("PageLabel");
            }
        }

        [XmlAttribute]
        public double Width
        {
            get { return _width; }
            set { Set(ref _width, value); }
        }

        [XmlAttribute]
        public double Height
        {
            get { return _height; }
            set { Set(ref _height, value); }
        }

        [XmlAttribute]
        public int Rotation
        {
            get { return _rotation; }
            set { Set(ref _rotation, value); }
        }

        [XmlAttribute]
        public bool IsTrimmed
        {
            get { return _isTrimmed; }
            set { Set(ref _isTrimmed, value); }
        }

        [XmlAttribute]
        public double TrimX
        {
            get { return _trimX; }
            set { Set(ref _trimX, value); }
        }

        [XmlAttribute]
        public double TrimY
        {
            get { return _trimY; }
            set { Set(ref _trimY, value); }
        }

        [XmlAttribute]
        public double TrimWidth
        {
            get { return _trimWidth; }
            set { Set(ref _trimWidth, value); }
        }

        [XmlAttribute]
        public double TrimHeight
        {
            get { return _trimHeight; }
            set { Set(ref _trimHeight, value); }
        }

        [XmlIgnore]
        public PdfRectangleModel VisibleRectangle
        {
            get
            {
                // The untrimmed page starts at the origin. The trim applies only when IsTrimmed is
                // set and both trim extents are positive. It is clipped to the page, and a trim
                // lying wholly outside falls back to the full page. A 600 × 800 page with trim
                // (500, 700, 200, 200) shows (500, 700, 100, 100). Rotation is not applied here.
                var full = new PdfRectangleModel { Width = _width, Height = _height };
                if (!_isTrimmed || _trimWidth <= 0 || _trimHeight <= 0) return full;
                var trimmed = full.Intersect(new PdfRectangleModel { X = _trimX, Y = _trimY, Width = _trimWidth, Height = _trimHeight });
                return trimmed.IsEmpty ? full : trimmed;
            }
        }

        [XmlIgnore]
        public string PageLabel
        {
            get
            {
                // With a display name this gives, for example, "3. Plan"; without one it gives a
                // fixed label text followed by the number.
                if (!string.IsNullOrWhiteSpace(_displayName))
                    return string.Format("{0}. {1}", _pageNumber, _displayName);
                return string.Format("Страница {0}", _pageNumber);
            }
        }

        /// <summary>
        /// A null or empty rectangle clears the trim and zeroes all four values. Any other
        /// rectangle is stored as given, unclipped, because VisibleRectangle clips it when read.
        /// </summary>
        public void SetTrim(PdfRectangleModel rectangle)
        {
            if (rectangle == null || rectangle.IsEmpty)
            {
                IsTrimmed = false;
                TrimX = TrimY = TrimWidth = TrimHeight = 0;
                return;
            }
            // The coordinates are set before IsTrimmed, so a handler reacting to IsTrimmed already
            // reads the new rectangle.
            TrimX = rectangle.X;
            TrimY = rectangle.Y;
            TrimWidth = rectangle.Width;
            TrimHeight = rectangle.Height;
            IsTrimmed = true;
        }

        /// <summary>
        /// Copies every stored value, page number and FileId included, through the setters of a
        /// fresh object. The copy has no subscribers yet, so those setters notify no one.
        /// </summary>
        public QuantityPageModel Clone()
        {
            return new QuantityPageModel
            {
                PageNumber = _pageNumber,
                FileId = _fileId,
                SourcePageIndex = _sourcePageIndex,
                SourceDocumentName = _sourceDocumentName,
                DisplayName = _displayName,
                Width = _width,
                Height = _height,
                Rotation = _rotation,
                IsTrimmed = _isTrimmed,
                TrimX = _trimX,
                TrimY = _trimY,
                TrimWidth = _trimWidth,
                TrimHeight = _trimHeight
            };
        }
    }

    /// <summary>
    /// An embedded PDF whose bytes are stored base64-encoded as the element's text.
    /// </summary>
    public class PdfFileModel
    {
        public PdfFileModel()
        {
            // Each new instance gets a fresh Id. On load, XmlSerializer constructs the object
            // first and then overwrites Id from the attribute, so saved Ids survive.
            Id = Guid.NewGuid();
            Name = string.Empty;
            Content = new byte[0];
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Size is a separate stored value and is not derived from Content here.
        /// </summary>
        [XmlAttribute]
        public long Size { get; set; }

        [XmlText(DataType = "base64Binary")]
        public byte[] Content { get; set; }
    }
}
