/*
 * Plain data holder for one table column: its kind, header, key, cell index and three flags.
 */
namespace PEActs
{
    public sealed class ActTableColumn
    {
        public ActTableColumnKind Kind;
        public string Header;
        public string Key;
        public int CellIndex;
        public bool IsLong;
        public bool IsName;
        public bool IsPerRow;
    }
}
