// Stand-in for Prism.Ioc: container registration and resolution over Unity (from NuGet).
using System;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterInstance<T>(T instance);
        IContainerRegistry RegisterForNavigation<TView>(string name = null);
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    /// <summary>The Unity container behind IContainerProvider and IContainerRegistry.</summary>
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public static UnityContainerExtension Current { get; private set; }

        public IUnityContainer Instance { get; } = new UnityContainer();

        public UnityContainerExtension()
        {
            Current = this;
            Instance.RegisterInstance<IContainerProvider>(this);
            Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public object Resolve(Type type) => Instance.Resolve(type);

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Instance.RegisterInstance(instance);
            return this;
        }

        /// <summary>Nothing to record: views reach their regions through RegisterViewWithRegion.</summary>
        public IContainerRegistry RegisterForNavigation<TView>(string name = null)
        {
            return this;
        }
    }
}
