/*
 * The handler of the barcode scanner's input that UIDispatcher keeps for the pages. No page of
 * the program reads a scan yet, so it holds nothing.
 */
namespace Dispatcher.Handlers.Barcode
{
	public class BarcodeScannerHandler
	{
	}
}
