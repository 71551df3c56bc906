/*
 * Round-trips an object through BinaryFormatter bytes and Base64 text, so Deserialise reverses
 * Serialise and returns an object the caller must cast.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LORVETRO.Architecture.Utils.Serialisation
{
    /// <summary>
    /// Turns a serialisable object into Base64 text that carries its type, and back.
    /// </summary>
    public static class Serialiser
    {
        public static string Serialise(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                // ToArray returns every byte written, whatever the stream's position.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static object Deserialise(string text)
        {
            // Text that is not valid Base64 throws FormatException here, before any deserialising.
            using (var stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
