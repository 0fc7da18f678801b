/*
 * The receipt printers the factory probes, one namespace a brand as the factory names them. Each
 * is the ESC/POS printer on the given port (COMn, LPTn or a file that stands in for the device);
 * its Name is the PrinterType the settings remember it by.
 */
using Garvifen.Common.BusinessObjects.Printers;
using Printers.PrinterTypes;

namespace Printers.Printers.Winspu
{
    public class Winspu : EscPosPrinter
    {
        public Winspu(string port)
            : base(port, PrinterType.WINSPU)
        {
        }
    }
}

namespace Printers.Printers.Seika
{
    public class Seika : EscPosPrinter
    {
        public Seika(string port)
            : base(port, PrinterType.Seika)
        {
        }
    }
}

namespace Printers.Printers.Custom
{
    public class Custom : EscPosPrinter
    {
        public Custom(string port)
            : base(port, PrinterType.Custom)
        {
        }
    }
}

namespace Printers.Printers.Swecoin
{
    public class Swecoin : EscPosPrinter
    {
        public Swecoin(string port)
            : base(port, PrinterType.Swecoin)
        {
        }
    }
}

namespace Printers.Printers.Epson
{
    public class Epson : EscPosPrinter
    {
        public Epson(string port)
            : base(port, PrinterType.Epson)
        {
        }
    }
}

namespace Printers.Printers.Citizen
{
    public class Citizen : EscPosPrinter
    {
        public Citizen(string port)
            : base(port, PrinterType.Citizen)
        {
        }
    }
}

namespace Printers.Printers.Star
{
    public class Star : EscPosPrinter
    {
        public Star(string port)
            : base(port, PrinterType.Star)
        {
        }
    }
}

namespace Printers.Printers.Zebra
{
    public class Zebra : EscPosPrinter
    {
        public Zebra(string port)
            : base(port, PrinterType.Zebra)
        {
        }
    }
}

namespace Printers.Printers.Hwasung
{
    public class Hwasung : EscPosPrinter
    {
        public Hwasung(string port)
            : base(port, PrinterType.Hwasung)
        {
        }
    }
}

namespace Printers.Printers.Fujitsu
{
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
}

namespace Printers.Printers.Unisystem
{
    public class Unisystem : EscPosPrinter
    {
        public Unisystem(string port)
            : base(port, PrinterType.Unisystem)
        {
        }
    }
}
