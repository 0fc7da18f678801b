/*
 * First data-entry screen of a product order, where the customer enters a ticket number and a
 * phone number. A lazily created relay command drives the Next button. It is enabled only when
 * both inputs are complete and the agreement is ticked. On Next, both values are saved as user
 * variables and PhoneEnter opens, which compares the retyped phone against them. Back returns to
 * ProductInfo.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.ProductOrder
{
    /// <summary>
    /// Логика взаимодействия для ProductEnter.xaml
    /// </summary>
    public partial class ProductEnterClass : PageWithAgreement
    {
        /// <summary>
        /// Created on the first read of NextCommand and reused afterwards, so the binding always
        /// sees the same command instance.
        /// </summary>
        private ICommand _nextCommand;

        public ProductEnterClass()
        {
            InitializeComponent();
        }

        void BackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("ProductOrder/ProductInfo");
        }
        /// <summary>
        /// Команда по переходу на следующую страницу
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                    _nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
                return _nextCommand;
            }
        }

        /// <summary>
        /// Next stays disabled until the ticket box reports complete, the phone input passes its
        /// completeness check and the agreement panel is agreed.
        /// </summary>
        bool CanExecuteNext(object o)
        {
            return TbxTicketNumber.IsComplete && Phone.CheckIsComplete() && Agreement.IsAgreed;
        }

        void ExecuteNext(object o)
        {
            UserVariables["acc_number"] = TbxTicketNumber.Text;
            // PhoneEnter reads this value back to check the second entry of the phone number.
            UserVariables["tel_number"] = Phone.Text;
            UIDispatcher.LoadPage("ProductOrder/PhoneEnter");
        }
        /// <summary>
        /// Confirming the dialog goes to the summary or payment page instead of the next entry
        /// page.
        /// </summary>
        protected override void DialogOK(Object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
