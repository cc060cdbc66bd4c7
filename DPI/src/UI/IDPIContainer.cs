/*
 * Dependency injection contract built on Unity: instances and types are registered by type, with
 * an optional name and optionally through a lifetime manager, then resolved by type and optional
 * name, through either Type arguments or generics.
 */
using System;
using System.Linq;
using Unity;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Dependency Injection
    /// </summary>
    public interface IDPIContainer : IDisposable
    {
        void RegisterInstance(Type t, string name, Object instance);

        void RegisterInstance(Type t, Object instance);

        void RegisterInstance<TInterface>(string name, TInterface instance);

        void RegisterInstance<TInterface>(TInterface instance);

        void RegisterInstanceWithLifetimeManager(Type t, Object instance);

        void RegisterInstanceWithLifetimeManager<TInterface>(string name, TInterface instance);

        void RegisterInstanceWithLifetimeManager<TInterface>(TInterface instance);

        void RegisterTypeWithLifetimeManager(Type from, Type to);
 
        object Resolve(Type t, String name);

        object Resolve(Type t);

        T Resolve<T>(String name);

        T Resolve<T>();
        /// <summary>
        /// Returns a Unity child container, which exposes the library type directly rather than
        /// this interface.
        /// </summary>
        IUnityContainer CreateChildContainer();
    }
}
