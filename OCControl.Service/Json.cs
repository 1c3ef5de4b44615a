using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace OCControl.Services
{
    internal static class Json
    {
        /// <summary>
        /// Deserializes text into an object of type T.
        /// </summary>
        public static T Parse<T>(string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return (T)(new DataContractJsonSerializer(typeof(T)).ReadObject(stream));
            }
        }

        /// <summary>
        /// Serializes an object into JSON text.
        /// </summary>
        public static string Stringify(object value)
        {
            using (var stream = new MemoryStream())
            {
                // Uses the runtime type so derived members are written; a null value throws here.
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                // ToArray returns only the written bytes, without the stream's spare buffer
                // capacity.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
