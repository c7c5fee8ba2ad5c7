/*
 * Checks how ActionCommand behaves as a command: running its action with the given parameter, the
 * predicate deciding CanExecute, and an override that outranks the predicate and raises change
 * events.
 */
using Caffeine.Wpf;
using Xunit;

namespace Caffeine.Tests.Wpf
{
    public class ActionCommandTests
    {
        [Fact]
        public void ExecuteRunsTheActionWithItsParameter()
        {
            object executedWith = null;
            var command = new ActionCommand(parameter => executedWith = parameter);

            // With no predicate given, CanExecute returns true for a null parameter.
            Assert.True(command.CanExecute(null));
            command.Execute("p");
            Assert.Equal("p", executedWith);
        }

        [Fact]
        public void TheOverrideDecidesOverThePredicateAndRaisesOncePerChange()
        {
            var command = new ActionCommand(parameter => { }, parameter => parameter is string);
            var raised = 0;
            command.CanExecuteChanged += (sender, e) => raised++;

            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute(1));

            // Setting the same override twice raises one event, and changing it to false raises a
            // second, so raised is 2.
            command.CanExecuteOverride = true;
            command.CanExecuteOverride = true;
            Assert.True(command.CanExecute(1));
            command.CanExecuteOverride = false;
            Assert.False(command.CanExecute("yes"));
            Assert.Equal(2, raised);

            // Clearing the override hands the decision back to the predicate and raises the third
            // event; the explicit raise makes four.
            command.CanExecuteOverride = null;
            Assert.True(command.CanExecute("yes"));
            command.RaiseCanExecuteChanged();
            Assert.Equal(4, raised);
        }
    }
}
