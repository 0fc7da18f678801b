/*
 * Validation check outcomes; Completed is zero, so a default status reads Completed. Complete,
 * Success and Ok are other names of Completed that pages and the validator use.
 */
namespace Garvifen.Common.BusinessObjects.Validation
{
    public enum ValidationStatus
    {
        Completed,
        Failed,
        Error,
        Complete = Completed,
        Success = Completed,
        Ok = Completed,
        UnChanged = 3,
        Info = 4,
        Warn = 5,
        ServiceException = 6,
        ValidationException = 7
    }
}
