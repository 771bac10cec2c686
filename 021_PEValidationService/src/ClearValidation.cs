/*
 * A rule whose default flag is None and whose message is empty, so running it resets a row's flag
 * and message.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class ClearValidation : BaseValidation
    {
        public override string Name => "Почистваща валидация";

        public override string Description => "Валидацията автоматично премахва всички предупреждения при итериране.";

        public override string Category => "Системни";

        public override RowFlag DefaultFlag => RowFlag.None;

        public override string DefaultFlagMessage => string.Empty;

        /// <summary>
        /// There is no null check here, unlike the other rules.
        /// </summary>
        public override void Validate(RowBase context)
        {
            SetDefaultFlag(context);
        }
    }
}
