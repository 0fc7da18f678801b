/*
 * What a requisites check asks the server for (RequestType) and how the kiosk shows it.
 */
namespace Garvifen.Common.BusinessObjects.Validation
{
    public class ValidationParam
    {
        public ValidationParam()
        {
            ShowValidationScreen = true;
        }

        public ValidationParam(string requestType) : this()
        {
            RequestType = requestType;
        }

        public string RequestType { get; set; }
        public string CurrentLanguage { get; set; }
        public bool ShowValidationScreen { get; set; }
        /// <summary>
        /// Проверять реквизиты, даже если услуга отключена.
        /// </summary>
        public bool OverrideServiceState { get; set; }
    }
}
