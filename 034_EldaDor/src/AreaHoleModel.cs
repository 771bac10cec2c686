/*
 * Holds the outline points of one hole in an area markup; Clone builds a new list from each
 * point's Clone, so the copy's list can change without touching the source.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#endregion

namespace EldaDor;

public class AreaHoleModel
{
    #region Methods

    public AreaHoleModel()
    {
        Points = new List<PdfPointModel>();
    }

    #endregion

    #region Properties

    [XmlArrayItem("P")]
    public List<PdfPointModel> Points { get; set; }

    #endregion

    #region Methods

    public AreaHoleModel Clone() =>
        new()
        {
            Points = Points.Select(x => x.Clone()).ToList()
        };

    #endregion
}
