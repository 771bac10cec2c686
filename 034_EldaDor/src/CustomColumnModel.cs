/*
 * Defines one user column: a Guid identity, a key, a header, a kind, formula text and visibility.
 * Each is saved as an XML attribute and raises a change notification when set. The formula is held
 * as plain text; nothing here checks or evaluates it.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace EldaDor;

/// <summary>
/// A user-defined column.
/// </summary>
public class CustomColumnModel : QuantitiesObservable
{
    #region Fields

    private CustomColumnKind _kind;
    /// <summary>
    /// Each new column gets its own Guid; loading replaces it with the saved one.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private string _key = string.Empty;
    private string _header = string.Empty;
    private string _formula = string.Empty;
    private bool _isVisible = true;

    #endregion

    #region Properties

    [XmlAttribute]
    public Guid Id { get => _id;
        set => Set(ref _id, value);
    }

    [XmlAttribute]
    public string Key { get => _key;
        set => Set(ref _key, value);
    }

    [XmlAttribute]
    public string Header { get => _header;
        set => Set(ref _header, value);
    }

    [XmlAttribute]
    public CustomColumnKind Kind { get => _kind;
        set => Set(ref _kind, value);
    }

    [XmlAttribute]
    public string Formula { get => _formula;
        set => Set(ref _formula, value);
    }

    [XmlAttribute]
    public bool IsVisible { get => _isVisible;
        set => Set(ref _isVisible, value);
    }

    #endregion
}
