/*
 * Builds numeration models, each an ordered list of CodeModel levels with a prefix and a suffix,
 * together with a creator for the code of every numeration type. CreateNumerationModel returns the
 * default four-level scheme, and CreateNumerationModelByNumerationType returns a one-level scheme
 * for a chosen type. Each level carries a type, a Lenght and a suffix placed after it. Letter and
 * Roman codes always use Lenght 1; only number codes accept another Lenght.
 */
using PECore;
using System;
using System.Linq;
using NumerationConfig = PEModel.NumerationConfig;

namespace PEModel5
{
    /// <summary>
    /// Фабрика за модела за нумерация на числителния модел е PEModel5.
    /// </summary>
    public static class NumerationFactory
    {
        /// <summary>
        /// Създава празен модел за нумерация.
        /// </summary>
        /// <returns>празен модел за нумерация</returns>
        public static NumerationModel CreateEmptyNumerationModel()
        {
            // Returns the model with whatever its constructor sets. The methods below call Codes
            // directly, so they depend on the constructor creating that list.
            return new NumerationModel();
        }

        /// <summary>
        /// Конструктор на модела за нумерация по конретен тип.
        /// </summary>
        /// <param name="numerationType">тип нумерация</param>
        public static NumerationModel CreateNumerationModelByNumerationType(NumerationType numerationType)
        {
            NumerationModel numerationModel = CreateEmptyNumerationModel();
            CodeModel code = null;
            // Each case calls the matching creator with its default "." suffix, except Skip, which
            // has no suffix. A type not listed here leaves code null.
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

            // Codes is cleared before adding, so the result holds exactly one level even if the
            // constructor filled it in.
            numerationModel.Codes.Clear();
            numerationModel.Codes.Add(code);
            return numerationModel;
        }

        /// <summary>
        /// Създава основно задаване на нумерацията.
        /// </summary>
        /// <returns>Основен модел за нумерация.</returns>
        public static NumerationModel CreateNumerationModel()
        {
            // The default scheme has no prefix and a "." suffix. Its levels, in order, are Skip,
            // Roman followed by a space, numbers with Lenght 2 followed by ".", and lowercase
            // Cyrillic followed by ".". The Codes block is a collection initializer, so these
            // levels are added to the list the constructor created rather than replacing it.
            return new NumerationModel()
            {
                Prefix = string.Empty,
                Sufix = ".",
                Codes =
                {
                    CreateSkipCode(),
                    CreateRomanCode(" "),
                    CreateNumberCode(2, "."),
                    CreateCyrillicLowercaseCode(".")
                }
            };
        }

        /// <summary>
        /// Създава код за нумерация по подразбиранена тип код.
        /// </summary>
        /// <returns>Код за нумерация.</returns>
        public static CodeModel CreateDefaultCode()
        {
            // Type, Lenght and suffix come from NumerationConfig, so changing the default code
            // means changing that configuration.
            return new CodeModel
            {
                Type = NumerationConfig.DefaultMaskType,
                Lenght = NumerationConfig.DefaultLenght,
                Sufix = NumerationConfig.DefaultSufix
            };
        }

        /// <summary>
        /// Създава код за нумерация по подразбиранена нумерация Пропуск.
        /// </summary>
        /// <returns>Код за нумерация.</returns>
        public static CodeModel CreateSkipCode()
        {
            // A Skip level has an empty suffix, unlike the "." default of every other creator, so
            // it adds no separator.
            return new CodeModel
            {
                Type = NumerationType.Skip,
                Lenght = 1,
                Sufix = string.Empty
            };
        }

        /// <summary>
        /// Създава код за нумерация по подразбиранена нумерация от тип число.
        /// </summary>
        /// <param name="lenght">Брой в код</param>
        /// <param name="sufix">Разделител след код</param>
        public static CodeModel CreateNumberCode(int lenght = 1, string sufix = ".")
        {
            // This is the only creator whose Lenght can be set. Example: CreateNumberCode(2, ".")
            // builds the number level of the default scheme.
            return new CodeModel
            {
                Type = NumerationType.Number,
                Lenght = lenght,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създава код за нумерация по подразбиранена нумерация от тип кирилица главни.
        /// </summary>
        public static CodeModel CreateCyrillicUppercaseCode(string sufix = ".")
        {
            // The letter creators differ only in Type: each fixes Lenght at 1 and lets the caller
            // choose the suffix.
            return new CodeModel
            {
                Type = NumerationType.CyrillicUppercase,
                Lenght = 1,
                Sufix = sufix
            };
        }

        /// <summary>
        /// Създава код за нумерация по подразбиранена нумерация от тип кирилица с малки букви.
        /// </summary>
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
        /// Създава код за нумерация по подразбиранена нумерация от тип латиница с главни букви.
        /// </summary>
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
        /// Създава код за нумерация по подразбиранена нумерация от тип латиница с малки букви.
        /// </summary>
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
        /// Създава код за нумерация по подразбиранена нумерация от тип Римски цифри.
        /// </summary>
        public static CodeModel CreateRomanCode(string sufix = ".")
        {
            // Roman codes also fix Lenght at 1; the default scheme calls this creator with a
            // single space as the suffix.
            return new CodeModel
            {
                Type = NumerationType.Roman,
                Lenght = 1,
                Sufix = sufix
            };
        }
    }
}
