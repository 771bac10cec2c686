/*
 * Process-wide numeration settings held in static fields, so a change through any setter affects
 * every later conversion. CodeParseSymbol splits user codes in ParseCode, and AddCodeIndex is
 * added to every number before it is formatted.
 */
#pragma warning disable 1591
namespace PEModel4
{
    public static class NumerationConfig
    {
        private static char _codeParseSymbol = '.';
        private static int _addCodeIndex = 0;
        /// <summary>
        /// Default type Number, default length 1 and default suffix ".".
        /// </summary>
        private static PECore.NumerationType _numerationType = PECore.NumerationType.Number;
        private static int _defaultLenght = 1;
        private static string _defaultSufix = ".";

        /// <summary>
        /// Alphabet sizes and first character codes used by CharConverterHelper, which writes start
        /// + digit - 1. So digit 1 maps to the start character, 65 and 97 being 'A' and 'a' in
        /// ASCII.
        /// </summary>
        public const int LatinUppercaseLenght = 26;
        public const int LatinUppercaseStart = 65;

        public const int LatinLowercaseLenght = 26;
        public const int LatinLowercaseStart = 97;

        public const int CyrillicUppercaseLenght = 32;
        public const int CyrillicUppercaseStart = 1040;

        public const int CyrillicLowercaseLenght = 32;
        public const int CyrillicLowercaseStart = 1072;

        public static char CodeParseSymbol
        {
            get { return _codeParseSymbol; }
            set { _codeParseSymbol = value; }
        }

        public static int AddCodeIndex
        {
            get { return _addCodeIndex; }
            set { _addCodeIndex = value; }
        }

        public static PECore.NumerationType DefaultMaskType
        {
            get { return _numerationType; }
            set { _numerationType = value; }
        }

        public static int DefaultLenght
        {
            get { return _defaultLenght; }
            set { _defaultLenght = value; }
        }

        public static string DefaultSufix
        {
            get { return _defaultSufix; }
            set { _defaultSufix = value; }
        }

    }
}
