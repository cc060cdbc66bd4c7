/*
 * Argument checks that throw at once when a value is null or empty, or when a dictionary lacks
 * expected keys, so callers fail before doing any work.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SOLRELIO.Util
{
   public static class Guard
   {
      public static void ArgumentNotNull(object argumentValue, string argumentName ) {
         if ( argumentValue == null ) { throw new ArgumentNullException(argumentName); }
      }

      public static void ArgumentNotNullOrEmptyString(string argumentValue, string argumentName ) {
         ArgumentNotNull(argumentValue, argumentName);
         // An empty string raises ArgumentException whose message is just the argument name; null
         // is handled by the call above as ArgumentNullException.
         if ( argumentValue.Length == 0 ) { throw new ArgumentException(argumentName); }
      }

      /// <summary>
      /// Same checks and exceptions as ArgumentNotNullOrEmptyString.
      /// </summary>
      public static void StringNotNullOrEmpty(string argumentValue, string argumentName) {
         ArgumentNotNull(argumentValue, argumentName);
         if ( argumentValue.Length == 0 ) { throw new ArgumentException(argumentName); }
      }


      public static void CollectionNotNullOrEmpty(ICollection argumentValue, string argumentName) {
         ArgumentNotNull(argumentValue, argumentName);
         if ( argumentValue.Count == 0 ) { throw new ArgumentException(argumentName); }
      }

      public static void ExpectedKeyPresentInDictionary(System.Collections.IDictionary argumentValue, string argumentName, object expectedKey) {
         if ( argumentValue.Contains(expectedKey) == false ) {
            // Example: a missing key PORT in argument settings yields The key PORT is not present
            // in settings dictionary.
            throw new KeyNotFoundException("The key " + expectedKey.ToString() + " is not present in " + argumentName + " dictionary");
         }
      }

      public static void ExpectedKeysPresentInDictionary(System.Collections.IDictionary argumentValue, string argumentName, params object[] expectedKeys) {
         // A null key array checks nothing; otherwise the first absent key throws and later keys
         // are not checked.
         if ( expectedKeys != null ) {
            foreach ( object key in expectedKeys )
            {
               ExpectedKeyPresentInDictionary(argumentValue, argumentName, key);
            }
         }
      }
   }
}
