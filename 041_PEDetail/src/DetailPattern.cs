/*
 * Lists hatch fills: none, plain line and dot fills, then building-material fills.
 */
namespace PEDetail
{
    public enum DetailPattern
    {
        None, Diagonal, BackDiagonal, Cross, Horizontal, Vertical, Dots,
        Concrete, Insulation, Wool, Screed, Foam, Wood, Earth, Brick,
        Gravel, Sand, Clay, Rock, Stone, Aerated, Hollow, Glass, Metal,
        WoodEnd, Plywood, Osb, Tile, Asphalt, Water, Membrane, Rubber
    }
}
