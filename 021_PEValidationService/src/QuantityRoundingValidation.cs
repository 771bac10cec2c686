/*
 * Marks a row Critical when its quantity is missing, or when MathHelper.GetLenght of the quantity
 * exceeds MathHelper.QuantityRoundingIndex; CloneModel rows are skipped.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class QuantityRoundingValidation : BaseValidation
    {
        public override string Name => "Валидиране на знаците на количествата";

        public override string Description => "Тази валидация проверява, дали има количества с повече дробни знаци от настройките.";

        public override string Category => "Ред";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "Количеството има повече дробни знаци от позволеното в настройките. Това може да доведе до неточности в изчисленията.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            // A missing quantity keeps the Critical flag but uses its own message, and the second
            // check is then skipped because it needs a value.
            if (context.Quantity == null)
            {
                SetDefaultFlag(context, message: "Не е въведена стойност за количеството.");
            }

            if (context.Quantity != null)
            {
                // The comparison is strict, so a result equal to QuantityRoundingIndex passes.
                if (MathHelper.GetLenght(context.Quantity.Value) > MathHelper.QuantityRoundingIndex)
                {
                    SetDefaultFlag(context);
                }
            }
        }
    }
}
