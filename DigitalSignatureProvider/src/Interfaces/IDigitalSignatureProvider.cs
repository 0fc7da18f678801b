/*
 * Signs text, e.g. the text of a receipt, for the terminal.
 */
namespace DigitalSignatureProvider.Interfaces
{
    public interface IDigitalSignatureProvider
    {
        /// <summary>
        /// Подпись данных
        /// </summary>
        byte[] Sign(string data);
    }
}
