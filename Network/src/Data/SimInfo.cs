/*
 * Lists SIM card states with numeric values and gives each problem state a Russian message for
 * display.
 */
namespace Network.Data
{
    /// <summary>
    /// Values are set explicitly, so reordering the members does not change them.
    /// </summary>
    public enum SimStatus
    {
        Missing = 0, //Отсутствует Sim карта
        Ready = 1, // Отсутствует необходимость выполнения каких-либо операций
        PinNeeded = 2, // Необходимо отключить проверку Pin кода
        Pin2Needed = 3, // Необходимо отключить проверку Pin2 кода
        PukNeeded = 4, // Sim карта заблокирована. Необходимо разблокировать Sim карту вводом Puk кода
        Puk2Needed = 5, // Sim карта заблокирована. Необходимо разблокировать Sim карту вводом Puk2 кода
    }

    public static class SimStatusExtension
    {
        /// <summary>
        /// Ready and any value outside the enum give an empty string, so an empty result means
        /// there is nothing to report.
        /// </summary>
        public static string HumanReadableStatus(this SimStatus status)
        {
            switch (status)
            {
                case SimStatus.Missing: return "Отсутствует Sim карта";
                case SimStatus.PinNeeded: return "Необходимо отключить проверку Pin кода";
                case SimStatus.PukNeeded: return "Sim карта заблокирована. Необходимо разблокировать Sim карту вводом Puk кода";
                case SimStatus.Pin2Needed: return "Необходимо отключить проверку Pin2 кода";
                case SimStatus.Puk2Needed: return "Sim карта заблокирована. Необходимо разблокировать Sim карту вводом Puk2 кода";
                default:
                    return string.Empty;
            }
        }
    }   
}
