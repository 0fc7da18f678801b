/*
 * A single method that reports validation status with its parameters.
 */
using Garvifen.Common.BusinessObjects.Validation;

namespace Interfaces.RequisitesValidation
{
    /// <summary>
    /// Может быть реализован для того, чтобы получать 
    /// колбэк о завершении валидации
    /// </summary>
    public interface IValidateCallback
    {
        /// <summary>
        /// message is optional and defaults to null.
        /// </summary>
        void ValidationChanged(ValidationStatus status, ValidationParam parameters, string message = null);
    }
}
