using System.Linq;
using PECore;
using PEModel;
using PETaskEditing;
using Xunit;

namespace ProjectEstimator.Tests.TaskEditing
{
    public class TaskBackstageViewModelTests
    {
        [Fact]
        public void TasksAreAddedEditedFilteredDeletedAndFollowTheEstimate()
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            var viewModel = new TaskBackstageViewModel(model);

            // AddTaskCommand selects the new task, which is how the test gets hold of it.
            viewModel.AddTaskCommand.Execute();
            TaskModel task = viewModel.SelectedTask;
            task.TaskTitle = "Оферта";
            task.TaskWorkflow = TaskWorkflow.Finish;
            // A note added under the notes filter is a note.
            viewModel.FilterCommand.Execute(TaskType.Note);
            viewModel.AddTaskCommand.Execute();
            TaskModel note = viewModel.SelectedTask;
            Assert.Equal(TaskType.Note, note.TaskType);

            ToDoModel toDo = model.ToDoList;
            Assert.Equal(new[] { note }, toDo.FiltredToDoList);
            viewModel.FilterCommand.Execute(TaskWorkflow.Finish);
            Assert.Equal("Оферта", Assert.Single(toDo.FiltredToDoList).TaskTitle);
            viewModel.FilterCommand.Execute(TaskWorkflow.NotFinish);
            Assert.Empty(toDo.FiltredToDoList);
            viewModel.FilterCommand.Execute(null);
            Assert.Equal(2, toDo.FiltredToDoList.Count());

            // DeleteTaskCommand acts on SelectedTask, so the note is selected first.
            viewModel.SelectedTask = note;
            viewModel.DeleteTaskCommand.Execute();
            Assert.Equal(new[] { task }, toDo.FiltredToDoList);

            // Opening another estimate copies it into the same model; the page reads its list.
            EstimatingModel other = EstimatingFactory.CreateEstimatingModel();
            other.ToDoList.ToDo.Add(new TaskModel { TaskTitle = "Друга" });
            EstimatingFactory.CopyTo(other, model);
            Assert.Equal("Друга", Assert.Single(viewModel.EstimatingModel.ToDoList.FiltredToDoList).TaskTitle);
        }
    }
}
