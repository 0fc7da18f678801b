/*
 * Extension that casts an int straight to Collector, so values outside the enum still convert
 * without error.
 */
namespace Interfaces.DB.Enums
{
    public static class Converter
    {
        public static Collector ConvertToCollector(this int dealerTypeId)
        {
            return (Collector)dealerTypeId;
        }
    }
}
