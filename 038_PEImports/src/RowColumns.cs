/*
 * Cell positions of a pasted spreadsheet line: description, dimension, quantity, then the
 * optional price as the last column.
 */
namespace PEImports
{
    public enum RowColumns
    {
        Description,
        Dimension,
        Quantity,
        Price
    }
}
