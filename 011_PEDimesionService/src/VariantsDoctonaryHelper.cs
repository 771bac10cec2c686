/*
 * Extension helpers that fill and check a variant dictionary, which maps each alternative spelling
 * (key) to the standard code it stands for (value). The Add methods run while the dictionary is
 * being filled, and the two Validate methods run afterwards against the standard catalogue, in the
 * way the DimensionService constructor uses them.
 */
using System;
using System.Collections.Generic;

namespace PEDimesionService
{
    /// <summary>
    /// Клас съдържащ помощни методи за работа с речник на варианти за представяне на дименсии.
    /// </summary>
    static class VariantsDoctonaryHelper
    {
        /// <summary>
        /// Maps every given variant to dimension; Dictionary.Add throws ArgumentException on a
        /// variant already present, so one spelling can point at only one code.
        /// </summary>
        public static void AddDimensionVariant(this Dictionary<string, string> variantsOfDimensions, string dimension, params string[] variants)
        {
            if (variantsOfDimensions == null) throw new ArgumentNullException("Речникът с варианти на дименсии и с нулева стойност.");
            if (string.IsNullOrEmpty(dimension)) throw new ArgumentNullException("Дименсията е с празна стойност или нулева референция.");
            if (variants == null && variants.Length != 0) throw new ArgumentNullException("Алтернативните дименсии са с нулева референция или не са въведени.");

            foreach (string variant in variants)
            {
                // A variant equal to its own code is rejected; by then the earlier variants from
                // the same call are already in the dictionary and stay there.
                if (variant == dimension) throw new ArgumentException(string.Format("Дименсията {0} съвпада с варианата {1}, който е въведен за нея.", dimension, variant));

                variantsOfDimensions.Add(variant, dimension);
            }
        }

        /// <summary>
        /// C# picks this overload over the params one when exactly one variant string is passed, so
        /// in that case an empty variant is rejected too.
        /// </summary>
        public static void AddDimensionVariant(this Dictionary<string, string> variantsOfDimensions, string dimension, string variant)
        {
            if (variantsOfDimensions == null) throw new ArgumentNullException("Речникът с варианти на дименсии и с нулева стойност.");
            if (string.IsNullOrEmpty(dimension)) throw new ArgumentNullException("Дименсията е с празна стойност или нулева референция.");
            if (string.IsNullOrEmpty(variant)) throw new ArgumentNullException("Алтернативните дименсии са с нулева референция или е празна.");

            if (variant == dimension) throw new ArgumentException(string.Format("Дименсията {0} съвпада с варианата {1}, който е въведен за нея.", dimension, variant));

            variantsOfDimensions.Add(variant, dimension);
        }

        /// <summary>
        /// Throws on the first variant whose target is not a catalogue key; once it passes, every
        /// variant resolves through the catalogue indexer.
        /// </summary>
        public static void ValidateForMissingMainDimensions(this Dictionary<string, string> variantsOfDimensions, Dictionary<string, DimensionModel> dimensions)
        {
            foreach (KeyValuePair<string, string> variant in variantsOfDimensions)
            {
                if (!dimensions.ContainsKey(variant.Value)) throw new ArgumentOutOfRangeException(string.Format("В списъка с варианти е въведена алтернатива на дименсия '{0}', която не е дефинирана в основният списък.", variant.Value));
            }
        }

        public static void ValidateForDismistMainDimensions(this Dictionary<string, string> variantsOfDimensions, Dictionary<string, DimensionModel> dimensions)
        {
            foreach (KeyValuePair<string, DimensionModel> dimension in dimensions)
            {
                // Requires each catalogue code to be the target of at least one variant;
                // ContainsValue scans all values, so the cost grows with catalogue size times
                // variant count.
                if (!variantsOfDimensions.ContainsValue(dimension.Key)) throw new ArgumentOutOfRangeException(string.Format("В списъка с варианти на дименсия е пропусната основна дименсия '{0}'.", dimension.Key));
            }
        }
    }
}
