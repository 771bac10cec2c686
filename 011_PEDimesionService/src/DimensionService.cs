/*
 * Resolves unit codes to the shared DimensionModel entries of a catalogue, converts quantities
 * between units of one kind, lists a unit's alternatives and maps units to user-chosen aliases.
 * Each DimensionService instance builds its own three dictionaries in the constructor: the
 * standard catalogue keyed by code, variant spellings mapping to a standard code, and user aliases
 * mapping to a standard code. Most public methods first pass a string through FindDimensionByKey
 * to reach a catalogue model, and GetDimensionCode turns a model back into its code by matching
 * the reference, so models taken from another instance's catalogue are not found. DimensionsHelper
 * and the static GetDimensionDescription build their own catalogue copies and need no instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace PEDimesionService
{
    public class DimensionService
    {
        /// <summary>
        /// Filled lazily and used only by the static GetDimensionDescription; it holds standard
        /// codes only, no variants or aliases, and is shared by all callers.
        /// </summary>
        private static Dictionary<String, DimensionModel> _staticStandardDimensions;
        private Dictionary<String, DimensionModel> _standardDimensions;
        /// <summary>
        /// Maps a variant spelling (key) to the standard code it stands for (value); a key here may
        /// also be a standard code, and then FindDimensionByKey lets the variant mapping win.
        /// </summary>
        private Dictionary<String, String> _variantsOfDimensions;
        /// <summary>
        /// Maps a user alias (key) to a standard code (value); several aliases may point at one
        /// code, and because keys are unique, redefining an alias replaces its target.
        /// </summary>
        private Dictionary<String, String> _userDimensions;

        /// <summary>
        /// Both validations read the catalogue and the variant table, so they must run after all
        /// three fills; the user aliases are filled but not checked against the catalogue.
        /// </summary>
        public DimensionService()
        {
            _standardDimensions = new Dictionary<String, DimensionModel>();
            _variantsOfDimensions = new Dictionary<String, String>();
            _userDimensions = new Dictionary<String, String>();
            _standardDimensions.AddStandardDimension();
            _variantsOfDimensions.AddVariantsOfDimensionsServices();
            _userDimensions.AddUserDimension();
            // Both checks throw ArgumentOutOfRangeException: the first when a variant points at a
            // code missing from the catalogue, the second when a catalogue code has no variant at
            // all, so adding a unit to the catalogue also needs at least one variant for it.
            _variantsOfDimensions.ValidateForMissingMainDimensions(_standardDimensions);
            _variantsOfDimensions.ValidateForDismistMainDimensions(_standardDimensions);
        }

        /// <summary>
        /// Статичен метод, връщащ стойността за дименсията в речника
        /// </summary>
        public static String GetDimensionDescription(String dimensionKey)
        {
            // Built on the first call and then reused; the comparisons below are ordinal and
            // case-sensitive, so "kWh" matches but "kwh" returns the empty string.
            if (_staticStandardDimensions == null)
            {
                _staticStandardDimensions = new Dictionary<String, DimensionModel>();
                _staticStandardDimensions.AddStandardDimension();
            }

            // Returns String.Empty for any code that is not a standard key, including null and
            // variant spellings.
            if (_staticStandardDimensions == null || _staticStandardDimensions.Count <= 0 || _staticStandardDimensions.Where(dimension => dimension.Key == dimensionKey).Count() <= 0) return String.Empty;

            // The check above guarantees a match, so FirstOrDefault returns a real pair rather
            // than a default one with a null Value.
            return _staticStandardDimensions.Where(dimension => dimension.Key == dimensionKey).FirstOrDefault().Value.Description;
        }

        /// <summary>
        /// Метод за търсене на дименсия по ключ
        /// </summary>
        /// <param name="dimensionKey">Стойността за дименсията</param>
        public DimensionModel FindDimensionByKey(String dimensionKey)
        {
            // Null or empty input throws; any other unknown code falls through both checks and
            // returns null, which callers such as GetAvailableDimensions then reject.
            if (String.IsNullOrEmpty(dimensionKey)) throw new ArgumentNullException("Търсената дименсия е празен текст.");

            DimensionModel dimension = null;

            if (_standardDimensions.ContainsKey(dimensionKey))
            {
                dimension = _standardDimensions[dimensionKey];
            }
            // Checked after the catalogue, so when a string is both a standard code and a variant,
            // the variant's target is returned.
            if (_variantsOfDimensions.ContainsKey(dimensionKey))
            {
                String mainDimensionKey = _variantsOfDimensions[dimensionKey];
                // The indexer finds the target because the constructor's first validation requires
                // every variant target to be a catalogue key.
                dimension = _standardDimensions[mainDimensionKey];
            }

            return dimension;
        }
        
        /// <summary>
        /// Метод за получаване на налични варианти за дименсията по избрания код
        /// </summary>
        /// <param name="dimensionCode">Код на дименсията, за която търсим алтернативи</param>
        /// <returns>Масив с налични дименсии</returns>
        public DimensionModel[] GetAvailableDimensions(String dimensionCode)
        {
            // An unknown code makes FindDimensionByKey return null, so the overload below throws
            // ArgumentNullException.
            DimensionModel dimension = FindDimensionByKey(dimensionCode);

            return GetAvailableDimensions(dimension);
        }

        /// <summary>
        /// Метод за получаване на налични варианти за дименсията по избрания код
        /// </summary>
        /// <param name="dimension">Дименсията, за която търсим алтернативи</param>
        /// <returns>Масив с налични дименсии</returns>
        public DimensionModel[] GetAvailableDimensions(DimensionModel dimension)
        {
            if (dimension == null) throw new ArgumentNullException("Дименсията по, която се търси е null.");

            // Unknown-kind units have no alternatives and give null, not an empty array;
            // GetAvailableKeys throws instead in the same case.
            if (dimension.Type == DimensionType.Unknown) return null;

            // The result includes the given unit itself; for "wd" it is the four work-time models
            // wh, wd, ww and wm.
            return _standardDimensions.Where(d => d.Value.Type == dimension.Type).Select(d => d.Value).ToArray();
        }

        /// <summary>
        /// Метод за получаване на ключове за налични варианти за дименсията по избрания код.
        /// </summary>
        /// <param name="dimensionCode">Код на дименсията, за която търсим алтернативи</param>
        /// <returns>Масив с ключове за налични дименсии</returns>
        public string[] GetAvailableKeys(string dimensionCode)
        {
            // An unknown code gives a null model and ArgumentNullException in the overload; an
            // Unknown-kind code gives KeyNotFoundException.
            DimensionModel dimension = FindDimensionByKey(dimensionCode);
            return GetAvailableKeys(dimension);
        }

        /// <summary>
        /// Метод за получаване на ключове за налични варианти за дименсията по избрания код.
        /// </summary>
        /// <param name="dimension">Дименсията, за която търсим алтернативи</param>
        /// <returns>Масив с ключове за налични дименсии</returns>
        public string[] GetAvailableKeys(DimensionModel dimension)
        {
            if (dimension == null) throw new ArgumentNullException("Дименсията по, която се търси е null.");

            if (dimension.Type == DimensionType.Unknown) throw new KeyNotFoundException("Няма налични алтернативи на търсената дименсия.");

            // Same filter as GetAvailableDimensions but returns codes, e.g. for "kg" the keys kg,
            // g, 100kg and t.
            return _standardDimensions.Where(d => d.Value.Type == dimension.Type).Select(d => d.Key).ToArray();
        }

        /// <summary>
        /// Метод за конвертиране между дименсии от един тип
        /// </summary>
        public double Convert(double valueForConverting, String currentDimensionCode, String newDimensionCode)
        {
            DimensionModel current = FindDimensionByKey(currentDimensionCode);
            // If either code is unknown, its model is null and the overload below rejects it with
            // ArgumentNullException.
            DimensionModel result = FindDimensionByKey(newDimensionCode);

            return Convert(valueForConverting, current, result);
        }

        public double Convert(double valueForConverting, DimensionModel currentDimension, DimensionModel newDimension)
        {
            if (currentDimension == null) throw new ArgumentNullException("Текущата референция е null");
            if (newDimension == null) throw new ArgumentNullException("Новата дименсия е null");
            // Two Unknown-kind units share a type and pass this check; because both have K = 1,
            // the value comes back unchanged.
            if (currentDimension.Type != newDimension.Type) throw new ArgumentException("Текущата и новата дименсия не са от един тип.");
            
            // K is each unit's size in its kind's base unit, so the value goes into base units and
            // then into the target: 3 wd to ww is 3 * 8 / 40 = 0.6, and 250 g to kg is 250 * 0.001
            // / 1 = 0.25.
            return valueForConverting * currentDimension.K / newDimension.K;
        }

        /// <summary>
        /// Връща най-подходящия код за дименсията базирайки се на потребителските предпочитания.
        /// </summary>
        /// <param name="dimension">Дименсията, чието представяне търсим</param>
        public string GetUserDimensionCode(string dimension)
        {
            // Only null is rejected here; an empty string reaches FindDimensionByKey, which throws
            // ArgumentNullException.
            if (dimension == null) throw new ArgumentNullException("Подадената дименсия е с нулева референция.");

            // The input may be a standard code or a variant but not a user alias, since
            // FindDimensionByKey never reads _userDimensions; an unknown code gives null, and
            // GetDimensionCode then throws KeyNotFoundException.
            DimensionModel standardDimension = FindDimensionByKey(dimension);
            string result = GetDimensionCode(standardDimension);
            // Reverse lookup by standard code: when several aliases target it, the first one the
            // dictionary enumerates wins, and a default pair with a null Key means no alias
            // exists, so the standard code is kept.
            KeyValuePair<String, String> foundUserDimension = _userDimensions.FirstOrDefault(ud => ud.Value == result);

            if (foundUserDimension.Key != null) result = foundUserDimension.Key;

            return result;
        }

        /// <summary>
        /// Връща най-подходящия код за дименсията базирайки се на потребителските предпочитания.
        /// </summary>
        /// <param name="dimension">Дименсията, чието представяне търсим</param>
        public string GetUserDimensionCode(DimensionModel dimension)
        {
            if (dimension == null) throw new ArgumentNullException("Подадената дименсия е с нулева референция.");

            // The model must be an instance from this service's own catalogue, or GetDimensionCode
            // throws KeyNotFoundException.
            String result = GetDimensionCode(dimension);
            KeyValuePair<String, String> foundUserDimension = _userDimensions.FirstOrDefault(ud => ud.Value == result);

            if (foundUserDimension.Key != null) result = foundUserDimension.Key;

            return result;
        }

        public String[] GetAllDimensions()
        {
            if (_standardDimensions == null) throw new NullReferenceException("Не са въведени каквито и да било дефиниции за дименсии.");

            // Lists standard codes only; variant spellings and user aliases are not included.
            return _standardDimensions.Select(d => d.Key).ToArray();
        }

        /// <summary>
        /// Изтрива всички потребителски дефиниции за дименсии.
        /// </summary>
        public void ClearAllUserDimensions()
        {
            if (_userDimensions == null) throw new NullReferenceException("Не са въведени потребителкси дефиниции за дименсии.");

            // Removes only the aliases; afterwards GetUserDimensionCode returns plain catalogue
            // codes.
            _userDimensions.Clear();
        }

        /// <summary>
        /// Добавя потребителски дефиниции за дименсии.
        /// </summary>
        /// <param name="originalDimension">Дименсията, която осъществява реална дейност.</param>
        /// <param name="userDimension">Дименсията, която потребителят въвежда.</param>
        public void AddUserDimensionDefinition(String originalDimension, String userDimension)
        {
            if (_userDimensions == null) throw new NullReferenceException("Не са въведени потребителкси дефиниции за дименсии.");

            // Empty arguments and an alias equal to its target are ignored without an error; the
            // target code is not checked against the catalogue.
            if (String.IsNullOrEmpty(originalDimension) || String.IsNullOrEmpty(userDimension)) return;

            if (userDimension == originalDimension) return;

            // Indexer assignment, so redefining an existing alias replaces its target instead of
            // throwing.
            _userDimensions[userDimension] = originalDimension;
        }

        public String[] GetAllUserDimensions()
        {
            if (_userDimensions == null) throw new NullReferenceException("Не са въведени потребителкси дефиниции за дименсии.");

            // Returns the aliases themselves, not the codes they point to.
            return _userDimensions.Select(ud => ud.Key).ToArray();
        }
        
        public string GetDimensionCode (DimensionModel dimension)
        {
            // Matches by reference, since DimensionModel defines no equality of its own; when
            // nothing matches, including for a null argument, FirstOrDefault yields a default pair
            // whose null Key triggers the exception below.
            string result = _standardDimensions.FirstOrDefault(ud => ud.Value == dimension).Key;

            if (String.IsNullOrEmpty(result)) throw new KeyNotFoundException("В основният списък не е намерена такава дименсия.");

            return result;
        }

        public String GetDimensionCode(String dimensionKey)
        {
            // Resolves a standard code or a variant to its catalogue code; unknown codes end in
            // KeyNotFoundException.
            return GetDimensionCode(FindDimensionByKey(dimensionKey));
        }

        /// <summary>
        /// Проверява дали подадената дименсия съществува сред дефинираните в списъците.
        /// </summary>
        /// <param name="dimensionCode">Код на дименсията</param>
        /// <returns>True, ако дименсията е намерена, false, ако не е.</returns>
        public bool IsValidDimension(string dimensionCode)
        {
            if (string.IsNullOrEmpty(dimensionCode)) return false;

            // True for standard codes and variants only; aliases added through
            // AddUserDimensionDefinition are not recognised here.
            DimensionModel foundDimension = FindDimensionByKey(dimensionCode);

            return foundDimension != null;
        }

        /// <summary>
        /// Сравнява две дименсии дали са равни.
        /// </summary>
        public bool CompareDimensions(string dimension1, string dimension2)
        {
            // Empty input counts as not equal rather than as an error, but an unknown non-empty
            // code throws KeyNotFoundException from GetUserDimensionCode.
            if (string.IsNullOrEmpty(dimension1) || string.IsNullOrEmpty(dimension2)) return false;

            string code1 = GetUserDimensionCode(dimension1);
            string code2 = GetUserDimensionCode(dimension2);

            // Both sides are reduced to the same preferred form, so a variant equals its standard
            // code, while different sizes of one kind, such as br and 10br, stay unequal.
            return code1 == code2;
        }
    }

    /// <summary>
    /// Static helpers that build new dictionaries on every call, so callers may change the results
    /// without affecting each other or any DimensionService.
    /// </summary>
    public static class DimensionsHelper
    {
        /// <summary>
        /// Метод връщащ основният списък с имена на дименсии.
        /// </summary>
        /// <returns>Масив с имена на дименсии.</returns>
        public static string[] GetMainDimensionsKeys()
        {
            Dictionary<string, DimensionModel> mainDimensions = new Dictionary<string, DimensionModel>();

            // Uses the same builder as the service constructor, so the result has the same set of
            // codes as GetAllDimensions of any instance.
            mainDimensions.AddStandardDimension();

            return mainDimensions.Keys.ToArray();
        }

        /// <summary>
        /// Метод, който връща речник с главни кирилски букви и съответните им латински еквиваленти.
        /// </summary>
        /// <returns>Речник с главни кирилски букви и съответните им латински еквиваленти.</returns>
        public static Dictionary<string, string> GetCirilicUpperCaseDimension()
        {
            Dictionary<string, string> dimensions = new Dictionary<string, string>();

            dimensions.AddCirilycUpperCaseDimensions();

            return dimensions;
        }

        /// <summary>
        /// Метод, който връща речник с малки кирилски букви и съответните им латински еквиваленти.
        /// </summary>
        /// <returns>Речник с малки кирилски букви и съответните им латински еквиваленти.</returns>
        public static Dictionary<string, string> GetCirilicLowerCaseDimension()
        {
            Dictionary<string, string> dimensions = new Dictionary<string, string>();

            dimensions.AddCirilycLowerCaseDimensions();

            return dimensions;
        }
    }
}
