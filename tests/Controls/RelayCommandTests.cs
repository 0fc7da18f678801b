using System.Collections.Generic;
using Dispatcher.Controls.Commands;
using Xunit;

namespace Tests.Controls
{
    /// <summary>
    /// The command behind the kiosk's buttons: a button is enabled while CanExecute is true, and
    /// pressing it runs the action with the button's parameter.
    /// </summary>
    public class RelayCommandTests
    {
        [Fact]
        public void CanExecuteAsksThePredicateAndExecuteRunsTheActionWithTheParameter()
        {
            var received = new List<object>();
            var index = 0;
            var next = new RelayCommand(o => received.Add(o), o => index < 2);
            var always = new RelayCommand(o => received.Add("always"));

            Assert.True(next.CanExecute(null));
            index = 2;
            Assert.False(next.CanExecute(null));
            Assert.True(always.CanExecute(null));

            next.Execute(7);
            always.Execute(null);
            Assert.Equal(new object[] { 7, "always" }, received);
        }
    }
}
