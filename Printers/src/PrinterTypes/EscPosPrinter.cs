/*
 * A receipt printer that speaks ESC/POS (PrinterCommands) over its port; the brand classes the
 * factories construct are thin classes over it. The port is LPTn (LPTPrinter), COMn or a file
 * path that stands in for the device (StreamPort); with no port there is nothing to open. Before
 * each text the current FontSettings go out as commands, then the text in DefaultEncoding (code
 * page 1251, which holds the Ukrainian letters, selected by Init). With PrinterTextAsImage the
 * text is drawn and sent as a raster image. The state is online from Open to Close; the printer
 * reports no status of its own.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Garvifen.Common.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace Printers.PrinterTypes
{
    public class EscPosPrinter : IPrinter
    {
        /// <summary>
        /// Ширина печати в точках (72 мм при 203 dpi)
        /// </summary>
        private const int PrintWidth = 512;

        private static readonly byte[] GS_k_fn = { 0x1D, 0x28, 0x6B };
        private static readonly byte[] GS_v_0 = { 0x1D, 0x76, 0x30, 0x00 };

        protected IPrinterPort Port;

        public EscPosPrinter(string port, PrinterType printerType)
        {
            PortName = port;
            Name = printerType.ToString();
            ManufacturerName = Name;
            ModelName = Name;
            SerialNumber = String.Empty;
            FirmwareVersion = String.Empty;
            DefaultEncoding = Encoding.GetEncoding(1251);
            FontSettings = new FontSettings();
        }

        #region IPrinterInfo

        public string Name { get; protected set; }
        public string FirmwareVersion { get; protected set; }
        public string ManufacturerName { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string ModelName { get; protected set; }

        #endregion

        #region IPrinterState, IPrinterEvents

        public PrinterState PrinterState { get; private set; }
        public ErrorType ErrorType { get; private set; }
        public PaperSensorState PaperSensorState { get; private set; }
        public CoverState CoverState { get; private set; }

        public string PrinterStateDesc
        {
            get { return PrinterState.ToString(); }
        }

        public string ErrorTypeDescription
        {
            get { return ErrorType.ToString(); }
        }

        public bool CheckStatus { get; set; }
        public bool CallPrinterStateChangedEvent { get; set; }

        public event EventHandler PrinterStateChanged;
        public event EventHandler CoverStateChanged;
        public event EventHandler PaperSensorStateChanged;
        public event EventHandler PaperFeed;
        public event EventHandler Error;

        public void RefreshPrinterState(PrinterState state)
        {
            PrinterState = state;
            Raise(PrinterStateChanged);
        }

        /// <summary>
        /// Raises the events of the states that need attention; the state change only when
        /// CallPrinterStateChangedEvent is set.
        /// </summary>
        public void CallEvents()
        {
            if (CallPrinterStateChangedEvent)
                Raise(PrinterStateChanged);
            if (CoverState == CoverState.CoverStateOpen)
                Raise(CoverStateChanged);
            if (PaperSensorState != PaperSensorState.PaperSensorStateNormal)
                Raise(PaperSensorStateChanged);
            if (ErrorType != ErrorType.ErrorTypeIndefinite)
                Raise(Error);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region IPrinterFont, INativePrinter

        public Encoding DefaultEncoding { get; set; }
        public FontSettings FontSettings { get; set; }
        public int TopPadding { get; set; }
        public int BottomPadding { get; set; }
        public string PortName { get; set; }
        public bool CuttAfterPrint { get; set; }
        public bool PrinterTextAsImage { get; set; }

        public bool IsOpen
        {
            get { return Port != null && Port.IsOpen; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Открывает порт принтера; PrinterException, если устройства на порту нет
        /// </summary>
        public virtual void Open()
        {
            Close();
            try
            {
                Port = CreatePort();
                if (Port == null || !Port.OpenPort())
                    throw new PrinterException(StatusCode.StatusNotFound);
            }
            catch (PrinterException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new PrinterException(StatusCode.StatusOpenError, exception);
            }
            PrinterState = PrinterState.PrinterStateOnline;
        }

        protected virtual IPrinterPort CreatePort()
        {
            if (String.IsNullOrEmpty(PortName))
                return null;
            if (Regex.IsMatch(PortName, "^LPT\\d+$", RegexOptions.IgnoreCase))
                return new LPTPrinter { PortName = PortName };
            return new StreamPort(PortName);
        }

        public virtual void Close()
        {
            if (Port != null)
                Port.Dispose();
            Port = null;
            PrinterState = PrinterState.PrinterStateOffline;
        }

        /// <summary>
        /// ESC @ and the code page of DefaultEncoding: ESC t 17 for PC866, which a Windows printer's
        /// Encoding setting may name, ESC t 46 for WPC1251
        /// </summary>
        public void Init()
        {
            Command(PrinterCommands.ESC_AND);
            Command(PrinterCommands.ESC_t_n, DefaultEncoding.CodePage == 866 ? (byte)17 : (byte)46);
        }

        /// <summary>
        /// True when the device answers the model query (GS I 1)
        /// </summary>
        public bool Identify()
        {
            Command(PrinterCommands.GS_I_n, 1);
            return IsOpen && Port.ReadResponse(new byte[1], 0, 1) > 0;
        }

        public void PrintText(string text, bool lineFeed = false)
        {
            if (PrinterTextAsImage)
            {
                using (var image = DrawText(text))
                    PrintImage(image);
            }
            else
            {
                SendFontSettings();
                Text(DefaultEncoding.GetBytes(text.Replace("\r\n", "\n")));
            }
            if (lineFeed)
                Text(PrinterCommands.LF);
        }

        public virtual void FullCuttingPaper()
        {
            Command(PrinterCommands.GS_V_m_n);
        }

        /// <summary>
        /// Ends a receipt: the printer's modes go back to their defaults, and the paper is cut when
        /// CuttAfterPrint is set.
        /// </summary>
        public virtual void ResetPrintParams()
        {
            Init();
            if (CuttAfterPrint)
                FullCuttingPaper();
        }

        /// <summary>
        /// CODE128 (GS k 73), 80 dots high, digits printed below
        /// </summary>
        public void PrintBarcode(string text)
        {
            var data = Encoding.ASCII.GetBytes("{B" + text);
            Command(PrinterCommands.ESC_a, (byte)FontSettings.AlignType);
            Command(PrinterCommands.GS_h, 80);
            Command(PrinterCommands.GS_w, 2);
            Command(PrinterCommands.GS_H, 2);
            Command(PrinterCommands.GS_k_m_n, new byte[] { 73, (byte)data.Length }.Concat(data).ToArray());
            Text(PrinterCommands.LF);
        }

        /// <summary>
        /// QR code, model 2, module of 6 dots, error correction M: stored with GS ( k 49 80 and
        /// printed with GS ( k 49 81
        /// </summary>
        public void PrintQrCode(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            Command(PrinterCommands.ESC_a, (byte)FontSettings.AlignType);
            Command(GS_k_fn, 4, 0, 49, 65, 50, 0);
            Command(GS_k_fn, 3, 0, 49, 67, 6);
            Command(GS_k_fn, 3, 0, 49, 69, 49);
            Command(GS_k_fn, new byte[] { (byte)((data.Length + 3) % 256), (byte)((data.Length + 3) / 256), 49, 80, 48 }.Concat(data).ToArray());
            Command(GS_k_fn, 3, 0, 49, 81, 48);
            Text(PrinterCommands.LF);
        }

        /// <summary>
        /// Raster image (GS v 0), one bit a dot, a dot printed where the pixel is dark
        /// </summary>
        public void PrintImage(Bitmap image)
        {
            var rowBytes = (image.Width + 7) / 8;
            var data = new byte[4 + rowBytes * image.Height];
            data[0] = (byte)(rowBytes % 256);
            data[1] = (byte)(rowBytes / 256);
            data[2] = (byte)(image.Height % 256);
            data[3] = (byte)(image.Height / 256);
            for (var y = 0; y < image.Height; y++)
                for (var x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                        data[4 + y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
            Command(GS_v_0, data);
        }

        /// <summary>
        /// Font (ESC !, with bold and underline), italic (ESC 4), alignment (ESC a), character
        /// spacing (ESC SP) and size (GS !, one step for every 12 points)
        /// </summary>
        private void SendFontSettings()
        {
            var font = FontSettings;
            Command(PrinterCommands.ESC_mode, (byte)((font.Font & 1) | (font.Bold ? 0x08 : 0) | (font.Underline ? 0x80 : 0)));
            Command(PrinterCommands.ESC_4_n, (byte)(font.Italic ? 1 : 0));
            Command(PrinterCommands.ESC_a, (byte)font.AlignType);
            Command(PrinterCommands.ESC_SP, (byte)Math.Max(0, Math.Min(255, font.CharSpacing)));
            var size = Math.Max(0, Math.Min(7, font.CharSize / 12 - 1));
            Command(PrinterCommands.GS_c_s, (byte)(size << 4 | size));
        }

        private Bitmap DrawText(string text)
        {
            using (var font = FontSettings.GetFont(FontSettings))
            using (var format = FontSettings.GetStringFormat(FontSettings))
            {
                SizeF size;
                using (var measure = new Bitmap(1, 1))
                using (var graphics = Graphics.FromImage(measure))
                    size = graphics.MeasureString(text, font, PrintWidth, format);
                var image = new Bitmap(PrintWidth, Math.Max(1, (int)Math.Ceiling(size.Height)));
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawString(text, font, Brushes.Black, new RectangleF(0, 0, PrintWidth, image.Height), format);
                }
                return image;
            }
        }

        /// <summary>
        /// Sends a printer command with its parameter bytes
        /// </summary>
        protected virtual void Command(byte[] command, params byte[] data)
        {
            Text(command.Concat(data).ToArray());
        }

        /// <summary>
        /// Sends bytes to the port as they are
        /// </summary>
        protected virtual void Text(byte[] bytes)
        {
            if (!IsOpen)
                throw new PrinterException(StatusCode.StatusWriteError);
            Port.SendCommand(bytes);
        }

        #endregion
    }
}
