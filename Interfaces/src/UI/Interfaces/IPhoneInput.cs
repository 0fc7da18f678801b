/*
 * Phone number input contract adding settable Mask and Codes strings.
 */
using System.ComponentModel;
namespace Interfaces.UI.Interfaces
{
    public interface IPhoneInput : IBaseInput, INotifyPropertyChanged
    {
        string Mask { get; set; }
        string Codes { get; set; }
    }
}
