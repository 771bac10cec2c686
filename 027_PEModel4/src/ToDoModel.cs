/*
 * Keeps the to-do list of tasks and notes, two optional filters that decide what FiltredToDoList
 * returns, and tab titles that count each group. The filtered view and the titles are computed on
 * each read. Changing a filter or replacing the list announces FiltredToDoList, while edits to the
 * entries reach the titles and the view only when Update is called.
 */
using PECore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEModel4
{
    public class ToDoModel : ModelBase
    {
        private ObservableCollection<TaskModel> todo;
        public ObservableCollection<TaskModel> ToDo { get => todo; set => SetProperty(ref todo, value, notifyPropertyChanged: UpdateToDoList); }

        public IEnumerable<TaskModel> FiltredToDoList
        {
            get
            {
                // The workflow filter applies only to tasks. Task with a workflow gives the tasks
                // in that state, and Note gives all notes whatever the workflow. Any other
                // combination, including a null type or Task without a workflow, returns the full
                // list.
                if (taskTypeFilter != null && taskTypeFilter == TaskType.Task && taskWorkflowFilter != null)
                {
                    return ToDo.Where(t => t.TaskType == taskTypeFilter
                    && t.TaskWorkflow == TaskWorkflowFilter);
                }

                if (taskTypeFilter != null && taskTypeFilter == TaskType.Note)
                {
                    return ToDo.Where(t => t.TaskType == taskTypeFilter);
                }
                return ToDo;
            }
        }


        private TaskType? taskTypeFilter;
        /// <summary>
        /// This propperty is for the filtering of FiltredToDoList
        /// </summary>
        public TaskType? TaskTypeFilter {
            get => taskTypeFilter;
            set => SetProperty(ref taskTypeFilter, value, UpdateToDoList); }

        private TaskWorkflow? taskWorkflowFilter;
        /// <summary>
        /// This propperty is for the filtering of FiltredToDoList
        /// </summary>
        public TaskWorkflow? TaskWorkflowFilter {
            get => taskWorkflowFilter;
            set => SetProperty(ref taskWorkflowFilter, value, UpdateToDoList);
        }

        /// <summary>
        /// Each title counts its group on every read: with three uncomplete tasks TaskTitle reads
        /// "Задачи (3)", and with none the count is left off.
        /// </summary>
        public string TaskTitle => ToDo.Count(t=> t.TaskType== TaskType.Task && t.TaskWorkflow == TaskWorkflow.NotFinish) > 0 ? $"Задачи ({ToDo.Count(t => t.TaskType == TaskType.Task && t.TaskWorkflow == TaskWorkflow.NotFinish)})" : "Задачи";
        public string TaskCompleteTitle => ToDo.Count(t => t.TaskType == TaskType.Task && t.TaskWorkflow == TaskWorkflow.Finish) > 0 ? $"Изпълнени задачи ({ToDo.Count(t => t.TaskType == TaskType.Task && t.TaskWorkflow == TaskWorkflow.Finish)})" : "Изпълнени задачи";
        public string NotesTitle => ToDo.Count(t => t.TaskType == TaskType.Note) > 0 ? $"Бележки ({ToDo.Count(t=> t.TaskType== TaskType.Note)})" : "Бележки";
        public string AllTitle => ToDo.Count > 0 ? $"Всички ({ToDo.Count})" : "Всички";

        /// <summary>
        /// Reads the backing field directly and gives the count as text, "0" for an empty list.
        /// </summary>
        public string ToDoTitle => todo.Count > 0 ? $"{ToDo.Count}" : "0";

        public ToDoModel() : base()
        {
            todo = new ObservableCollection<TaskModel>();
        }

        /// <summary>
        /// Changes to the entries do not announce the counters or the filtered view on their own;
        /// this announces all of them at once.
        /// </summary>
        public void Update()
        {
            OnPropertysChanged(nameof(ToDoTitle),
                nameof(TaskTitle),
                nameof(TaskCompleteTitle),
                nameof(NotesTitle),
                nameof(AllTitle),
                nameof(ToDo),
                nameof(FiltredToDoList));
        }

        private void UpdateToDoList()
        {
            OnPropertyChanged(nameof(FiltredToDoList));
        }

        /// <summary>
        /// Clones every task into the new list and copies both filters, so the copy filters the
        /// same way and holds its own task objects.
        /// </summary>
        public override object Clone()
        {

            ToDoModel temp = new ToDoModel();
            
            foreach(TaskModel task in ToDo)
            {
                temp.ToDo.Add((TaskModel)task.Clone());
            }

            temp.TaskTypeFilter = TaskTypeFilter;
            temp.TaskWorkflowFilter = TaskWorkflowFilter;
            return temp;
        }

        public ToDoModel CloneThis()
        {
            return (ToDoModel)Clone();
        }
    }
}
