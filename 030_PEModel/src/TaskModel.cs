/*
 * Models one item of the to-do list, which is either a task or a note, through TaskType. For
 * tasks, TaskWorkflow also records a progress state. Each property raises change notifications
 * through ModelBase. Update re-announces all four properties at once, and Clone copies them into a
 * new independent instance.
 */
using PECore;
using System.Threading.Tasks;

namespace PEModel
{
    public class TaskModel : ModelBase
    {
        public string TaskTitle { get => taskTitle; set => SetProperty(ref taskTitle, value); }
        public string TaskDescription { get => taskDescription; set => SetProperty(ref taskDescription, value); }

        string taskTitle;
        string taskDescription;

        public TaskWorkflow TaskWorkflow
        {
            get => taskWorkflow;

            // A change of workflow also notifies ThisTask, so bindings that take the whole task
            // object as their source are refreshed.
            set => SetProperty(ref taskWorkflow, value, () =>
           {
               OnPropertyChanged(nameof(ThisTask));
           });
        }

        public TaskType TaskType
        {
            get => taskType;

            set => SetProperty(ref taskType, value, () =>
            {
                OnPropertyChanged(nameof(TaskType));
            }
            );
        }

        TaskWorkflow taskWorkflow;
        TaskType taskType;

        /// <summary>
        /// Exposes the instance itself as a property, so a binding can pass the whole task object.
        /// </summary>
        public TaskModel ThisTask
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// New items start as an in-process task with placeholder text.
        /// </summary>
        public TaskModel()
        {
            TaskTitle = "Task Title";
            TaskDescription = "Multiline\nTask\nDescription";
            TaskType = TaskType.Task;
            TaskWorkflow = TaskWorkflow.NotFinish;

        }

        public void Update()
        {
            OnPropertysChanged(nameof(TaskTitle), nameof(TaskDescription), nameof(TaskWorkflow), nameof(TaskType));
        }

        public override object Clone()
        {
            return new TaskModel()
            {
                TaskTitle = this.TaskTitle,
                TaskDescription = this.TaskDescription,
                TaskType = this.TaskType,
                TaskWorkflow = this.TaskWorkflow,
            };
        }
    }
}
