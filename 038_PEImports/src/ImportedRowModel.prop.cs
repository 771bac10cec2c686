/*
 * Declares the row's properties and the rules that flag a row. Changing Type, Dimension, Quantity
 * or Price passes SetProperIndicator to SetProperty as a callback, and that method re-evaluates
 * the row. Quantity and Price are normalised before they are stored. Price is kept as text:
 * PriceValue and TryParsePrice parse it on demand, after the same cleaning the setter uses. The
 * validation rules are checked in a fixed order, and the first one that matches decides the
 * indicator.
 */
using PECore;
using System;
using PEDimesionService;

namespace PEImports
{
    public partial class ImportedRowModel : ModelBase
    {
        #region "Privates"

        /// <summary>
        /// Only the dimension check in SetProperIndicator uses this service.
        /// </summary>
        private readonly DimensionService _dimensionService;

        #endregion

        #region "props"

        private ExcelRowEnumType _type;
        public ExcelRowEnumType Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, SetProperIndicator, "Type"); }
        }

        private int _lavel;
        public int Lavel
        {
            get { return _lavel; }
            // The value >= 0 condition is passed to SetPropertyIf, and the setter is private, so
            // the level can only change through SetLavel, MoveLeft, MoveRight or Clone.
            private set { SetPropertyIf(value >= 0, ref _lavel, value, "Lavel"); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value, "Description"); }
        }

        private string _dimension;
        public string Dimension
        {
            get { return _dimension; }
            set { SetProperty(ref _dimension, value, SetProperIndicator, "Dimension"); }
        }

        private string _quantity;
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                // Regular spaces and non-breaking spaces are removed, so "1 250,5" is stored as
                // "1250,5". The incoming value must not be null, because Replace is called on it.
                value = value.Replace(" ", "").Replace("\u00A0", "");
                SetProperty(ref _quantity, value, SetProperIndicator, "Quantity");
            }
        }

        public string Price
        {
            get { return _price; }
            set
            {
                // The text is cleaned before it is stored, so Price never keeps spaces or a
                // trailing currency marker.
                SetProperty(ref _price, CleanPrice(value), SetProperIndicator, "Price");
            }
        }

        /// <summary>
        /// Whitespace-only text counts as no price. Because the stored text is already cleaned, an
        /// empty string is the usual no-price case.
        /// </summary>
        public bool HasPrice => !string.IsNullOrWhiteSpace(_price);

        /// <summary>
        /// This applies the same cleaning as the setter, so raw text such as "12,50 лв" can be
        /// tested before it is assigned.
        /// </summary>
        public static bool TryParsePrice(string text, out double price)
        {
            return ParsingHelper.TryParseNumber(CleanPrice(text), out price);
        }

        public double PriceValue
        {
            // An empty or unparsable price gives 0 here, so a caller cannot tell a zero price from
            // a bad one. That is why validation calls TryParsePrice before it checks the sign.
            get { return TryParsePrice(_price, out var price) ? price : 0; }
        }

        private static string CleanPrice(string value)
        {
            // A null value becomes an empty string, so a cleared Price reads as having no price.
            if (value == null)
            {
                return string.Empty;
            }

            // Regular spaces, non-breaking spaces (U+00A0) and narrow non-breaking spaces (U+202F)
            // are all removed before trimming.
            value = value.Replace(" ", "")
                .Replace("\u00A0", "")
                .Replace("\u202F", "")
                .Trim();

            // Suffixes are matched in array order without case sensitivity, and each match is
            // removed, so "лв." is removed before "лв" can leave a stray dot. For example, "5 EUR"
            // becomes "5EUR" and then "5".
            foreach (var suffix in new[] { "лв.", "лв", "BGN", "EUR", "€" })
            {
                if (value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    value = value.Substring(0, value.Length - suffix.Length).Trim();
                }
            }

            return value;
        }

        private ExcelRowIndicatorType _indicator;
        public ExcelRowIndicatorType Indicator
        {
            get { return _indicator; }
            // The setter is private. Outside code changes the indicator only through SetIndicator
            // or ClearIndicator.
            private set { SetProperty(ref _indicator, value, "Indicator"); }
        }

        private string _indicatorMessage;
        public string IndicatorMessage
        {
            get { return _indicatorMessage; }
            private set { SetProperty(ref _indicatorMessage, value, "IndicatorMessage"); }
        }

        #endregion

        #region "Validation logic"

        private void SetProperIndicator()
        {
            // Clearing first means that a row which passes every rule ends with the None indicator
            // and an empty message.
            ClearIndicator();

            // The emptiness tests compare against string.Empty, so fields that were never assigned
            // (null) do not match them. A non-Clone row with no dimension, no quantity and no
            // price gets the Warning level rather than Error.
            if (Dimension == string.Empty && Quantity == string.Empty && !HasPrice && Type != ExcelRowEnumType.Clone)
            {
                SetIndicator(ExcelRowIndicatorType.Warning, "Този ред е клон. Проверете подреждането на структурата.");
                return;
            }

            // The row checks run in this order: dimension present, quantity present, quantity
            // numeric, decimal places, price parsable, price non-negative, dimension recognised.
            // So a row with an unknown dimension and an unreadable quantity reports the quantity
            // problem.
            if (Dimension == string.Empty && Type == ExcelRowEnumType.Row)
            {
                SetIndicator(ExcelRowIndicatorType.Error, "На тази позиция липсва дименсия.");
                return;
            }

            if (Quantity == string.Empty && Type == ExcelRowEnumType.Row)
            {
                SetIndicator(ExcelRowIndicatorType.Error, "На тази позиция липсва количество.");
                return;
            }

            if (Type == ExcelRowEnumType.Row && !MathHelper.IsDouble(Quantity))
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Количеството на тази позиция не може да бъде разчетено, като число.");
                return;
            }

            // The parsed quantity is measured with MathHelper.GetLenght, and the row is flagged
            // when the result is greater than MathHelper.QuantityRoundingIndex.
            if (Type == ExcelRowEnumType.Row && MathHelper.IsDouble(Quantity) && MathHelper.GetLenght(MathHelper.ToDouble(Quantity)) > MathHelper.QuantityRoundingIndex)
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Количеството има повече знаци след точката от разрешеното в настройките.");
                return;
            }

            if (Type == ExcelRowEnumType.Row && HasPrice && !TryParsePrice(Price, out _))
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Единичната цена на тази позиция не може да бъде разчетена като число.");
                return;
            }

            if (Type == ExcelRowEnumType.Row && HasPrice && PriceValue < 0)
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Единичната цена не може да е отрицателна.");
                return;
            }

            // The dimension text is checked against the service last, after all the quantity and
            // price rules.
            if (Type == ExcelRowEnumType.Row && !_dimensionService.IsValidDimension(Dimension))
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Дименсията на дадената позиция не е разпозната.");
                return;
            }

            // For a Clone, a price is flagged first. A quantity or dimension is only flagged when
            // there is no price.
            if (Type == ExcelRowEnumType.Clone && HasPrice)
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Клонът не може да има единична цена.");
                return;
            }

            if (Type == ExcelRowEnumType.Clone && (Quantity != string.Empty || Dimension != string.Empty))
            {
                SetIndicator(ExcelRowIndicatorType.Error, "Клонът не може да има дименсия и количество. Сигурни ли сте, че това не е ред?");
                return;
            }
        }

        #endregion
    }
}
