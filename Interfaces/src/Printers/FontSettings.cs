/*
 * Describes how receipt text is to be styled: size, weight, alignment, spacing and effects such as
 * rotation, inversion and smoothing, along with slots for the printer command bytes of each. Each
 * styled property stores its value and then raises its own change event, so a listener can resend
 * the matching printer command whenever a setting moves. The static helpers turn the same settings
 * into System.Drawing Font and StringFormat objects for drawing text as graphics.
 */
using System;
using System.Drawing;
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    public class FontSettings
    {

        #region private fields
        /// <summary>
        /// Backing fields for the event-raising properties. Assigning a field directly skips its
        /// event.
        /// </summary>
        private int _charSize;
        private int _font;
        private AlignType _alignType;
        private bool _smoothing;
        private bool _inverting;
        private bool _rotation;
        private int _charSpacing;
        private bool _underline;
        private bool _italic;
        private bool _bold;
        private byte _characterCode;
        private byte[] _charSet;
        #endregion

        #region events
        /// <summary>
        /// One event per styled property, raised after every assignment, even when the new value
        /// equals the old one.
        /// </summary>
        public event EventHandler CharSizeChanged;
        public event EventHandler BoldChanged;
        public event EventHandler ItalicChanged;
        public event EventHandler UnderlineChanged;
        public event EventHandler CharSpacingChanged;
        public event EventHandler AlignTypeChanged;
        public event EventHandler FontChanged;
        public event EventHandler RotationChanged;
        public event EventHandler InvertingChanged;
        public event EventHandler SmoothingChanged;
        public event EventHandler CharacterCodeChanged;
        public event EventHandler CharSetChanged;
        #endregion

        #region constructor

        /// <summary>
        /// Assigns defaults through the properties, so each assignment raises its event, though no
        /// handler can be attached yet on a new instance. CharacterCode, CharSet, QrCode and all
        /// command arrays keep their type defaults of zero, null and false.
        /// </summary>
        public FontSettings()
        {
            //Default values
            CharSize = 12;
            Barcode = false;
            Bold = false;
            Italic = false;
            Underline = false;
            CharSpacing = 0;
            AlignType = AlignType.AlignTypeLeft;
            Font = 0;
            Rotation = false;
            Inverting = false;
            Smoothing = false;
        }

        #endregion

        #region private event handlers

        /// <summary>
        /// Each On helper checks for subscribers before invoking them with EventArgs.Empty. The
        /// null check avoids a NullReferenceException when no one listens.
        /// </summary>
        private void OnCharSizeChanged()
        {
            if (CharSizeChanged != null)
                CharSizeChanged(this, EventArgs.Empty);
        }

        private void OnBoldChanged()
        {
            if (BoldChanged != null)
                BoldChanged(this, EventArgs.Empty);
        }

        private void OnItalicChanged()
        {
            if (ItalicChanged != null)
                ItalicChanged(this, EventArgs.Empty);
        }

        private void OnUnderlineChanged()
        {
            if (UnderlineChanged != null)
                UnderlineChanged(this, EventArgs.Empty);
        }

        private void OnCharSpacingChanged()
        {
            if (CharSpacingChanged != null)
                CharSpacingChanged(this, EventArgs.Empty);
        }

        private void OnAlignTypeChanged()
        {
            if (AlignTypeChanged != null)
                AlignTypeChanged(this, EventArgs.Empty);
        }

        private void OnFontChanged()
        {
            if (FontChanged != null)
                FontChanged(this, EventArgs.Empty);
        }

        private void OnRotationChanged()
        {
            if (RotationChanged != null)
                RotationChanged(this, EventArgs.Empty);
        }

        private void OnInvertingChanged()
        {
            if (InvertingChanged != null)
                InvertingChanged(this, EventArgs.Empty);
        }

        private void OnSmoothingChanged()
        {
            if (SmoothingChanged != null)
                SmoothingChanged(this, EventArgs.Empty);
        }

        private void OnCharacterCodeChanged()
        {
            if (CharacterCodeChanged != null)
                CharacterCodeChanged(this, EventArgs.Empty);
        }

        private void OnCharSetChanged()
        {
            if (CharSetChanged != null)
                CharSetChanged(this, EventArgs.Empty);
        }

        #endregion

        #region ESC/POS кодовые страницы

        /// <summary>
        /// Command bytes for each setting, set and read by printer code. Nothing in this class
        /// fills them or keeps them in step with the matching value properties.
        /// </summary>
        public byte[] CharSizeCommand { get; set; }

        public byte[] FontCommand { get; set; }

        public byte[] AlignTypeCommand { get; set; }

        public byte[] SmoothingCommand { get; set; }

        public byte[] InvertingCommand { get; set; }

        public byte[] RotationCommand { get; set; }

        public byte[] CharSpacingCommand { get; set; }

        public byte[] UnderlineCommand { get; set; }

        public byte[] ItalicCommand { get; set; }

        public byte[] BoldCommand { get; set; }

        public byte[] CharacterCodeCommand { get; set; }

        public byte[] CharSetCommand { get; set; }

        #endregion

        /// <summary>
        /// QrCode and Barcode are plain flags with no change events. Of the two, the constructor
        /// sets only Barcode, to false.
        /// </summary>
        public bool QrCode { get; set; }

        public bool Barcode { get; set; }

        /// <summary>
        /// Used as the size in points when GetFont builds a drawing font. The default is 12.
        /// </summary>
        public int CharSize
        {
            get { return _charSize; }
            set
            {
                _charSize = value;
                OnCharSizeChanged();
            }
        }

        public bool Bold
        {
            get { return _bold; }
            set
            {
                _bold = value;
                OnBoldChanged();
            }
        }

        public bool Italic
        {
            get { return _italic; }
            set
            {
                _italic = value;
                OnItalicChanged();
            }
        }

        public bool Underline
        {
            get { return _underline; }
            set
            {
                _underline = value;
                OnUnderlineChanged();
            }
        }

        public int CharSpacing
        {
            get { return _charSpacing; }
            set
            {
                _charSpacing = value;
                OnCharSpacingChanged();
            }
        }

        public AlignType AlignType
        {
            get { return _alignType; }
            set
            {
                _alignType = value;
                OnAlignTypeChanged();
            }
        }

        /// <summary>
        /// Stored and announced only. GetFont always uses Arial and never reads this value.
        /// </summary>
        public int Font
        {
            get { return _font; }
            set
            {
                _font = value;
                OnFontChanged();
            }
        }

        /// <summary>
        /// Rotation, Inverting, Smoothing and CharSpacing are read by neither GetFont nor
        /// GetStringFormat; only listeners and command bytes act on them.
        /// </summary>
        public bool Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                OnRotationChanged();
            }
        }

        public bool Inverting
        {
            get { return _inverting; }
            set
            {
                _inverting = value;
                OnInvertingChanged();
            }
        }

        public bool Smoothing
        {
            get { return _smoothing; }
            set
            {
                _smoothing = value;
                OnSmoothingChanged();
            }
        }

        public byte CharacterCode
        {
            get { return _characterCode; }
            set
            {
                _characterCode = value;
                OnCharacterCodeChanged();
            }
        }

        /// <summary>
        /// Keeps the array reference as given. A later change to the array's elements raises no
        /// event.
        /// </summary>
        public byte[] CharSet
        {
            get { return _charSet; }
            set
            {
                _charSet = value;
                OnCharSetChanged();
            }
        }

        #region static methods

        /// <summary>
        /// Builds an Arial font at CharSize points, then adds each requested style among Bold,
        /// Underline and Italic, or keeps Regular when none is set. Example: with Bold and Underline
        /// both true, the result is bold and underlined. Each style step creates a new Font from the last.
        /// The caller owns the returned Font, a GDI+ object that needs disposing.
        /// </summary>
        public static Font GetFont(FontSettings fontSettings)
        {
            // A CharSize of zero or less makes the Font constructor throw ArgumentException.
            var font = new Font("Arial", fontSettings.CharSize, GraphicsUnit.Point);
            if (fontSettings.Bold)
            {
                font = new Font(font, font.Style | FontStyle.Bold);
            }
            if (fontSettings.Underline)
            {
                font = new Font(font, font.Style | FontStyle.Underline);
            }
            if (fontSettings.Italic)
            {
                font = new Font(font, font.Style | FontStyle.Italic);
            }
            else
            {
                font = new Font(font, font.Style | FontStyle.Regular);
            }

            return font;
        }

        /// <summary>
        /// Returns a new StringFormat with word trimming and an alignment mapped from AlignType:
        /// center to Center, right to Far, left to Near. Any other AlignType value matches no case
        /// and keeps StringFormat's default alignment, Near.
        /// </summary>
        public static StringFormat GetStringFormat(FontSettings fontSettings)
        {
            var sFormat = new StringFormat() {Trimming = StringTrimming.Word};
            
            switch (fontSettings.AlignType)
            {
                case AlignType.AlignTypeCenter:
                    sFormat.Alignment = StringAlignment.Center;
                    break;
                case AlignType.AlignTypeRight:
                    sFormat.Alignment = StringAlignment.Far;
                    break;
                case AlignType.AlignTypeLeft:
                    sFormat.Alignment = StringAlignment.Near;
                    break;
            }

            return sFormat;
        }

        #endregion

        public void Reset()
        {
            
        }
    }
}
