/*
 * Holds a numeric ID, the primary byte array and a map of extra byte arrays keyed by an integer
 * index. The first `Create` overload starts with an empty map. The second stores the caller's
 * dictionary as given, so later adds also appear in the caller's instance.
 */
using System;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    public class RawObject
    {
        #region Ctor

        private RawObject()
        {
            AdditionalBytes = new Dictionary<int, byte[]>();
        }

        public static RawObject Create(int id, byte[] bytes)
        {
            var obj = new RawObject();
            obj.ID = id;
            obj.Bytes = bytes;
            return obj;
        }

        public static RawObject Create(int id, byte[] bytes, Dictionary<int, byte[]> additionalBytes)
        {
            var obj = new RawObject();
            obj.ID = id;
            obj.Bytes = bytes;
            obj.AdditionalBytes = additionalBytes;
            return obj;
        }        

        #endregion

        #region Property

        public int ID { get; set; }

        public byte[] Bytes { get; set; }

        public Dictionary<int, byte[]> AdditionalBytes { get; set; }

        #endregion

        #region Methods
        public void AddAdditionalBytes(int index, byte[] addBytes)
        {
            // `Dictionary.Add` throws `ArgumentException` when the index is already present, so an
            // index can be stored only once.
            AdditionalBytes.Add(index, addBytes);
        }
        #endregion
    }
}
