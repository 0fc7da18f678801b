/*
 * Printer settings whose changes bindings can observe: each setter stores the value and raises
 * PropertyChanged only when the value differs, and setters of values that feed derived properties
 * notify those names too. The class is set up for XmlSerializer, with [Serializable], public
 * read/write properties and [XmlIgnore] on the computed ones. Type holds a PrinterType name as
 * text. PrinterType and IsWindowsPrinter are derived from it, and through them so are the Name and
 * Port getters, so Name is readable only for a Windows printer and Port only for any other
 * printer.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Garvifen.Common.BusinessObjects.Printers
{
    [Serializable]
    public class PrinterTypeSettings : INotifyPropertyChanged
    {
        private bool useCommands;
        private bool cutAfterPrint;
        private bool printAsImage;
        private int? topPadding;
        private int? bottomPadding;

        public string LastUsedPrinter
        {
            get { return lastUsedPrinter; }
            set
            {
                // Each setter compares with != first, so assigning the same value raises no event.
                if (lastUsedPrinter != value)
                {
                    lastUsedPrinter = value;
                    NotifyPropertyChanged("LastUsedPrinter");
                }
            }
        }

        public string LastUsedPort
        {
            get { return lastUsedPort; }
            set
            {
                if (lastUsedPort != value)
                {
                    lastUsedPort = value;
                    NotifyPropertyChanged("LastUsedPort");
                }
            }
        }

        /// <summary>
        /// Тип принтера (WindowsPrinter, ChequePrinter ...)
        /// </summary>
		public string Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    // A change of Type also changes the parsed PrinterType and IsWindowsPrinter,
                    // so their names are raised as well.
                    NotifyPropertyChanged("Type");
                    NotifyPropertyChanged("PrinterType");
                    NotifyPropertyChanged("IsWindowsPrinter");
                }
            }
        }
        /// <summary>
        /// Имя принтера (Windows printer)
        /// </summary>
		public string Name
        {
            get
            {
                // The getter hides the stored name unless Type parses to WindowsPrinter. The field
                // keeps its value either way, and XmlSerializer, which reads through the getter,
                // writes Name only for Windows printers.
                if (IsWindowsPrinter)
                {
                    return name;
                }
                return null;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Порт принтера
        /// </summary>
		public string Port
        {
            get
            {
                // The mirror of Name: the port is returned only when the printer is not a Windows
                // printer, which includes an empty Type (Unknown).
                if (!IsWindowsPrinter)
                {
                    return port;
                }
                return null;
            }
            set
            {
                if (port != value)
                {
                    port = value;
                    NotifyPropertyChanged("Port");
                    // PortName is derived from Port, so its name is raised too.
                    NotifyPropertyChanged("PortName");
                }
            }
        }
        /// <summary>
        /// Использовать коммандный интерфейс
        /// </summary>
        public bool UseCommands
        {
            get  {  return useCommands;  }
            set
            {
                if (useCommands != value)
                {
                    useCommands = value;
                    NotifyPropertyChanged("UseCommands");
                }
            }
        }
        /// <summary>
        /// Отрезать после печати
        /// </summary>
		public bool CutAfterPrint
        {
            get  {  return cutAfterPrint;  }
            set
            {
                if (cutAfterPrint != value)
                {
                    cutAfterPrint = value;
                    NotifyPropertyChanged("CutAfterPrint");
                }
            }
        }

        public bool PrintAsImage
        {
            get { return printAsImage; }
            set
            {
                if (printAsImage != value)
                {
                    printAsImage = value;
                    NotifyPropertyChanged("PrintAsImage");
                }
            }
        }

        /// <summary>
        /// Кодировка символов
        /// </summary>
		public string Encoding
        {
            get  {  return encoding;  }
            set
            {
                if (encoding != value)
                {
                    encoding = value;
                    NotifyPropertyChanged("Encoding");
                }
            }
        }
        /// <summary>
        /// Проверка статуса
        /// </summary>
        public bool CheckStatus
        {
            get { return checkStatus; }
            set
            {
                if (checkStatus != value)
                {
                    checkStatus = value;
                    NotifyPropertyChanged("CheckStatus");
                }
            }
        }

        /// <summary>
        /// Размер символов
        /// </summary>
        public int CharSize
        {
            get { return _charSize; }
            set
            {
                if (_charSize != value)
                {
                    _charSize = value;
                    NotifyPropertyChanged("CharSize");
                }
            }
        }

        [XmlIgnore]
        public bool IsWindowsPrinter
        {
            // Parses Type on every call; an unrecognized Type makes it throw, and with it the Name
            // and Port getters.
            get { return PrinterType == PrinterType.WindowsPrinter; }
        }

        [XmlIgnore]
        public PrinterType PrinterType
        {
            get
            {
                PrinterType val = PrinterType.Unknown;
                if (!string.IsNullOrEmpty(Type))
                {
                    // Enum.Parse is case-sensitive here, throws ArgumentException for a name that
                    // is not in PrinterType, and also accepts a numeric string. An empty or null
                    // Type gives Unknown.
                    val = (PrinterType)Enum.Parse(typeof(PrinterType), Type);
                }
                return val;
            }
        }

        [XmlIgnore]
        public PrinterType LastUsedPrinterType
        {
            get
            {
                PrinterType val = PrinterType.Unknown;
                if (!string.IsNullOrEmpty(LastUsedPrinter))
                {
                    // Parses LastUsedPrinter the same way, so that property must hold a
                    // PrinterType name or be empty.
                    val = (PrinterType)Enum.Parse(typeof(PrinterType), LastUsedPrinter);
                }
                return val;
            }
        }

        [XmlIgnore]
        public string PortName
        {
            get { return GetPortName(Port); }
        }

        [XmlIgnore]
        public string LastUsedPortName
        {
            get { return GetPortName(LastUsedPort); }
        }

        /// <summary>
        /// Returns null for null, empty or exactly "Auto", and otherwise the name with every colon
        /// removed, so "COM1:" gives "COM1".
        /// </summary>
        private string GetPortName(string portName)
        {
            if (!string.IsNullOrEmpty(portName))
            {
                if (!portName.Equals("Auto"))
                {
                    return portName.Replace(":", "");
                }
            }
            return null;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string nameValue)
        {
            // Raises the event only when a handler is attached; setters call this after assigning,
            // so handlers see the new value.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameValue));
            }
        }

        #endregion

        /// <summary>
        /// Strings start empty rather than null, so the change checks compare against empty and
        /// Type parses to Unknown until it is set.
        /// </summary>
        private string lastUsedPrinter = string.Empty;
        private string lastUsedPort = string.Empty;
        private string type = string.Empty;
        private string name = string.Empty;
        private string port = string.Empty;
        private string encoding = string.Empty;
        /// <summary>
        /// Status checks default to on and the character size to 12; XmlSerializer runs the
        /// constructor, so these defaults remain when the XML lacks the element.
        /// </summary>
        private bool checkStatus = true;//по умолчанию провека ошибок включена
        private int _charSize = 12;
    }
}
