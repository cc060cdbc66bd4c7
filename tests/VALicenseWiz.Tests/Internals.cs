using System;
using System.Reflection;

namespace VALicenseWiz.Tests
{
    /// <summary>
    /// Calls the wizard's internal members (the exe has no InternalsVisibleTo).
    /// </summary>
    internal static class Internals
    {
        /// <summary>
        /// One set of flags, so both helpers find public and non-public, static and instance
        /// members alike.
        /// </summary>
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public static readonly Assembly Wizard = typeof(PRINENOR.LorsaVan.LicenseWizard.FeaturesManager.LorsaVanFeatures).Assembly;

        public static object CallStatic(string typeName, string method, params object[] args)
        {
            // GetType(..., true) throws on an unknown type name; an unknown or overloaded method
            // name fails here too.
            return Wizard.GetType(typeName, true).GetMethod(method, All).Invoke(null, args);
        }

        public static object Create(string typeName, params object[] args)
        {
            // Any constructor matching the argument types is chosen, non-public ones included.
            return Activator.CreateInstance(Wizard.GetType(typeName, true), All, null, args, null);
        }
    }
}
