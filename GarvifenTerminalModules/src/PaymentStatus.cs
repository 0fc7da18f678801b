/*
 * Lists the three ways a payment attempt can end.
 */
namespace Garvifen.Terminal.Modules
{
    enum PaymentStatus
    {
        /// <summary>
        /// First member, so it has value 0 and is the enum's default.
        /// </summary>
        PsOK,
        PsCancel,
        PsError
    }
}
