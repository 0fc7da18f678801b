/*
 * Text input filled one piece at a time by Add and cleared by ClearLast or ClearAll, with a
 * nullable character limit, highlight and keyboard type. It raises PropertyChanged.
 */
using System.ComponentModel;
using Garvifen.Common.BusinessObjects.Enums;

namespace Interfaces.UI.Interfaces
{
    public interface IBaseInput : INotifyPropertyChanged
    {
        void Add(string value);
        void ClearLast();
        void ClearAll();
        void SetHighlight(bool value);
        int? MaxChars { get; set; }
        string Text { get; set; }
        object Tag { get; set; }
        bool IsEmpty { get; }
        string Name { get; set; }
        bool IsComplete { get; }
        KeyboardType InputType { get; set; }
        void ShowKeyboard();
    }
}
