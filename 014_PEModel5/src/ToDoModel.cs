/*
 * Holds the to-do list of TaskModel items of a .pe5 estimate. Clone copies every task, so the copy
 * holds its own task objects.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEModel5
{
    public class ToDoModel : ModelBase
    {
        public ObservableCollection<TaskModel> ToDo { get => todo; set => SetProperty(ref todo, value); }

        ObservableCollection<TaskModel> todo;

        public ToDoModel()
        {
            todo = new ObservableCollection<TaskModel>();
        }

        public override object Clone()
        {
            ToDoModel newToDoModel = new ToDoModel();

            foreach (TaskModel task in ToDo)
            {
                newToDoModel.ToDo.Add((TaskModel)task.Clone());
            }

            return newToDoModel;
        }

        public ToDoModel CloneThis()
        {
            return (ToDoModel)Clone();
        }
    }
}
