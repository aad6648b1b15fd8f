// Stand-in for Prism.Unity's PrismApplication: builds the Unity container, lets the program
// register its types, creates the shell and shows it when initialised.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainerExtension();
            Container = container;
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            RegisterTypes(container);
            var shell = CreateShell();
            if (shell != null) MainWindow = shell;
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
