/*
 * Receipt printer section of the kiosk settings. Printers lists the configured printers in order;
 * the first entry is the default printer and the second one the second printer.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Garvifen.Common.BusinessObjects.Printers;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class PrintersSettings
    {
        /// <summary>
        /// Starts empty: XmlSerializer adds the saved printers to the list it finds here.
        /// </summary>
        private ObservableCollection<PrinterTypeSettings> printers = new ObservableCollection<PrinterTypeSettings>();

        public bool WorkWithoutPrinter { get; set; }
        public bool UsePrinterManager { get; set; }
        public bool PrintMultipleEncashmentChecks { get; set; }
        public int EncashCheckCount { get; set; }
        public bool EncashmentCheckPrintAsImage { get; set; }

        public ObservableCollection<PrinterTypeSettings> Printers
        {
            get { return printers; }
            set { printers = value; }
        }

        /// <summary>
        /// The first entry of Printers. A kiosk with no entry gets an empty one, with which the
        /// printer search detects the printer by itself.
        /// </summary>
        [XmlIgnore]
        public PrinterTypeSettings DefaultPrinter
        {
            get
            {
                if (printers.Count == 0)
                    printers.Add(new PrinterTypeSettings());

                return printers[0];
            }
            set
            {
                if (printers.Count == 0)
                    printers.Add(value);
                else
                    printers[0] = value;
            }
        }

        public PrinterTypeSettings this[int index]
        {
            get { return printers[index]; }
            set { printers[index] = value; }
        }
    }
}
