/*
 * The Windows spooler printer as this factory finds it: by its name, with UseCommands and the
 * encoding taken from the printer's settings.
 */
namespace PrintersManager.Printers.WindowsPrinters
{
    public class WindowsPrinter : global::Printers.Printers.WindowsPrinter.WindowsPrinter
    {
        public WindowsPrinter(string printerName)
            : base(printerName)
        {
        }
    }
}
