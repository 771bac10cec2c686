/*
 * View model of the estimate's tasks and notes page: it holds the estimate whose to-do list
 * (EstimatingModel.ToDoList) the page edits. The page reads the list through
 * EstimatingModel.ToDoList, so it follows the list that new/open copies into the estimate.
 */
using System;
using System.ComponentModel;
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

        private TaskModel _selectedTask;
        /// <summary>
        /// The task edited beside the list. A change of its type or workflow refreshes the filtered
        /// list and the counts, which ToDoModel does not watch itself.
        /// </summary>
        public TaskModel SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                if (_selectedTask != null)
                    _selectedTask.PropertyChanged -= OnSelectedTaskChanged;
                SetProperty(ref _selectedTask, value);
                if (_selectedTask != null)
                    _selectedTask.PropertyChanged += OnSelectedTaskChanged;
            }
        }

        /// <summary>
        /// Takes the type and workflow of the chosen filter, so the new item shows in the list.
        /// </summary>
        public HomeCommand AddTaskCommand { get; }

        public HomeCommand DeleteTaskCommand { get; }

        /// <summary>
        /// The parameter picks one of ToDoModel's views: null for all, a TaskWorkflow for the tasks
        /// in that state, TaskType.Note for the notes.
        /// </summary>
        public HomeCommand<Enum> FilterCommand { get; }

        public TaskBackstageViewModel(EstimatingModel estimatingModel)
        {
            EstimatingModel = estimatingModel;
            AddTaskCommand = new HomeCommand(AddTask);
            DeleteTaskCommand = new HomeCommand(DeleteTask);
            FilterCommand = new HomeCommand<Enum>(Filter);
        }

        private void AddTask()
        {
            ToDoModel toDo = EstimatingModel.ToDoList;
            TaskModel task = new TaskModel
            {
                TaskType = toDo.TaskTypeFilter ?? TaskType.Task,
                TaskWorkflow = toDo.TaskWorkflowFilter ?? TaskWorkflow.NotFinish,
                TaskDescription = string.Empty,
            };
            task.TaskTitle = task.TaskType == TaskType.Note ? "Нова бележка" : "Нова задача";
            toDo.ToDo.Add(task);
            toDo.Update();
            SelectedTask = task;
        }

        private void DeleteTask()
        {
            EstimatingModel.ToDoList.ToDo.Remove(SelectedTask);
            SelectedTask = null;
            EstimatingModel.ToDoList.Update();
        }

        private void Filter(Enum filter)
        {
            EstimatingModel.ToDoList.TaskTypeFilter = filter == null ? (TaskType?)null : filter as TaskType? ?? TaskType.Task;
            EstimatingModel.ToDoList.TaskWorkflowFilter = filter as TaskWorkflow?;
        }

        private void OnSelectedTaskChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TaskModel.TaskType) || e.PropertyName == nameof(TaskModel.TaskWorkflow))
                EstimatingModel.ToDoList.Update();
        }
    }
}
