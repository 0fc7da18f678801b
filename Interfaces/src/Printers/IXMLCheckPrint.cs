/*
 * Adds a read-only Text property to receipt printing.
 */
namespace Interfaces.Printers
{
    public interface IXmlCheckPrint : ICheckPrint
    {
       string Text { get; }
    }
}
