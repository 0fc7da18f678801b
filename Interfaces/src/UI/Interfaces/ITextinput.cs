/*
 * Masked text input contract: settable masks and pattern, read-only unmasked text, key and
 * culture, with change notifications.
 */
using System.ComponentModel;
using System.Globalization;

namespace Interfaces.UI.Interfaces
{
    public interface ITextInput : IBaseInput, INotifyPropertyChanged
    {
        string FullMask { get; set; }

        string CompleteMask { get; set; }

        string ProcessMask { get; set; }

        string DisplayPattern { get; set; }

        bool AutoShift { get; set; }

        string UnmaskedText { get; }

        string PublicKeyToCrypt { get; }

        CultureInfo Culture { get; }
    }
}
