// Stand-in for Ninject (Ninject.dll): a binding of a service type to an implementation type or a constant,
// and the fluent syntax that fills it.
using System;

namespace Ninject
{
    public sealed class Binding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; private set; }

        /// <summary>
        /// Type created for each request (when no constant is bound).
        /// </summary>
        public Type Implementation { get; internal set; }

        public bool HasConstant { get; internal set; }

        public object Constant { get; internal set; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        /// <summary>
        /// Returns nothing here; Ninject's To returns syntax for scope, name and conditions.
        /// </summary>
        void To(Type implementation);

        void ToConstant(T value);
    }

    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>
    {
        private readonly Binding _Binding;

        public BindingBuilder(Binding binding)
        {
            _Binding = binding;
        }

        public void To(Type implementation)
        {
            if (implementation == null)
            {
                throw new ArgumentNullException("implementation");
            }
            _Binding.Implementation = implementation;
        }

        public void ToConstant(T value)
        {
            _Binding.HasConstant = true;
            _Binding.Constant = value;
        }
    }
}
