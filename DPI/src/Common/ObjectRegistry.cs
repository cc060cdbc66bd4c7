/*
 * Wraps one CompactContainer behind a single shared instance. Through it, components are
 * registered, looked up by name and type, listed by implemented type, and removed. Registration
 * and removal catch any container exception and log it with the thread ID and a reflection-built
 * location string, so callers get no error back. GetComponent lets exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using InversionOfControl;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Registry pattern used by the communications interface
    /// </summary>
    public class ObjectRegistry
    {
        CompactContainer _Container;
        private static ObjectRegistry _Instance;

        private ObjectRegistry()
        {
            _Container = new CompactContainer();
        }

        /// <summary>
        /// Creates the instance on the first call and returns the stored one afterwards. There is
        /// no lock around the null check.
        /// </summary>
        public  static ObjectRegistry GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new ObjectRegistry();
            }
            return _Instance;
        }

        public void RegisterComponentInstance(string name, Type type, object objInstance)
        {
            try
            {
                _Container.AddComponentInstance(name, type, objInstance);
            }
            catch (Exception e)
            {

                // The location text has the form "<assembly
                // name>.ObjectRegistry.RegisterComponentInstance". The exception is swallowed
                // after logging.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,"Error while adding component name: " + name.ToString(), e);
            }
        }
        public void RegisterComponentInstance(string name, object objInstance)
        {
            try
            {
                _Container.AddComponentInstance(name, objInstance);
            }
            catch (Exception e)
            {

                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,"Error while adding component name: " + name.ToString(), e);
            }
        }

        /// <summary>
        /// Returns an empty list when nothing implements T.
        /// </summary>
        public List<T> GetAll<T>()
        {

            var componentsList =
                _Container.Components.GetAllImplementorsFor(typeof(T));


            List<T> list = new List<T>();
            foreach (var component in componentsList)
            {
                // The cast through object compiles for any T. An instance that is not a T throws
                // InvalidCastException at this point.
                list.Add((T)(object)component.Instance);
            }

            return list;
        }

        public object GetComponent(string name, Type type)
        {
            // Has no try/catch, so a failed resolution surfaces to the caller, unlike the register
            // and remove methods.
            return _Container.Resolve(name, type);
        }


        public void RemoveComponentInstance(string name, Type type)
        {
            try
            {
                _Container.RemoveComponent(name, type);
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while removing component name: " + name.ToString(), e);
            }
        }
    }
}
