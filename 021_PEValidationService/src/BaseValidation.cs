/*
 * Abstract base for the row rules: each subclass supplies a name, description, category and
 * default flag with message, and implements Validate, which marks a failing row through
 * SetDefaultFlag.
 */
using System;
using PECore;
using PEModel;

namespace PEValidationService
{
    public abstract class BaseValidation : ModelBase
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Category { get; }
        public abstract RowFlag DefaultFlag { get; }
        public abstract string DefaultFlagMessage { get; }
        private bool isActive = true;

        /// <summary>
        /// Init is virtual and runs here, before any derived constructor body, so an override
        /// cannot rely on fields a subclass constructor sets.
        /// </summary>
        public BaseValidation()
        {
            Init();
        }

        public bool IsActive
        {
            get { return isActive; }
            set { SetProperty(ref isActive, value); }
        }

        /// <summary>
        /// Overwrites both the row's flag and message; a null argument falls back to this rule's
        /// default, so passing only a message keeps the default flag.
        /// </summary>
        public void SetDefaultFlag(RowBase context, RowFlag? flag = null, string message = null)
        {
            context.Flag = flag != null ? flag.Value : this.DefaultFlag;
            context.FlagMessage = message != null ? message : this.DefaultFlagMessage;
        }

        public virtual void Init()
        {

        }

        public override object Clone()
        {
            throw new NotImplementedException("Clone method is not implemented");
        }

        public abstract void Validate(RowBase context);
    }
}
