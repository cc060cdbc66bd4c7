using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.Core
{
    /// <summary>
    /// This function will store the values of global settings
    /// </summary>
    public class GlobalSetting : IDisposable
    {
        #region "Member variables"
        /// <summary>
        /// Shared by every caller in the process. It is an unsynchronized Dictionary, so callers on
        /// several threads must serialize access.
        /// </summary>
        private static Dictionary<string, object> _Settings;
        #endregion

        #region "Constructor & Destructor"
        static GlobalSetting()
        {
            // Built once before the class is first used. Only the static Dispose(true) empties it.
            _Settings = new Dictionary<string, object>();
        }
        #endregion

        #region "Public functions"
        /// <summary>
        ///  function will return the object for the key mentioned
        /// </summary>
        public static object GetSetting(string key)
        {
            object setting = null;
            // A missing key returns null, so null cannot be told apart from a stored null. A null
            // key throws.
            _Settings.TryGetValue(key, out setting);
            return setting;
        }

        /// <summary>
        /// Function will store the object for the key mentioned
        /// </summary>
        public static void SetSetting(string key, object value)
        {
            // Adding a new key or overwriting an existing one behaves the same as using the
            // indexer.
            if (!_Settings.Keys.Contains(key))
            {
                _Settings.Add(key, value);
            }
            else
            {
                _Settings[key] = value;
            }
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Disposing an instance does nothing because the store belongs to the class. Call the
        /// static Dispose(true) to clear it.
        /// </summary>
        public void Dispose()
        {
        }

        public static void Dispose(bool isDisposable)
        {
           // Dispose(false) leaves the stored settings in place.
           if (isDisposable)
           {
               // The null check lets Dispose(true) run again without throwing.
               if (_Settings != null)
               {
                   _Settings.Clear();
                   // After this, GetSetting and SetSetting throw, because nothing recreates the
                   // dictionary.
                   _Settings = null;
               }
           }
        }
        #endregion

    }
}
