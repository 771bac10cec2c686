/*
 * Holds the top-level list of GroupModel entries together with one IndexDataModel. The constructor
 * creates both empty, so neither is null on a new instance. RaiseAll passes refresh requests down
 * to every group.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEDataBaseModel
{
    public class GroupsModel : ModelBase
    {
        private ObservableCollection<GroupModel> groupsList;
        private IndexDataModel _indexDataBase;
        public ObservableCollection<GroupModel> GroupsList
        {
            get { return groupsList; }
            set { SetProperty(ref groupsList, value); }
        }

        public IndexDataModel IndexDataBase
        {
            get { return _indexDataBase; }
            set
            {
                SetProperty(ref _indexDataBase, value);
            }
        }

        public GroupsModel()
        {
            groupsList = new ObservableCollection<GroupModel>();
            IndexDataBase = new IndexDataModel();
        }

        /// <summary>
        /// Asks each group to raise its own change notifications again. A null list and null
        /// entries are skipped.
        /// </summary>
        public void RaiseAll()
        {
            if (GroupsList != null)
                foreach (var item in GroupsList)
                {
                    if (item != null)
                        item.RaiseAll();
                }
        }

        /// <summary>
        /// The clone gets the same GroupsList instance, so adding or removing groups through either
        /// object affects both.
        /// </summary>
        public override object Clone()
        {
            return new GroupsModel()
            {
                GroupsList = this.GroupsList,
            };
        }
    }
}
