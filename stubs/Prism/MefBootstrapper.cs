// Stand-in for Prism's MEF bootstrapper (Prism is not served by the package registry): builds the
// catalog and the container, exports an event aggregator and asks the subclass for its shell.
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using Prism.Events;

namespace Prism.Mef
{
    public abstract class MefBootstrapper
    {
        protected AggregateCatalog AggregateCatalog { get; set; }

        protected CompositionContainer Container { get; set; }

        public void Run()
        {
            Run(true);
        }

        public virtual void Run(bool runWithDefaultConfiguration)
        {
            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            Container = new CompositionContainer(AggregateCatalog);
            ConfigureContainer();
            CreateShell();
        }

        protected virtual void ConfigureAggregateCatalog()
        {
        }

        protected virtual void ConfigureContainer()
        {
            Container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
        }

        protected abstract DependencyObject CreateShell();
    }
}
