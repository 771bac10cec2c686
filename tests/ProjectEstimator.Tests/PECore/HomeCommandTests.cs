/*
 * Checks HomeCommand. Its CanExecute asks the predicate given to the constructor, Execute runs the
 * action, and CanExecuteChanged fires when RaiseCanExecuteChanged is called. The generic form
 * hands the command parameter to both delegates.
 */
using System.Windows.Input;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    public class HomeCommandTests
    {
        [Fact]
        public void CanExecuteFollowsThePredicate()
        {
            bool allowed = false;
            int runs = 0;
            var command = new HomeCommand(() => runs++, () => allowed);
            int changes = 0;
            command.CanExecuteChanged += (s, e) => changes++;

            // The predicate is read on each call, not cached, so flipping allowed changes the next
            // answer.
            Assert.False(command.CanExecute());
            allowed = true;
            command.RaiseCanExecuteChanged();
            Assert.True(((ICommand)command).CanExecute(null));
            // One RaiseCanExecuteChanged call gives exactly one event.
            Assert.Equal(1, changes);
            ((ICommand)command).Execute(null);
            Assert.Equal(1, runs);

            // A command built without a predicate reports that it can run.
            Assert.True(new HomeCommand(() => { }).CanExecute());
        }

        [Fact]
        public void GenericCommandPassesTheParameter()
        {
            string executed = null;
            ICommand command = new HomeCommand<string>(s => executed = s, s => !string.IsNullOrEmpty(s));

            // The null parameter reaches the predicate, which rejects it.
            Assert.False(command.CanExecute(null));
            Assert.True(command.CanExecute("А"));
            command.Execute("Б");
            Assert.Equal("Б", executed);
        }
    }
}
