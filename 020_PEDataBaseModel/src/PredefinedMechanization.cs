/*
 * Holds one machinery catalog entry: a code, a name, a dimension string and four double rates
 * (Asg, Asm, Apg, Apor), each stored through SetProperty from ModelBase. Clone produces an
 * independent copy, which PredefinedResources.Clone uses when it duplicates the whole catalog.
 */
using PECore;

namespace PEDataBaseModel
{
    public class PredefinedMechanization : ModelBase
    {
        #region Constructor

        #endregion

        #region Public Field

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

        private string _dimension;
        public string Dimension
        {
            get => _dimension;
            set => SetProperty(ref _dimension, value);
        }

        /// <summary>
        /// The four rates default to 0 until set, so an entry built with the parameterless
        /// constructor carries zero rates.
        /// </summary>
        private double _asg;
        public double Asg
        {
            get => _asg;
            set => SetProperty(ref _asg, value);
        }

        private double _asm;
        public double Asm
        {
            get => _asm;
            set => SetProperty(ref _asm, value);
        }

        private double _apg;
        public double Apg
        {
            get => _apg;
            set => SetProperty(ref _apg, value);
        }

        private double _apor;
        public double Apor
        {
            get => _apor;
            set => SetProperty(ref _apor, value);
        }

        #endregion
        
        #region PublicMethod
        
        /// <summary>
        /// Copies every field into a new instance through its setters. The strings can be shared
        /// because .NET strings are immutable, so changing the copy never alters this entry.
        /// </summary>
        public override object Clone()
        {
            return new PredefinedMechanization()
            {
                Code = Code,
                Name = Name,
                Dimension = Dimension,
                Asg = Asg,
                Asm = Asm,
                Apg = Apg,
                Apor = Apor
            };
        }



        #endregion

       
    }
}
