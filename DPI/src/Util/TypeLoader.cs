using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using SOLRELIO.Common;

namespace SOLRELIO.Util
{
    public class TypeLoader
    {
        /// <summary>
        /// Keyed by the trimmed assembly name. Only Load2 reads or writes these caches.
        /// </summary>
        private static Dictionary<string, Assembly> _AssemblyCache = new Dictionary<string, Assembly>();
        private static Dictionary<string, Type> _TypeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Loads the type described by the given "TypeName, AssemblyName" path.
        /// </summary>
        /// <param name="path">Path string indicating the type with Assembly.</param>
        /// <returns>The loaded type, or null if it could not be loaded.</returns>
        public static Type LoadType(string path)
        {
            Type t = null;
            Assembly assembly = null;
            Load(path, out t, out assembly);
            return t;
        }


        /// <summary>
        /// Gets the type instance using the input path
        /// </summary>
        /// <param name="path">Path string indicating the type with Assembly.</param>
        /// <param name="loadedType">Type object to be loaded.</param>
        /// <param name="loadedAssembly">Assembly for the given type.</param>
        public static void Load(string path, out Type loadedType, out Assembly loadedAssembly)
        {
            Guard.StringNotNullOrEmpty(path, "path");
            loadedAssembly = null;
            loadedType = null;

            #region Assembly.TypeName Check

            string assemblyPath = string.Empty;

            try
            {
                // The path must read "TypeName, AssemblyName". With no comma, parts[1] throws
                // IndexOutOfRangeException, which is logged, and both outputs stay null.
                string[] parts = path.Split(new char[] { ',' });
                for (int i = 0; i < parts.Length; i++) { parts[i] = parts[i].Trim(); }

                assemblyPath = parts[1];
                // Only parts[1] reaches Assembly.Load, so any version, culture or key-token parts
                // after it are dropped.
                loadedAssembly = Assembly.Load(parts[1]);
                // GetType returns null for an unknown name instead of throwing, so the assembly
                // can be set while the type is null.
                loadedType = loadedAssembly.GetType(parts[0]);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Could not find " + assemblyPath + " Assembly", ex);
            }
            #endregion
        }
        /// <summary>
        /// Cached variant of Load. The caches are static and are accessed under a lock, so
        /// concurrent callers share them safely.
        /// </summary>
        public static void Load2(string path, out Type loadedType, out Assembly loadedAssembly)
        {
            Guard.StringNotNullOrEmpty(path, "path");
            loadedAssembly = null;
            loadedType = null;

            #region Assembly.TypeName Check

            string assemblyPath = string.Empty;

            // The lock covers both caches, and Assembly.Load runs while it is held, so concurrent
            // first loads wait on each other.
            lock (_TypeCache)
            try
            {
                string[] parts = path.Split(new char[] { ',' });
                for (int i = 0; i < parts.Length; i++) 
                { 
                    parts[i] = parts[i].Trim(); 
                }
                // The cache key is the trimmed parts rejoined, so spacing differences around
                // commas hit the same entry.
                string assemblyType = string.Join(@",", parts);
                if (_TypeCache.ContainsKey(assemblyType))
                {
                    loadedType = _TypeCache[assemblyType];
                    // On a cache hit the assembly is taken from the cached type.
                    loadedAssembly = loadedType.Assembly;
                    return;
                }

                // The type key includes every comma part, while the assembly key is parts[1]
                // alone. Paths differing only in version share one cached assembly.
                assemblyPath = parts[1];
                if (_AssemblyCache.ContainsKey(assemblyPath))
                {
                    loadedAssembly = _AssemblyCache[assemblyPath];
                }
                else
                {
                    loadedAssembly = Assembly.Load(parts[1]);
                    // The assembly is cached even when the type lookup below finds nothing. An
                    // Assembly.Load failure throws before anything is cached.
                    _AssemblyCache[assemblyPath] = loadedAssembly;
                }
                loadedType = loadedAssembly.GetType(parts[0]);
                // A type that was not found is not cached, so the next call looks it up again.
                if (loadedType != null)
                {
                    _TypeCache[assemblyType] = loadedType;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Could not find " + assemblyPath + " Assembly", ex);
            }
            #endregion
        }
    }
}
