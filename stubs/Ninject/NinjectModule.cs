// Stand-in for Ninject (Ninject.dll): Ninject.Modules.NinjectModule, a set of bindings loaded into a kernel.
// Only the members the callers use: Load, Bind<T>().To(Type), Bind<T>().ToConstant(value).
using System;
using System.Collections.Generic;
using Ninject.Syntax;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        private readonly List<Binding> _Bindings = new List<Binding>();

        /// <summary>
        /// The kernel the module is loaded into.
        /// </summary>
        public IKernel Kernel { get; private set; }

        /// <summary>
        /// Declares the module's bindings.
        /// </summary>
        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            _Bindings.Clear();
            Load();
            // Bindings reach the kernel after Load; Ninject adds each at Bind.
            foreach (Binding binding in _Bindings)
            {
                kernel.AddBinding(binding);
            }
        }

        protected IBindingToSyntax<T> Bind<T>()
        {
            Binding binding = new Binding(typeof(T));
            _Bindings.Add(binding);
            return new BindingBuilder<T>(binding);
        }
    }
}
