/*
 * Builds numbering schemes for version 4 rows: CreateNumerationModel gives the standard four-entry
 * scheme, and CreateDefaultCode the entry NumerationHelper uses past the end of a scheme's list.
 */
using PECore;

namespace PEModel4
{
    /// <summary>
    /// Factory клас за обекти от тип NumerationModel.
    /// </summary>
    public static class NumerationFactory
    {
        /// <summary>
        /// Създаване на стандартен NumerationModel с предефинирани стойности за не празни полета.
        /// Пропуск -> Римски -> Числа -> Кирилица (малка).
        /// </summary>
        public static NumerationModel CreateNumerationModel()
        {
            // The Codes initializer adds to the collection that NumerationModel already holds.
            return new NumerationModel
            {
                Prefix = string.Empty,
                Sufix = ".",
                Codes =
                {
                    CreateCode(NumerationType.Skip, 1, string.Empty),
                    CreateCode(NumerationType.Roman, 1, " "),
                    CreateCode(NumerationType.Number, 2, "."),
                    CreateCode(NumerationType.CyrillicLowercase, 1, "."),
                }
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel.
        /// </summary>
        public static CodeModel CreateDefaultCode()
        {
            // All three values come from NumerationConfig.
            return CreateCode(NumerationConfig.DefaultMaskType, NumerationConfig.DefaultLenght, NumerationConfig.DefaultSufix);
        }

        private static CodeModel CreateCode(NumerationType type, int lenght, string sufix)
        {
            return new CodeModel
            {
                Type = type,
                Lenght = lenght,
                Sufix = sufix
            };
        }
    }
}
