/*
 * Serializes an object with the binary formatter of the framework.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DigitalSignatureProvider.Interfaces;

namespace DigitalSignatureProvider
{
    public class BinarySerializer : IBinarySerializer
    {
        public byte[] Serialize(object data)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, data);
                return stream.ToArray();
            }
        }
    }
}
