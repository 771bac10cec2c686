/*
 * Pairs a column key with its text value for one markup; MarkupModel hooks each entry so a changed
 * Value refreshes indexer bindings on the owning markup.
 */
#region

using System.Xml.Serialization;

#endregion

namespace EldaDor;

public class MarkupCustomValueModel : QuantitiesObservable
{
    #region Fields

    private string _columnKey = string.Empty;
    private string _value = string.Empty;

    #endregion

    #region Properties

    [XmlAttribute]
    public string ColumnKey
    {
        get => _columnKey;
        set => Set(ref _columnKey, value);
    }

    [XmlAttribute]
    public string Value
    {
        get => _value;
        set => Set(ref _value, value);
    }

    #endregion
}
