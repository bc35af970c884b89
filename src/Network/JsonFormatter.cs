/*
 * Implements IDtoFormatter with Newtonsoft.Json. It turns strings or streams into objects and
 * turns objects into bytes. Each method first calls Guard.EnsureThread with the work thread type.
 */
using System;
using System.IO;
using Monosyne.Src.Utils;
using Newtonsoft.Json;

namespace SYDENOR.Common.Network
{
    public class JsonFormatter : IDtoFormatter
    {
        public T Deserialize<T>(string strData)
        {
            Guard.EnsureThread(Guard.ThreadType.Work);
            return JsonConvert.DeserializeObject<T>(strData);
        }

        public object Deserialize(Type type, string strData)
        {
            Guard.EnsureThread(Guard.ThreadType.Work);
            return JsonConvert.DeserializeObject(strData, type);
        }

        public T Deserialize<T>(Stream stream)
        {
            Guard.EnsureThread(Guard.ThreadType.Work);
            // Disposing the StreamReader also disposes the stream the caller passed in, so that
            // stream cannot be reused afterwards.
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                var ser = new JsonSerializer();
                return ser.Deserialize<T>(reader);
            }
        }
        public byte[] Serialize(object dto)
        {
            Guard.EnsureThread(Guard.ThreadType.Work);
            var strData = JsonConvert.SerializeObject(dto);
            // Encoding.Unicode produces UTF-16 little-endian bytes with no byte order mark, so the
            // receiver must decode with the same encoding, not UTF-8.
            return System.Text.Encoding.Unicode.GetBytes(strData);
        }
    }
}
