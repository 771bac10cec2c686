/*
 * Represents a catalog work entry that holds only a code and a name, both set through SetProperty
 * from ModelBase. Clone returns a separate copy, which PredefinedResources.Clone uses.
 */
using PECore;

namespace PEDataBaseModel
{
    public class PredefinedWork : ModelBase
    {
        #region PublicField

        private string _code;
        public string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        #endregion

        #region Public Method

        public override object Clone()
        {
            return new PredefinedWork()
            {
                Code = Code,
                Name = Name
            };
        }
        #endregion
    }
}
