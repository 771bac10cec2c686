/*
 * Holds the to-do list of TaskModel items together with optional type and workflow filters.
 * FiltredToDoList applies the filters on each read. The title properties count matching items on
 * each read and build the labels shown for tasks, completed tasks, notes and all items. Setting
 * the list or either filter re-announces FiltredToDoList. Because the list does not raise its own
 * notifications here, Update has to be called after items are added, removed or edited so that
 * every title and the filtered list refresh.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PEModel
{
    /// <summary>
    /// Lists the lengths of reporting period this enum supports, from a week up to a year.
    /// </summary>
    public enum FinancialPeriodType
    {
        Week,
        TenDay,
        Month,
        Quarter,
        Year,

    }

    public class ToDoModel : ModelBase
    {

        public ObservableCollection<TaskModel> ToDo { get => todo; set => SetProperty(ref todo, value, UpdateToDoList); }

        /// <summary>
        /// The workflow filter applies only when the type filter is Task and a workflow filter is
        /// also set. A Note filter returns every note and ignores the workflow. Any other
        /// combination returns the whole list unfiltered, including Task with no workflow filter,
        /// or no type filter at all. The result is a lazy query, so it reflects the list at the
        /// time it is enumerated.
        /// </summary>
        public IEnumerable<TaskModel> FiltredToDoList
        {
            get
            {
                if (TaskTypeFilter != null)
                {
                    if (TaskTypeFilter == TaskType.Task && TaskWorkflowFilter != null)
                    {
                        return ToDo.Where(t => t.TaskType == TaskTypeFilter && t.TaskWorkflow == TaskWorkflowFilter);
                    }
                }

                if (TaskTypeFilter == TaskType.Note)
                {
                    return ToDo.Where(t => t.TaskType == TaskTypeFilter);
                }

                return ToDo;
            }
        }


        public TaskType? TaskTypeFilter { get => taskTypeFilter; set => SetProperty(ref taskTypeFilter, value, UpdateToDoList); }

        public TaskWorkflow? TaskWorkflowFilter { get => taskWorkflowFilter; set => SetProperty(ref taskWorkflowFilter, value, UpdateToDoList); }

        /// <summary>
        /// Counts only tasks that are still in process. For example, 3 in-process tasks give
        /// "Задачи (3)", and none gives the bare word with no count.
        /// </summary>
        public string TaskTitle
        {
            get
            {
                int count = ToDo.Count((t) => { return t.TaskType == TaskType.Task && t.TaskWorkflow == TaskWorkflow.NotFinish; });

                if (count <= 0)
                {
                    return "Задачи";
                }

                return string.Format("Задачи ({0})", count);
            }
        }
        public string TaskCompleteTitle
        {
            get
            {
                int count = ToDo.Count((t) => { return t.TaskType == TaskType.Task && t.TaskWorkflow == TaskWorkflow.Finish; });

                if (count <= 0)
                {
                    return "Изпълнени задачи";
                }

                return string.Format("Изпълнени задачи ({0})", count);
            }
        }

        public string NotesTitle
        {
            get
            {
                int count = ToDo.Count((t) => { return t.TaskType == TaskType.Note; });

                if (count <= 0)
                {
                    return "Бележки";
                }

                return string.Format("Бележки ({0})", count);
            }
        }

        /// <summary>
        /// Counts every item, tasks and notes together.
        /// </summary>
        public string AllTitle
        {
            get
            {
                int count = ToDo.Count();

                if (count <= 0)
                {
                    return "Всички";
                }

                return string.Format("Всички ({0})", count);
            }
        }

        /// <summary>
        /// Returns only the item count as text, with "0" for an empty list.
        /// </summary>
        public string ToDoTitle
        {
            get
            {
                if (todo.Count <= 0)
                {
                    return "0";
                }

                return string.Format("{0}", ToDo.Count());
            }
        }


        ObservableCollection<TaskModel> todo;
        TaskType? taskTypeFilter;
        TaskWorkflow? taskWorkflowFilter;

        public ToDoModel()
        {
            todo = new ObservableCollection<TaskModel>();
        }

        public void Update()
        {
            OnPropertysChanged(nameof(ToDoTitle), nameof(TaskTitle), nameof(TaskCompleteTitle), nameof(NotesTitle), nameof(AllTitle), nameof(ToDo), nameof(FiltredToDoList));
        }

        void UpdateToDoList()
        {
            OnPropertyChanged(nameof(FiltredToDoList));
        }

        /// <summary>
        /// Tasks are copied one by one with TaskModel.Clone, so the new model shares no task
        /// objects with this one. The filters are copied as well.
        /// </summary>
        public override object Clone()
        {
            ToDoModel newToDoModel = new ToDoModel();

            foreach (TaskModel task in ToDo)
            {
                newToDoModel.ToDo.Add((TaskModel)task.Clone());
            }

            newToDoModel.TaskTypeFilter = TaskTypeFilter;
            newToDoModel.TaskWorkflowFilter = TaskWorkflowFilter;

            return newToDoModel;
        }

        public ToDoModel CloneThis()
        {
            return (ToDoModel)Clone();
        }
    }
}
