/*
 * The receipt printers this factory finds by their class name, which is the PrinterType of the
 * settings. Each is the ESC/POS printer on the port of its settings (COMn, LPTn or a file that
 * stands in for the device).
 */
using Garvifen.Common.BusinessObjects.Printers;
using Printers.PrinterTypes;

namespace PrintersManager.Printers
{
    public class WINSPU : EscPosPrinter
    {
        public WINSPU(string port)
            : base(port, PrinterType.WINSPU)
        {
        }
    }

    public class Citizen : EscPosPrinter
    {
        public Citizen(string port)
            : base(port, PrinterType.Citizen)
        {
        }
    }

    public class Custom : EscPosPrinter
    {
        public Custom(string port)
            : base(port, PrinterType.Custom)
        {
        }
    }

    public class Epson : EscPosPrinter
    {
        public Epson(string port)
            : base(port, PrinterType.Epson)
        {
        }
    }

    public class Fujitsu : EscPosPrinter
    {
        public Fujitsu(string port)
            : base(port, PrinterType.Fujitsu)
        {
        }
    }

    public class FujitsuWin32 : EscPosPrinter
    {
        public FujitsuWin32(string port)
            : base(port, PrinterType.FujitsuWin32)
        {
        }
    }

    public class Hwasung : EscPosPrinter
    {
        public Hwasung(string port)
            : base(port, PrinterType.Hwasung)
        {
        }
    }

    public class Seika : EscPosPrinter
    {
        public Seika(string port)
            : base(port, PrinterType.Seika)
        {
        }
    }

    public class Star : EscPosPrinter
    {
        public Star(string port)
            : base(port, PrinterType.Star)
        {
        }
    }

    public class Swecoin : EscPosPrinter
    {
        public Swecoin(string port)
            : base(port, PrinterType.Swecoin)
        {
        }
    }

    public class Unisystem : EscPosPrinter
    {
        public Unisystem(string port)
            : base(port, PrinterType.Unisystem)
        {
        }
    }

    public class Zebra : EscPosPrinter
    {
        public Zebra(string port)
            : base(port, PrinterType.Zebra)
        {
        }
    }
}
