/*
 * Builds numbering schemes for rows. A NumerationModel holds a prefix, a suffix and an ordered
 * list of CodeModel entries, each with a type, a length and a suffix. CreateNumerationModel gives
 * the standard four-entry scheme, and CreateNumerationModelByNumerationType gives a scheme with
 * one entry of a chosen type. The small Create...Code methods supply single entries that callers
 * can combine.
 */
using PECore;

namespace PEModel
{
    /// <summary>
    /// Factory клас за обекти от тип NumerationModel.
    /// </summary>
    public static class NumerationFactory
    {
        /// <summary>
        /// Създаване на празни обекти от тип NumeretationModel.
        /// </summary>
        /// <returns></returns>
        public static NumerationModel CreateEmptyNumerationModel()
        {
            return new NumerationModel();
        }

        /// <summary>
        /// Създаване на обекти от тип NumerationModel по NumerationType.
        /// </summary>
        /// <param name="numerationType">Вид на номерацията.</param>
        /// <returns></returns>
        public static NumerationModel CreateNumerationModelByNumerationType(NumerationType numerationType)
        {
            var emptyNumerationModel = CreateEmptyNumerationModel();
            CodeModel code = null;

            // Each type maps to its own creator, which gives length 1 and that creator's default
            // suffix: "." for all of them, and an empty suffix for Skip.
            switch (numerationType)
            {
                case NumerationType.LatinUppercase:
                    code = CreateLatinUppercaseCode();
                    break;
                case NumerationType.LatinLowercase:
                    code = CreateLatinLowercaseCode();
                    break;
                case NumerationType.CyrillicUppercase:
                    code = CreateCyrillicUppercaseCode();
                    break;
                case NumerationType.CyrillicLowercase:
                    code = CreateCyrillicLowercaseCode();
                    break;
                case NumerationType.Number:
                    code = CreateNumberCode();
                    break;
                case NumerationType.Roman:
                    code = CreateRomanCode();
                    break;
                case NumerationType.Skip:
                    code = CreateSkipCode();
                    break;
                default:
                    break;
            }

            // Any codes the new model starts with are removed, so the result holds exactly the one
            // chosen code.
            emptyNumerationModel.Codes.Clear();
            emptyNumerationModel.Codes.Add(code);

            return emptyNumerationModel;
        }

        /// <summary>
        /// Създаване на стандартен NumerationModel с предефинирани стойности за не празни полета.
        /// Пропуск -> Римски -> Числа -> Кирилица (малка).
        /// </summary>
        /// <returns></returns>
        public static NumerationModel CreateNumerationModel()
        {
            // The Codes initializer adds to the collection that NumerationModel already holds and
            // does not assign a new one. The order is Skip, then Roman with a space as suffix,
            // then Number with length 2 and suffix ".", then lowercase Cyrillic with ".". The
            // model itself has an empty prefix and "." as its suffix.
            return new NumerationModel
            {
                Prefix = string.Empty,
                Sufix = ".",
                Codes =
                {
                    CreateSkipCode(),
                    CreateRomanCode(" "),
                    CreateNumberCode(2),
                    CreateCyrillicLowercaseCode(),
                }
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel.
        /// </summary>
        /// <returns></returns>
        public static CodeModel CreateDefaultCode()
        {
            // All three values come from NumerationConfig, so changing that configuration changes
            // every default code made here.
            return new CodeModel
            {
                Type = NumerationConfig.DefaultMaskType,
                Lenght = NumerationConfig.DefaultLenght,
                Sufix = NumerationConfig.DefaultSufix
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.Skip.
        /// </summary>
        public static CodeModel CreateSkipCode()
        {
            // A skip entry has length 1 and no suffix.
            return new CodeModel
            {
                Type = NumerationType.Skip,
                Lenght = 1,
                Sufix = string.Empty
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.Number.
        /// </summary>
        /// <param name="lenght">Дължина. По подразбиране = 1.</param>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateNumberCode(int lenght = 1, string sufix = ".")
        {
            // Lenght is passed through unchanged; CreateNumerationModel passes 2 here.
            return new CodeModel
            {
                Type = NumerationType.Number,
                Lenght = lenght,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.CyrillicUppercase.
        /// </summary>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateCyrillicUppercaseCode(string sufix = ".")
        {
            // As in the other letter and Roman creators, the length is fixed at 1 and only the
            // suffix can be chosen.
            return new CodeModel
            {
                Type = NumerationType.CyrillicUppercase,
                Lenght = 1,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.CyrillicLovercase.
        /// </summary>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateCyrillicLowercaseCode(string sufix = ".")
        {
            return new CodeModel
            {
                Type = NumerationType.CyrillicLowercase,
                Lenght = 1,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.LatinUppercase.
        /// </summary>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateLatinUppercaseCode(string sufix = ".")
        {
            return new CodeModel
            {
                Type = NumerationType.LatinUppercase,
                Lenght = 1,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.LatinLowercase.
        /// </summary>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateLatinLowercaseCode(string sufix = ".")
        {
            return new CodeModel
            {
                Type = NumerationType.LatinLowercase,
                Lenght = 1,
                Sufix = sufix
            };
        }

        /// <summary>
        ///  Създаване на обект от тип CodeModel, с предуточнен тип NumerationType.Roman.
        /// </summary>
        /// <param name="sufix">Наставка. </param>
        public static CodeModel CreateRomanCode(string sufix = ".")
        {
            // CreateNumerationModel passes a single space as the suffix here instead of the
            // default ".".
            return new CodeModel
            {
                Type = NumerationType.Roman,
                Lenght = 1,
                Sufix = sufix
            };
        }
    }
}
