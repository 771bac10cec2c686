/*
 * Bm25Hit holds an int Document and a double Score as one value.
 */
namespace PECore
{
    public struct Bm25Hit
    {
        public int Document;
        public double Score;
    }
}
