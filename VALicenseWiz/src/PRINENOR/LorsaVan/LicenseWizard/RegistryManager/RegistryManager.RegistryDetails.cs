/*
 * Keeps a process-wide cache of license wizard settings that mirrors a per-user registry key. Read
 * loads the listed value names into the shared dictionary. WriteOne_New writes a single value to
 * the registry and refreshes its cached copy, and WriteAll_New pushes every cached entry back. The
 * write methods create the settings key when it is missing. All three methods log exceptions and
 * swallow them rather than rethrow.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PRINENOR.LorsaVan.LicenseWizard.RegistryManager
{
    public class RegistryDetails
    {
        /// <summary>
        /// Shared by every caller in the process: Read fills it, both write methods read from it,
        /// and WriteOne_New only updates names already in it.
        /// </summary>
        static Dictionary<string, string> _dicRegValues = new Dictionary<string, string>();
        /// <summary>
        /// Replacing the dictionary through the setter changes what WriteAll_New writes. Setting it
        /// to null makes Read log once per listed name and add nothing, and makes WriteOne_New
        /// throw after its registry write, so that method returns false.
        /// </summary>
        public static Dictionary<string, string> DicRegValues
        {
            get { return _dicRegValues; }
            set { _dicRegValues = value; }
        }

        /// <summary>
        /// Read loads only these value names and ignores registry values with other names, though
        /// WriteAll_New still writes any extra dictionary entries.
        /// </summary>
        static List<string> _listRegKeyList = new List<string>()
        {
                "Contact Name",
                "Company"  ,
                "Country"  ,
                "E-Mail ID" ,
                "End User Industry" ,
                "Other Industry Type",
                "Operating System" ,
                "Processor" ,
                "Memory Size" ,
                "Screen Resolution",
                "Hard Disk Size" ,
                "Registration Type" ,
                "Serial Number" ,
                "Registration code",
                "LorsaVan Revision",
                "Valid Registration Code",
                "Last Accessed Path"
            };



        /// <summary>
        /// Adds a listed name only when it is not cached yet and the registry holds a value for it,
        /// so existing entries are never overwritten. For example, if Company is already cached
        /// from an earlier read or write, a changed registry value is not picked up. Values are
        /// stored via ToString, so non-string registry values are cached as their text form.
        /// </summary>
        public static void Read()
        {
            try
            {
                RegistryKey regKey = null;
                string empString = string.Empty;

                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(empString);
                regKey = regKey.OpenSubKey(@"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting");


                // A missing settings key is logged as fatal and leaves the cache unchanged.
                if (regKey != null)
                {
                    foreach (string keyName in _listRegKeyList)
                    {

                        if (_dicRegValues != null)
                        {

                            if (!(_dicRegValues.ContainsKey(keyName)) && (regKey.GetValue(keyName) != null))
                            {
                                _dicRegValues.Add(keyName, regKey.GetValue(keyName).ToString());
                            }

                        }
                        else
                        {
                            SOLRELIO.Log.Fatal(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "_dicRegValues is null");
                        }

                    }

                    regKey.Close();
                }
                else
                {
                    SOLRELIO.Log.Fatal(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "regKey is null");
                }


            }
            catch (Exception Ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", Ex);
            }
        }


        /// <summary>
        /// Returns true when no exception is thrown. A name not yet cached is written to the
        /// registry but not added to the dictionary, so a later WriteAll_New will not rewrite it.
        /// </summary>
        public static bool WriteOne_New(string newRegKeyName, string RegValue)
        {
            bool rtnResult = false;

            try
            {

                RegistryKey regKey = null;


                // Opened writable. If the key is missing, CreateSubKey builds the whole path.
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting", true);
                if (regKey == null)
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting");
                }

                if (regKey != null)
                {
                    regKey.SetValue(newRegKeyName, RegValue);
                    regKey.Close();
                }

                if (_dicRegValues.ContainsKey(newRegKeyName))
                {
                    _dicRegValues[newRegKeyName] = RegValue;
                }

                rtnResult = true;


            }
            catch (Exception Ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", Ex);
            }
            return rtnResult;
        }


        /// <summary>
        /// With an empty dictionary this still creates the key, writes nothing and returns true.
        /// </summary>
        public static bool WriteAll_New()
        {
            bool rtnResult = false;

            try
            {

                RegistryKey regKey = null;
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting", true);
                if (regKey == null)
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting");
                }


                if (regKey != null)
                {

                    foreach (KeyValuePair<string, string> keyvalue in _dicRegValues)
                    {
                        regKey.SetValue(keyvalue.Key, keyvalue.Value);
                    }
                    regKey.Close();
                }

                rtnResult = true;

            }
            catch (Exception Ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", Ex);
            }
            return rtnResult;
        }





    }
}
