/*
 * Turns an object into the bytes that are signed.
 */
namespace DigitalSignatureProvider.Interfaces
{
    public interface IBinarySerializer
    {
        byte[] Serialize(object data);
    }
}
