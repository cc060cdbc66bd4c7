/*
 * Turns the raw codes of list-type ADS parameters into their display strings. A resolver is bound
 * to one Ads object when it is created. Each lookup finds the parameter by ID through AdsParser,
 * checks that its DisplayFormat names a list, fetches that list and keys its values by position.
 * Nothing is cached, so each call rebuilds the dictionary from the Ads.
 */
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using System;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Language
{
    /// <summary>
    /// Allow a resolution of a single enumeration
    /// </summary>
    public class EnumerationResolver
    {
        #region Private CTOR
        private EnumerationResolver()
        {
        }
        #endregion

        #region Static Factory Methods
        public static EnumerationResolver Create(Ads ads)
        {
            // This check is the only place CurrentAds is set, so the instance methods can assume
            // it is present.
            if (ads == null)
            {
                throw new ArgumentNullException("ads");
            }
            return new EnumerationResolver() { CurrentAds = ads };
        }
        #endregion

        #region Private Properties
        private Ads CurrentAds { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get Index Associated
        /// </summary>
        /// <param name="id">ID of enum</param>
        /// <param name="rawVal">Index associated</param>
        /// <returns></returns>
        public string GetValue(short id, short rawVal)
        {
            // Example: a list holding "Off" and "On" yields {0: "Off", 1: "On"}, so rawVal 1
            // returns "On" and rawVal 2 throws ArgumentException.
            var dict = GetDictionaryValues(id);
            if (dict.ContainsKey(rawVal))
            {
                return dict[rawVal];
            }
            else
            {
                throw new ArgumentException(string.Format("Can't find index {0} in the list associated to object {1}", rawVal.ToString(), id.ToString()));
            }
        }

        /// <summary>
        /// Get Dictionary associated by ID
        /// </summary>
        /// <param name="id">ID of enum</param>
        /// <returns></returns>
        public Dictionary<short, string> GetDictionaryValues(short id)
        {
            // Can fail in three separate ways, each with an ArgumentException: an unknown ID, a
            // parameter whose DisplayFormat is not a list, or a list name with no matching list in
            // the Ads.
            var param = AdsParser.GetAdsBlockParamFromAds(CurrentAds, id);
            if (param != null)
            {
                if (HasEnumeration(param))
                {
                    var list = AdsParser.GetAdsList(CurrentAds, param.DisplayFormat);
                    if (list != null)
                    {
                        var expectedDict = new Dictionary<short, string>();
                        // Keys are array positions starting at 0, so a raw value resolves only if
                        // it equals an index of the list, and an empty list gives an empty
                        // dictionary.
                        for (short i = 0; i < list.Values.GetLength(0); i++)
                        {
                            expectedDict.Add(i, list.Values[i]);
                        }
                        return expectedDict;
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Can't find a list called {0} (ID {1})", param.DisplayFormat, param.ID));
                    }
                }
                else
                {
                    throw new ArgumentException("ID not associated to a list");
                }
            }
            else
            {
                throw new ArgumentException("ID not found");
            }
        }

        /// <summary>
        /// Check if there is any enumeration associated to param ID
        /// </summary>
        /// <param name="id">ID of param</param>
        /// <returns></returns>
        public bool HasEnumeration(short id)
        {
            var param = AdsParser.GetAdsBlockParamFromAds(CurrentAds, id);
            if (param != null)
            {
                return HasEnumeration(param);
            }
            else
            {
                throw new ArgumentException("ID not found");
            }
        }

        /// <summary>
        /// Check if there is any enumeration associated to param
        /// </summary>
        /// <param name="param">Block param</param>
        /// <returns></returns>
        public bool HasEnumeration(AdsBlockParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param");
            }
            // Only the "LIST_" prefix decides the result, and the check is case-sensitive.
            // GetDictionaryValues then uses the same DisplayFormat text as the list name.
            if (param.DisplayFormat.StartsWith("LIST_"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
