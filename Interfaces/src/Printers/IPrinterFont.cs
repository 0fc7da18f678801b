/*
 * Settable text encoding, font settings and top and bottom padding used for printer output.
 */
using System.Text;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Printers
{
    public interface IPrinterFont
    {
        Encoding DefaultEncoding { get; set; }
        FontSettings FontSettings { get; set; }
        int TopPadding { get; set; }
        int BottomPadding { get; set; }
    }
}
