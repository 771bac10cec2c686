/*
 * Models one item of the to-do list, which is either a task or a note, through TaskType. For
 * tasks, TaskWorkflow also records a progress state. Clone copies the four values into a new
 * independent instance.
 */
using PECore;

namespace PEModel5
{
    public class TaskModel : ModelBase
    {
        public string TaskTitle { get => taskTitle; set => SetProperty(ref taskTitle, value); }
        public string TaskDescription { get => taskDescription; set => SetProperty(ref taskDescription, value); }
        public TaskWorkflow TaskWorkflow { get => taskWorkflow; set => SetProperty(ref taskWorkflow, value); }
        public TaskType TaskType { get => taskType; set => SetProperty(ref taskType, value); }

        string taskTitle;
        string taskDescription;
        TaskWorkflow taskWorkflow;
        TaskType taskType;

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
