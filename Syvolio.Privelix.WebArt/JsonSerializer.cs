/*
 * Wraps DataContractJsonSerializer to turn objects of type T into UTF-8 JSON and back, as strings,
 * byte arrays or files. Each call builds a new serializer and stream, so calls share no state. A
 * failed cast gives default(T) rather than an exception.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Syvolio.Privelix.WebArt
{
    public class JsonSerializer
    {
        public static T Deserialize<T>(string jsonString)
        {
            T ret = default(T);
            // The string is first encoded to UTF-8 bytes. A ReadObject failure on malformed JSON
            // is outside the try and reaches the caller, so only a failed cast yields default(T).
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                object result = new DataContractJsonSerializer(typeof(T)).ReadObject(stream);

                try
                {
                    ret = (T)result;
                }
                catch { }
            }

            return ret;
        }

        public static T Deserialize<T>(byte[] jsonBytes)
        {
            T ret = default(T);
            using (MemoryStream stream = new MemoryStream(jsonBytes))
            {
                object result = new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                try
                {
                    ret = (T)result;
                }
                catch { }
            }
            return ret;
        }

        public static T DeserializeFromFile<T>(string filePath)
        {
            T ret = default(T);
            // A missing or unreadable file throws from OpenRead, but parse errors inside
            // ReadObject are caught and give default(T).
            using (Stream stream = File.OpenRead(filePath))
            {
                DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(T));
                try { ret = (T)s.ReadObject(stream); }
                catch { }
            }
            return ret;
        }

        public static string Serialize<T>(T o)
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                jsonSerializer.WriteObject(stream, o);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static byte[] SerializeToBytes<T>(T o)
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                jsonSerializer.WriteObject(stream, o);
                return stream.ToArray();
            }
        }
    }
}
