/*
 * Serializable numeration template with a prefix, a suffix and an ordered list of CodeModel
 * entries, one per level of a dotted code, read by NumerationHelper.ConvertCode. The constructor
 * starts Codes empty, so during conversion any level beyond the list falls back to a default code.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

#pragma warning disable 1591


namespace PEModel4
{
    [Serializable]
    public class NumerationModel : PECore.ModelBase
    {
        #region members
        private string _prefix;
        private string _sufix;
        private ObservableCollection<CodeModel> _codes;

        #endregion

        //------------------------------------------------------

        #region properties
        public string Prefix
        {
            get { return _prefix; }
            set { SetProperty(ref _prefix, value); }
        }

        public string Sufix
        {
            get { return _sufix; }
            set { SetProperty(ref _sufix, value); }
        }

        public ObservableCollection<CodeModel> Codes
        {
            get { return _codes; }
            set { SetProperty(ref _codes, value); }
        }

        #endregion

        //----------------------------------------------
        #region methods

        public NumerationModel()
        {
            Codes = new ObservableCollection<CodeModel>();
        }

        public override object Clone()
        {
            // The clone gets a new collection of cloned CodeModel instances, so editing a level
            // through the copy leaves the original as it is.
            return new NumerationModel()
            {
                Prefix = this.Prefix,
                Sufix = this.Sufix,
                Codes = new ObservableCollection<CodeModel>(this.Codes.Select(code => (CodeModel)code.Clone())),
            };
        }

        public NumerationModel CloneThis()
        {
            return this.Clone() as NumerationModel;
        }
        #endregion
    }
}
