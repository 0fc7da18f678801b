/*
 * Second phone-entry screen of a product order. The customer retypes the phone number, and
 * requisite validation starts only when it matches the number stored on the previous screen.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Controls.Panels;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Dispatcher.MessageBoxes;

namespace Dispatcher.Xaml.ProductOrder
{
    /// <summary>
    /// Логика взаимодействия для PhoneEnter.xaml
    /// </summary>
    public partial class PhoneEnter : PageWithAgreement
    {
        public PhoneEnter()
        {
            InitializeComponent();
        }
        void NextClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // tel_number is stored by ProductEnterClass.ExecuteNext before this page loads. On a
            // mismatch the page shows the validation error box and returns without starting
            // validation.
            if (UserVariables.ValueFor<string>("tel_number") != Phone.Text)
            {
                ValidationMessage = LanguageContext.Translate(1604); // Телефон не совпадает с вводом!
                UIDispatcher.ShowMessageBox(new ValidationErrorBox(), 60);
                return;
            }
            RequisitesValidator.BeginValidate(null);
        }
    }
}
