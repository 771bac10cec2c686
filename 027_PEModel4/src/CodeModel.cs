/*
 * Describes how one level of a dotted code is rendered. Type picks the converter in
 * NumerationHelper, and Lenght is the minimum digit count, used only for the Number type, with
 * values of 0 or below acting as 1. Sufix is appended after this level only when another level
 * follows. Clone copies the three values into a new instance.
 */
#pragma warning disable 1591
namespace PEModel4
{
    public class CodeModel : PECore.ModelBase
    {
        #region members

        private PECore.NumerationType _type;
        private string _sufix;
        private int _lenght;
        #endregion


        #region properties

        public PECore.NumerationType Type
        {
            get { return _type; }
            set
            {
                SetProperty(ref _type, value);
            }
        }

        public string Sufix
        {
            get { return _sufix; }
            set
            {
                SetProperty(ref _sufix, value);
            }
        }

        public int Lenght
        {
            get { return _lenght; }
            set
            {
                SetProperty(ref _lenght, value);
            }
        }
        #endregion
        //--------------------------------------------------------


        #region methods

        public override object Clone()
        {
            return new CodeModel()
            {
                Type = this.Type,
                Sufix = this.Sufix,
                Lenght = this.Lenght
            };
        }
        #endregion
    }
}
