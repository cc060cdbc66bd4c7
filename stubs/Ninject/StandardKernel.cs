// Stand-in for Ninject (Ninject.dll): the kernel that holds the modules' bindings and resolves a service.
// A service bound To(type) gets a new instance per request, built through the public constructor with the
// most parameters that the kernel can all resolve (as Ninject chooses); a constant binding returns the value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        void AddBinding(Binding binding);

        object Get(Type service);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _Bindings = new Dictionary<Type, Binding>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (INinjectModule module in modules)
            {
                module.OnLoad(this);
            }
        }

        public void AddBinding(Binding binding)
        {
            // Rebinding replaces here; Ninject keeps both bindings and Get then throws.
            _Bindings[binding.Service] = binding;
        }

        public object Get(Type service)
        {
            Binding binding;
            // Unbound concrete classes throw here; Ninject binds them to themselves.
            if (!_Bindings.TryGetValue(service, out binding))
            {
                throw new ActivationException("Error activating " + service.Name + ": no matching bindings are available.");
            }
            if (binding.HasConstant)
            {
                return binding.Constant;
            }
            Type implementation = binding.Implementation ?? service;
            ConstructorInfo constructor = implementation.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .Where(c => c.GetParameters().All(p => _Bindings.ContainsKey(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new ActivationException("Error activating " + implementation.Name + ": no constructor can be satisfied.");
            }
            object[] arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }

        public void Dispose()
        {
            _Bindings.Clear();
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Get(typeof(T));
        }
    }
}
