/*
 * The plain form both ends share for objects kept as text or bytes: XML of the data contract
 * serializer in UTF-8. Types without a data contract go by their public members. The generic
 * class does the same for one type; ArchiverSerializer adds GZip on top.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Garvifen.Common.BusinessObjects.Archiver
{
    public static class Serializer
    {
        public static byte[] WriteObject(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(obj.GetType()).WriteObject(stream, obj);
                return stream.ToArray();
            }
        }

        public static string WriteToString(object obj)
        {
            return Encoding.UTF8.GetString(WriteObject(obj));
        }

        public static T ExtractObject<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        public static T ExtractObject<T>(string data)
        {
            return ExtractObject<T>(Encoding.UTF8.GetBytes(data));
        }
    }

    public class Serializer<T>
    {
        public byte[] WriteObject(T obj)
        {
            return Serializer.WriteObject(obj);
        }

        public string WriteToString(T obj)
        {
            return Serializer.WriteToString(obj);
        }

        public T ExtractObject(byte[] data)
        {
            return Serializer.ExtractObject<T>(data);
        }

        public T ExtractObject(string data)
        {
            return Serializer.ExtractObject<T>(data);
        }
    }
}
