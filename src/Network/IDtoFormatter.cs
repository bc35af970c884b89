/*
 * Contract for turning DTOs into bytes and back, reading from a stream or a string, or into a Type
 * given at runtime.
 */
using System;
using System.IO;

namespace SYDENOR.Common.Network
{
    public interface IDtoFormatter
    {
        T Deserialize<T>(Stream stream);
        T Deserialize<T>(string strData);
        object Deserialize(Type type, string strData);
        byte[] Serialize(object dto);
    }
}
