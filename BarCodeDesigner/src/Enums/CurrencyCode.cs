/*
 * Currency codes whose numeric values are used as currency identifiers.
 */
namespace BarCodeDesigner.Enums
{
    public enum CurrencyCode
    {
        Ruble = 643,
        Dollar = 840,
        Euro = 978,
        Hryvnia = 980
    }
}
