// Stand-in for CompactContainer.dll (namespace InversionOfControl), a small inversion-of-control
// container not served by NuGet. Only the members the callers use: components registered by key,
// by type or as instances, resolved with constructor injection (other parameters by their service
// type, string and value parameters by the key that matches the parameter name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace InversionOfControl
{
    /// <summary>
    /// One registered component: its key, the service it is resolved as, its class and, once built, its instance.
    /// </summary>
    public class ComponentInfo
    {
        public ComponentInfo(string key, Type serviceType, Type classType, object instance)
        {
            Key = key;
            ServiceType = serviceType;
            Classtype = classType;
            Instance = instance;
        }

        public string Key { get; private set; }
        public Type ServiceType { get; private set; }
        public Type Classtype { get; private set; }
        public object Instance { get; internal set; }
    }

    /// <summary>
    /// The components of a container.
    /// </summary>
    public class ComponentList : IEnumerable<ComponentInfo>
    {
        private readonly CompactContainer _Container;
        private readonly List<ComponentInfo> _Items = new List<ComponentInfo>();

        internal ComponentList(CompactContainer container)
        {
            _Container = container;
        }

        internal List<ComponentInfo> Items
        {
            get { return _Items; }
        }

        public int Count
        {
            get { return _Items.Count; }
        }

        /// <summary>
        /// Every component whose service or class is assignable to the given type, each with its instance built.
        /// </summary>
        public IList<ComponentInfo> GetAllImplementorsFor(Type service)
        {
            List<ComponentInfo> found = _Items.Where(c => service.IsAssignableFrom(c.ServiceType) || service.IsAssignableFrom(c.Classtype)).ToList();
            foreach (ComponentInfo component in found)
            {
                _Container.GetInstance(component);
            }
            return found;
        }

        public IEnumerator<ComponentInfo> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A container of components. A component registered by type is built once, on first resolve.
    /// </summary>
    public class CompactContainer
    {
        private readonly ComponentList _Components;
        private readonly List<ComponentInfo> _Building = new List<ComponentInfo>();

        public CompactContainer()
        {
            _Components = new ComponentList(this);
        }

        public ComponentList Components
        {
            get { return _Components; }
        }

        public void AddComponent(string key, Type classType)
        {
            AddComponent(key, classType, classType);
        }

        public void AddComponent(string key, Type serviceType, Type classType)
        {
            if (classType == null)
            {
                throw new ArgumentNullException("classType");
            }
            if (!serviceType.IsAssignableFrom(classType))
            {
                throw new ArgumentException(classType + " does not implement " + serviceType);
            }
            Register(new ComponentInfo(key, serviceType, classType, null));
        }

        public void AddComponentInstance(string key, object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            AddComponentInstance(key, instance.GetType(), instance);
        }

        public void AddComponentInstance(string key, Type serviceType, object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            Register(new ComponentInfo(key, serviceType, instance.GetType(), instance));
        }

        public void RemoveComponent(string key, Type serviceType)
        {
            ComponentInfo component = FindByKey(key, serviceType);
            if (component == null)
            {
                throw new ArgumentException("No component " + key + " for " + serviceType);
            }
            _Components.Items.Remove(component);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public T Resolve<T>(string key)
        {
            return (T)Resolve(key, typeof(T));
        }

        public object Resolve(Type serviceType)
        {
            ComponentInfo component = FindByType(serviceType, null);
            if (component == null)
            {
                throw new ResolveException("No component for " + serviceType);
            }
            return GetInstance(component);
        }

        /// <summary>
        /// Null when no component is registered under the key: the registry's callers look up a
        /// channel by key and create it when none is found.
        /// </summary>
        public object Resolve(string key, Type serviceType)
        {
            ComponentInfo component = FindByKey(key, serviceType);
            if (component == null)
            {
                return null;
            }
            return GetInstance(component);
        }

        internal object GetInstance(ComponentInfo component)
        {
            if (component.Instance == null)
            {
                component.Instance = Build(component);
            }
            return component.Instance;
        }

        private void Register(ComponentInfo component)
        {
            if (_Components.Items.Any(c => c.Key == component.Key))
            {
                throw new ArgumentException("A component with the key " + component.Key + " is already registered");
            }
            _Components.Items.Add(component);
        }

        private ComponentInfo FindByKey(string key, Type serviceType)
        {
            return _Components.Items.FirstOrDefault(c => c.Key == key && (serviceType.IsAssignableFrom(c.ServiceType) || serviceType.IsAssignableFrom(c.Classtype)));
        }

        private ComponentInfo FindByType(Type serviceType, ComponentInfo exclude)
        {
            List<ComponentInfo> candidates = _Components.Items.Where(c => c != exclude && !_Building.Contains(c)).ToList();
            return candidates.FirstOrDefault(c => c.ServiceType == serviceType)
                ?? candidates.FirstOrDefault(c => serviceType.IsAssignableFrom(c.ServiceType))
                ?? candidates.FirstOrDefault(c => serviceType.IsAssignableFrom(c.Classtype));
        }

        private static bool IsValueParameter(Type type)
        {
            return type == typeof(string) || type.IsPrimitive || type.IsEnum;
        }

        /// <summary>
        /// Builds a component through the public constructor with the most parameters that can all be filled.
        /// </summary>
        private object Build(ComponentInfo component)
        {
            _Building.Add(component);
            try
            {
                foreach (ConstructorInfo ctor in component.Classtype.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    ParameterInfo[] parameters = ctor.GetParameters();
                    object[] args = new object[parameters.Length];
                    bool filled = true;
                    for (int i = 0; i < parameters.Length && filled; i++)
                    {
                        ComponentInfo argument = FindArgument(parameters[i], component);
                        if (argument == null)
                        {
                            filled = false;
                        }
                        else
                        {
                            args[i] = GetInstance(argument);
                        }
                    }
                    if (filled)
                    {
                        return ctor.Invoke(args);
                    }
                }
            }
            finally
            {
                _Building.Remove(component);
            }
            throw new ResolveException("No constructor of " + component.Classtype + " can be filled from the container");
        }

        private ComponentInfo FindArgument(ParameterInfo parameter, ComponentInfo building)
        {
            Type type = parameter.ParameterType;
            ComponentInfo byKey = _Components.Items.FirstOrDefault(c => c != building && !_Building.Contains(c)
                && string.Equals(c.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)
                && (type.IsAssignableFrom(c.ServiceType) || type.IsAssignableFrom(c.Classtype)));
            if (byKey != null || IsValueParameter(type))
            {
                return byKey;
            }
            return FindByType(type, building);
        }
    }

    /// <summary>
    /// Thrown when a component can't be found or built.
    /// </summary>
    public class ResolveException : Exception
    {
        public ResolveException(string message)
            : base(message)
        {
        }
    }
}
