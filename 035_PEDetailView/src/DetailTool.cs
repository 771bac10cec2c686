/*
 * Names the tool the detail editor has active; members take implicit integer values from zero in
 * declaration order.
 */
namespace PEDetailView
{
    /// <summary>
    /// Ferramenta ativa do PEDetail.
    /// </summary>
    public enum DetailTool
    {
        /// <summary>Seleção normal.</summary>
        Select,
        /// <summary>Faixa arrastável.</summary>
        Band,
        /// <summary>Linha.</summary>
        Line,
        /// <summary>Polilinha aberta.</summary>
        Polyline,
        /// <summary>Polígono fechado.</summary>
        Polygon,
        /// <summary>Retângulo.</summary>
        Rectangle,
        /// <summary>Círculo.</summary>
        Circle,
        /// <summary>Arco.</summary>
        Arc,
        /// <summary>
        /// Insert is 8, since Select is 0, so adding or reordering a member earlier in the list
        /// renumbers every tool after it.
        /// </summary>
        Insert,
        Dimension,
        DimensionChain,
        Level,
        Position,
        Leader,
        Slope,
        BreakLine,
        Axis,
        Text,
        Notes,
        Fragment,
        Offset,
        Trim,
        /// <summary>
        /// Extend is 22, and Fillet, Chamfer and Mirror follow as 23 to 25.
        /// </summary>
        Extend,
        /// <summary>Concordância.</summary>
        Fillet,
        /// <summary>Chanfro.</summary>
        Chamfer,
        /// <summary>Espelho.</summary>
        Mirror
    }
}
