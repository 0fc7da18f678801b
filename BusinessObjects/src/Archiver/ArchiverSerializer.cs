/*
 * The byte format of every ...Zip call to the terminal server and of the kiosk map kept in the
 * database: the Serializer's XML packed with GZip. An object written as an array reads back as a
 * list of the same items and the other way round, since both have the same data contract.
 */
using System.IO;
using System.IO.Compression;

namespace Garvifen.Common.BusinessObjects.Archiver
{
    public static class ArchiverSerializer
    {
        public static byte[] ArchiveObject(object obj)
        {
            var data = Serializer.WriteObject(obj);
            using (var stream = new MemoryStream())
            {
                using (var zip = new GZipStream(stream, CompressionMode.Compress))
                    zip.Write(data, 0, data.Length);
                return stream.ToArray();
            }
        }

        public static T ExtractObject<T>(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return Serializer.ExtractObject<T>(output.ToArray());
            }
        }
    }

    public class ArchiverSerializer<T>
    {
        public byte[] ArchiveObject(T obj)
        {
            return ArchiverSerializer.ArchiveObject(obj);
        }

        public T ExtractObject(byte[] data)
        {
            return ArchiverSerializer.ExtractObject<T>(data);
        }
    }
}
