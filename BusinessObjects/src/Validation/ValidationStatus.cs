/*
 * Validation check outcomes; Completed is zero, so a default status reads Completed.
 */
namespace Garvifen.Common.BusinessObjects.Validation
{
    public enum ValidationStatus
    {
        Completed,
        Failed,
        Error,
        UnChanged = 3,
        Info = 4,
        Warn = 5,
        ServiceException = 6,
        ValidationException = 7
    }
}
