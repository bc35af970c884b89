/*
 * Reads and writes objects as JSON through Json.NET's default serializer settings. Disposing the
 * reader or writer also closes the stream that was passed in, so the caller can't reuse it
 * afterwards.
 */
using System.IO;
using Core.Settings;
using Newtonsoft.Json;

namespace SYDENOR.Common.Env
{
    public class JsonObjectSerializer : IObjectSerializer
    {
        public T Read<T>(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                JsonSerializer serializer = JsonSerializer.CreateDefault();
                return serializer.Deserialize<T>(reader);
            }
        }

        public void Write<T>(Stream stream, T value)
        {
            using (StreamWriter writer = new StreamWriter(stream))
            {
                JsonSerializer serializer = JsonSerializer.CreateDefault();
                // Disposing the writer at the end of the using block flushes the JSON to the
                // stream.
                serializer.Serialize(writer, value);
            }
        }
    }
}
