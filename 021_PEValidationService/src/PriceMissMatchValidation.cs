/*
 * Flags a row whose profit-inclusive unit price differs from the price recorded for an identical
 * earlier row, keeping those prices in a cache that ValidationIterator.Validate clears at the
 * start of each run.
 */
using System.Collections.Generic;
using System.Linq;
using PECore;
using PEModel;

namespace PEValidationService
{
    public class PriceMissMatchValidation : BaseValidation
    {
        public override string Name => "Еднакви позиции с различни цени";

        public override string Description => "Тази валидация проверява дали има еднакви позиции с различни цени.";

        public override string Category => "Ред";

        public override RowFlag DefaultFlag => RowFlag.Yellow;

        public override string DefaultFlagMessage => "Този ред е с различна цена.";

        private Dictionary<string, double> _cache = new Dictionary<string, double>();

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            string key = string.Empty;
            double unitPriceWithProfitRate = 0;

            // Code, name, unit and quantity are joined with no separator; for example, code A1,
            // name Wall, unit m2 and quantity 5 give "A1Wallm25".
            key = context.Code + context.RowName + context.RowDimension + context.Quantity;
            unitPriceWithProfitRate = context.UnitPriceWithProfitRate.Value;

            if (_cache.ContainsKey(key))
            {
                // The price compared is the one cached for the key matched above.
                var cachedRow = _cache.Where(r => r.Key == key).FirstOrDefault();
                if (cachedRow.Value != unitPriceWithProfitRate)
                {
                    SetDefaultFlag(
                        context,
                        message: $"За същата позиция вече е използвана цената: {cachedRow.Value.ToString()}"
                       );
                }
            }
            else
            {
                // The first row seen for a key sets the reference price that later duplicates are
                // compared against.
                _cache.Add(key, unitPriceWithProfitRate);
            }
        }

        /// <summary>
        /// ValidationIterator.Validate calls this at the start of each run.
        /// </summary>
        public void ClearCache()
        {
            _cache.Clear();
        }
    }
}
