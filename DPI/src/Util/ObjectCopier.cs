/*
 * Deep-copies an object by writing it to a memory stream with the binary formatter and reading it
 * back.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace SOLRELIO.Util
{
    /// <summary>
    /// Used for deep copies using [de]serialize. Recommended using C# 3.0 for automatic typing
    /// var other = ObjectCopier.Clone(original);
    /// </summary>
    public static class ObjectCopier
    {
        public static T Clone<T>(T source)
        {
            // The check is on the static type T and runs before the null test, so even a null
            // source of a non-serializable type throws.
            if (!typeof(T).IsSerializable) { throw new ArgumentException("The type must be serializable.", "source"); }

            if (ReferenceEquals(source, null)) { return default(T); }

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
