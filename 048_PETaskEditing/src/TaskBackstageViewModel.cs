/*
 * View model of the estimate's tasks and notes page: it holds the estimate whose to-do list
 * (EstimatingModel.ToDoList) the page edits.
 */
using PECore;
using PEModel;

namespace PETaskEditing
{
    public class TaskBackstageViewModel : ViewModelBase
    {
        private EstimatingModel _estimatingModel;
        public EstimatingModel EstimatingModel
        {
            get { return _estimatingModel; }
            set { SetProperty(ref _estimatingModel, value); }
        }

        public TaskBackstageViewModel(EstimatingModel estimatingModel)
        {
            EstimatingModel = estimatingModel;
        }
    }
}
