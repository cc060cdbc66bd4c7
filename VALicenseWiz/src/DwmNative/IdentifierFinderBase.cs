/*
 * Supplies the shared machinery for identifier finders. It keeps a private list as the identifier
 * store and offers a GetIdentifiers entry point that runs the subclass's Collect and returns a
 * copy of that list. It also has a WMI helper that reads one named property from every object a
 * query returns. The shown subclasses clear the store in Collect and refill it. Because there is
 * one list per instance, repeated GetIdentifiers calls on the same finder rebuild the same list.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

namespace DwmNative
{
    abstract class IdentifierFinderBase : IIdentifierFinder
    {
        private List<InstallIdentifier> identifiers;

        public IdentifierFinderBase()
        {
            identifiers = new List<InstallIdentifier>();
        }

        string IIdentifierFinder.Name
        {
            get
            {
                // The runtime type name, for example MacAddressFinder, serves as the finder's
                // name.
                return GetType().Name;
            }
        }

        public IList<InstallIdentifier> GetIdentifiers()
        {
            // Returning a new list means callers can change the result without touching the store.
            List<InstallIdentifier> installIdentifierList = new List<InstallIdentifier>();
            Collect();
            installIdentifierList.AddRange(GetIdentifierStore());
            return installIdentifierList;
        }

        public abstract void Collect();

        /// <summary>
        /// Returns the live list, not a copy, so subclasses fill it directly.
        /// </summary>
        public List<InstallIdentifier> GetIdentifierStore()
        {
            return identifiers;
        }

        /// <summary>
        /// Example of String Selector: 
        /// "Select SerialNumber From Win32_DiskDrive WHERE MediaType ='Fixed hard disk media'"
        /// "Select ID From Win32_Processor"
        /// "Select MACAddress From Win32_NetworkAdapter Where AdapterTypeId = 0"
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        protected internal List<string> QueryWmiValues(string selector)
        {
            List<string> result = new List<string>();

            // The property name is the text between the 7-character SELECT prefix and the next
            // space. For SELECT ProcessorId FROM Win32_Processor, that is ProcessorId. A selector
            // with no space after position 7 gives a negative length, and Substring throws here,
            // outside the try below.
            string keyName = selector.Substring(7, selector.IndexOf(" ", 7 /* Ignore first 7 characters. ie SELECT_ */, StringComparison.OrdinalIgnoreCase) - 7);
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(selector))
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        foreach (ManagementObject managementObject in collection)
                        {
                            try
                            {
                                // An object whose property is null throws in ToString, and the
                                // empty catch skips it. Empty values and repeats are dropped, so
                                // the list holds distinct, non-empty, trimmed values in query
                                // order.
                                string value = managementObject[keyName].ToString().Trim();
                                if (value.Length > 0)
                                    if (!result.Contains(value))
                                        result.Add(value);
                            }
                            catch
                            {
                            } // Do nothing
                        }
                    }
                }
            }
            catch(Exception ex) // Catch All exception
            {
                // A failure in the query is logged rather than thrown, and whatever was gathered
                // before it is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                            "Exception raised in GetWMIValues",
                            ex
                        );
            }
            return result;
        }
    }
}
