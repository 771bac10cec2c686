/*
 * Describes a named, coded group that owns a list of databases, one separate DataBaseModel under
 * IndexDataBase, and an Enabled flag. Both constructors create an empty list and a fresh
 * DataBaseModel. The second constructor also sets Code and Name through their properties, so their
 * changes are raised.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEDataBaseModel
{
    public class GroupModel : ModelBase
    {
        private ObservableCollection<DataBaseModel> _databases;
        public ObservableCollection<DataBaseModel> DataBases
        {
            get { return _databases; }
            set { SetProperty(ref _databases, value); }
        }

        /// <summary>
        /// This is also a public field. Assigning it directly bypasses the setter below and raises
        /// no change notification.
        /// </summary>
        public DataBaseModel _indexDataBase;
        public DataBaseModel IndexDataBase
        {
            get { return _indexDataBase; }
            set
            { SetProperty(ref _indexDataBase, value); }
        }


        private string code;
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set { SetProperty(ref enabled, value); }
        }

        public GroupModel()
        {
            _databases = new ObservableCollection<DataBaseModel>();
            _indexDataBase = new DataBaseModel();
        }

        public GroupModel(string dbCode, string dbName)
        {
            _databases = new ObservableCollection<DataBaseModel>();
            _indexDataBase = new DataBaseModel();

            Code = dbCode;
            Name = dbName;
        }

        public void RaiseAll()
        {
            OnPropertysChanged(nameof(DataBases), nameof(IndexDataBase));
        }

        /// <summary>
        /// The clone gets the same DataBases collection instance and copies Code and Name. It
        /// starts with its own fresh IndexDataBase from the default constructor.
        /// </summary>
        public override object Clone()
        {
            return new GroupModel()
            {
                DataBases = this.DataBases,
                Code = this.Code,
                Name = this.Name,

            };
        }

        /// <summary>
        /// Returns the same backing value as the Code getter.
        /// </summary>
        public string GetCode()
        {
            return code;
        }
    }
}
