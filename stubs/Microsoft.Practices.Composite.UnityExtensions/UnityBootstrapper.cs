// Stand-in for the Unity bootstrapper of Prism 2 / Composite Application Library
// (Microsoft.Practices.Composite.UnityExtensions.dll), not served by NuGet, over Unity 5.11.10.
// Only what the callers use: Run builds the container (with the event aggregator and the module
// catalog registered), creates the shell, then initializes the modules of the catalog.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        protected IModuleCatalog ModuleCatalog { get; private set; }

        public void Run()
        {
            Run(true);
        }

        /// <summary>
        /// The flag is ignored and only the services in ConfigureContainer are registered; Prism
        /// also registers its default services, such as the module manager and region manager, when
        /// it is true.
        /// </summary>
        public void Run(bool runWithDefaultConfiguration)
        {
            ModuleCatalog = GetModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();

            DependencyObject shell = CreateShell();
            if (shell != null && System.Windows.Application.Current != null && shell is Window && System.Windows.Application.Current.MainWindow == null)
            {
                System.Windows.Application.Current.MainWindow = (Window)shell;
            }

            InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IUnityContainer>(Container);
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Loads each module of the catalog from its assembly file (beside the program), builds it
        /// through the container and initializes it.
        /// </summary>
        protected virtual void InitializeModules()
        {
            if (ModuleCatalog == null || ModuleCatalog.Modules == null)
            {
                return;
            }

            foreach (ModuleInfo moduleInfo in ModuleCatalog.Modules)
            {
                Type moduleType = Type.GetType(moduleInfo.ModuleType);
                if (moduleType == null && !string.IsNullOrEmpty(moduleInfo.Ref))
                {
                    string assemblyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, moduleInfo.Ref);
                    Assembly assembly = Assembly.LoadFrom(assemblyFile);
                    moduleType = assembly.GetType(moduleInfo.ModuleType.Split(',')[0].Trim(), true);
                }
                if (moduleType == null)
                {
                    throw new InvalidOperationException("Module type not found: " + moduleInfo.ModuleType);
                }

                IModule module = (IModule)Container.Resolve(moduleType);
                module.Initialize();
            }
        }
    }
}
