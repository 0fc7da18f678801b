/*
 * Validation check outcomes; Completed is zero, so a default status reads Completed.
 */
namespace Garvifen.Common.BusinessObjects.Validation
{
    public enum ValidationStatus
    {
        Completed,
        Failed,
        Error
    }
}
