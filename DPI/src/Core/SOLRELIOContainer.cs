/*
 * Wraps a Unity container behind IDPIContainer and forwards each registration and resolution call
 * to the single IUnityContainer held in _UnityContainer. That container is either passed in by the
 * caller or created empty by the parameterless constructor. The overloads that pass a
 * ContainerControlledLifetimeManager keep one instance per container for as long as the container
 * lives. Dispose disposes the wrapped container and clears the field, so no other call may be made
 * on this object afterwards.
 */
using System;
using Unity;
using Unity.Lifetime;
using SOLRELIO.UI;

namespace SOLRELIO.Core
{
    #region SOLRELIOContainerWrapper
    public class SOLRELIOContainer : IDPIContainer, IDisposable
    {
        #region Fields
        private IUnityContainer _UnityContainer;
        private Boolean _IsDisposed;
        #endregion

        #region Constructor
        /// <summary>
        /// Takes ownership of the given container, because disposing this wrapper disposes it too.
        /// </summary>
        public SOLRELIOContainer(IUnityContainer unityContainer)
        {
            _UnityContainer = unityContainer;
        }

        public SOLRELIOContainer()
        {
            _UnityContainer = new UnityContainer();
        }
        #endregion

        #region IDPIContainer Members
        public void RegisterInstance(Type t, String name, object instance)
        {
            _UnityContainer.RegisterInstance(t, name, instance);
        }

        public void RegisterInstance(Type t, object instance)
        {
            _UnityContainer.RegisterInstance(t, instance);
        }

        public void RegisterInstance<TInterface>(String name, TInterface instance)
        {
            _UnityContainer.RegisterInstance<TInterface>(name, instance);
        }

        public void RegisterInstance<TInterface>(TInterface instance)
        {
            _UnityContainer.RegisterInstance<TInterface>(instance);
        }

        public void RegisterInstanceWithLifetimeManager(Type t, object instance)
        {
            _UnityContainer.RegisterInstance(t, instance);
        }

        public void RegisterInstanceWithLifetimeManager<TInterface>(String name, TInterface instance)
        {
            _UnityContainer.RegisterInstance<TInterface>(name, instance, new ContainerControlledLifetimeManager());
        }

        public void RegisterInstanceWithLifetimeManager<TInterface>(TInterface instance)
        {
            _UnityContainer.RegisterInstance<TInterface>(instance, new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Every Resolve of from returns the same instance of to, which is built on the first
        /// resolve and then held by the container.
        /// </summary>
        public void RegisterTypeWithLifetimeManager(Type from, Type to)
        {
            _UnityContainer.RegisterType(from, to, new ContainerControlledLifetimeManager());
        }

        public object Resolve(Type t, String name)
        {
            return _UnityContainer.Resolve(t, name);
        }

        public object Resolve(Type t)
        {
            return _UnityContainer.Resolve(t);
        }

        public T Resolve<T>(String name)
        {
            return _UnityContainer.Resolve<T>(name);
        }

        public T Resolve<T>()
        {
            return _UnityContainer.Resolve<T>();
        }


        /// <summary>
        /// The child container sees this container's registrations, but registrations made on the
        /// child are not visible here.
        /// </summary>
        public IUnityContainer CreateChildContainer()
        {
            return _UnityContainer.CreateChildContainer();
        }
        #endregion

        #region Disposable implementation
        public void Dispose()
        {
            // Guards against a second Dispose, which would otherwise call Dispose on the
            // already-null _UnityContainer and throw.
            if (_IsDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposable)
        {
            // Set before the field is cleared, so the public Dispose returns early on any later
            // call.
            _IsDisposed = true;
            if (disposable)
            {
                _UnityContainer.Dispose();
                _UnityContainer = null;
            }
        }

        #endregion

    } 
    #endregion
}
