// The service locator every module is registered in and resolved from (DependencyConfigurator).
using System.Linq;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DependencyManagerTests
    {
        private interface IModule { }
        private interface IWatcher { }
        private interface INeverRegistered { }
        private interface IBuilt { }
        private class Module : IModule, IWatcher { }
        private class Built : IBuilt, IWatcher { }

        [Fact]
        public void InstanceIsResolvedAsRegisteredAndALaterRegistrationReplacesIt()
        {
            var first = new Module();
            var second = new Module();
            DependencyManager.RegisterDependency<IModule>(first);
            Assert.Same(first, DependencyManager.Resolve<IModule>());
            Assert.Same(first, DependencyManager.Resolve<IModule>());

            DependencyManager.RegisterDependency<IModule>(second);
            Assert.Same(second, DependencyManager.Resolve<IModule>());
        }

        [Fact]
        public void DelegateRunsAtEveryResolve()
        {
            var calls = 0;
            DependencyManager.RegisterDependency<IBuilt>(() =>
            {
                calls++;
                return new Built();
            });

            var one = DependencyManager.Resolve<IBuilt>();
            var two = DependencyManager.Resolve<IBuilt>();

            Assert.Equal(2, calls);
            Assert.NotSame(one, two);
        }

        [Fact]
        public void TypeNeverRegisteredResolvesToNull()
        {
            Assert.Null(DependencyManager.Resolve<INeverRegistered>());
        }

        [Fact]
        public void DependenciesOfTypeLooksAtRuntimeTypesOfInstancesAndDelegatesAndGivesEachObjectOnce()
        {
            // One object behind two registrations, as the database layer is behind its interfaces.
            var module = new Module();
            DependencyManager.RegisterDependency<IModule>(module);
            DependencyManager.RegisterDependency<IWatcher>(module);
            var built = new Built();
            DependencyManager.RegisterDependency<IBuilt>(() => built);

            var watchers = DependencyManager.DependenciesOfType<IWatcher>().ToArray();

            Assert.Single(watchers, o => ReferenceEquals(o, module));
            Assert.Single(watchers, o => ReferenceEquals(o, built));
            Assert.Empty(DependencyManager.DependenciesOfType<INeverRegistered>());
        }
    }
}
