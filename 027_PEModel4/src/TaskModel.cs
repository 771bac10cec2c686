using PECore;

namespace PEModel4
{
    public class TaskModel : ModelBase
    {
        private string taskTitle;
        public string TaskTitle { get => taskTitle; set => SetProperty(ref taskTitle, value); }

        private string taskDescription;
        public string TaskDescription { get => taskDescription; set => SetProperty(ref taskDescription, value); }

        private TaskWorkflow taskWorkflow;
        /// <summary>
        /// A workflow change also announces ThisTask, which returns the object itself, so bindings
        /// that take the whole task read it again.
        /// </summary>
        public TaskWorkflow TaskWorkflow { get => taskWorkflow; set => SetProperty(ref taskWorkflow, value, notifyPropertyChanged: () => { OnPropertyChanged(nameof(ThisTask)); }); }

        private TaskType taskType;
        public TaskType TaskType { get => taskType; set => SetProperty(ref taskType, value, notifyPropertyChanged: () => { OnPropertyChanged(nameof(TaskType)); }); }

        public TaskModel ThisTask => this;

        public TaskModel()
        {
            TaskTitle = "Task Title";
            TaskDescription = "Multiline\nTask\nDescription";
            TaskType = TaskType.Task;
            TaskWorkflow = TaskWorkflow.NotFinish;
        }

        public void Update()
        {
            OnPropertysChanged(nameof(TaskTitle),
                nameof(TaskDescription),
                nameof(TaskWorkflow),
                nameof(TaskType));
        }

        /// <summary>
        /// Copies the four fields into a new entry.
        /// </summary>
        public override object Clone()
        {
            return new TaskModel
            {
                TaskTitle = TaskTitle,
                TaskDescription = TaskDescription,
                TaskType = TaskType,
                TaskWorkflow = TaskWorkflow
            };
        }
    }
}
