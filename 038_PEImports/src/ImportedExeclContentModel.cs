/*
 * Holds the rows read from an imported spreadsheet in one bindable collection, and raises change
 * notifications through ModelBase.SetProperty whenever the whole collection is replaced.
 */
using System.Collections.ObjectModel;
using PECore;

namespace PEImports
{
    public class ImportedExeclContentModel : ModelBase
    {
        #region "props"

        private ObservableCollection<ImportedRowModel> _rows;
        public ObservableCollection<ImportedRowModel> Rows
        {
            get { return _rows; }
            set { SetProperty(ref _rows, value, "Rows"); }
        }

        #endregion

        #region Constructor
        public ImportedExeclContentModel()
        {
            // The backing field starts as an empty collection, so Rows is never null unless a
            // caller assigns null.
            _rows = new ObservableCollection<ImportedRowModel>();
        }
        #endregion

        #region Cloning
        public override object Clone()
        {
            // The clone is given the same collection reference, so adding or removing rows through
            // either model also changes the other.
            return new ImportedExeclContentModel()
            {
                Rows = Rows
            };
        }

        public ImportedExeclContentModel CloneThisModel()
        {
            return (ImportedExeclContentModel)(this).Clone();
        }

        #endregion
    }
}
