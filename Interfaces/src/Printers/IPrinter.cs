/*
 * A receipt printer as the factories find it and the payment receiver and check printing use it.
 */
namespace Interfaces.Printers
{
    public interface IPrinter : INativePrinter
    {
    }
}
