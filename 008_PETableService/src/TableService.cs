/*
 * Builds every table layout once and, on each call, hands out a fresh list of the layouts
 * currently visible, keeping null entries as group separators.
 */
using PEModel;
using System.Collections.ObjectModel;

namespace PETableService
{
    public static class TableService
    {
        /// <summary>
        /// Filled on first use and shared by all later calls.
        /// </summary>
        private static TableBase[] _allTables;

        public static ObservableCollection<TableBase> GetTables(EstimatingModel estimatingModel)
        {
            if (_allTables == null)
            {
                // Only the model passed on the first call is used; later calls with another model
                // get tables wired to the first.
                _allTables = InitAllTables(estimatingModel);
            }
            var result = new ObservableCollection<TableBase>();
            foreach (var table in _allTables)
            {
                // Null separators always pass, while a table passes only while IsVisible is true.
                // For example, with MaterialTable hidden the 16 entries become 15, with both
                // separators kept.
                if (table == null || (table != null && table.IsVisible)) 
                {
                    result.Add(table);
                }
            }
            return result;
        }

        private static TableBase[] InitAllTables(EstimatingModel estimatingModel)
        {
            return new TableBase[]
                          {
              new StandardTable(estimatingModel),
              new TableDirectAndAdditionalValues(estimatingModel),
              null,
              new WorkTable(estimatingModel),
              new MaterialTable(estimatingModel),
              new MechanizationTable(estimatingModel),
              new CustomResource01Table(estimatingModel),
              new CustomResource02Table(estimatingModel),
              new CustomResource03Table(estimatingModel),
              new CustomResource04Table(estimatingModel),
              new CustomResource05Table(estimatingModel),
              new OthersTable(estimatingModel),
              null,
              new TableUnitValues(estimatingModel),
              new TableQuantityValues(estimatingModel),
              new TableProductivityValues(estimatingModel),
          };
        }
    }
}
