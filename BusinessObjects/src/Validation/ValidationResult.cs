/*
 * The outcome of a requisites check handed to the page that asked for it.
 */
namespace Garvifen.Common.BusinessObjects.Validation
{
    public class ValidationResult
    {
        public ValidationResult(ValidationStatus status, ValidationParam parameters)
        {
            Status = status;
            Parameters = parameters;
        }

        public ValidationStatus Status { get; private set; }
        public ValidationParam Parameters { get; private set; }
        public string Message { get; set; }
    }
}
