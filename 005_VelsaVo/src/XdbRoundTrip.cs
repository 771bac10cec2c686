/*
 * Tells whether reading a database and writing it back reproduces its bytes exactly.
 */
namespace VelsaVo
{
    /// <summary>
    /// Проверява дали базата се записва обратно байт по байт така, както е
    /// прочетена.
    /// </summary>
    public static class XdbRoundTrip
    {
        public static bool IsCanonical(byte[] content)
        {
            // Parsing errors propagate as XdbFormatException rather than giving false.
            return FirstDifference(content, XdbWriter.Write(XdbReader.Read(content))) < 0;
        }

        /// <summary>Индекс на първия различаващ се байт; -1, ако са равни.</summary>
        public static int FirstDifference(byte[] first, byte[] second)
        {
            if (first == null || second == null) return first == second ? -1 : 0;

            int shorter = first.Length < second.Length ? first.Length : second.Length;
            for (int i = 0; i < shorter; i++)
                if (first[i] != second[i]) return i;

            // When one array is a prefix of the other, the index is the shorter length, so {1,2}
            // against {1,2,3} gives 2. Two nulls are equal; one null differs at 0.
            return first.Length == second.Length ? -1 : shorter;
        }
    }
}
