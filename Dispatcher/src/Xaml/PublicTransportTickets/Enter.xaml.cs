/*
 * Last input step of the public-transport ticket flow: it binds to the cached EnterVm and, on
 * Next, fixes the price to the ticket total plus commission, builds the display text and starts
 * validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;


namespace Dispatcher.Xaml.PublicTransportTickets
{
    /// <summary>
    /// Interaction logic for Enter.xaml
    /// </summary>
    public partial class Enter : PageWithAgreement
    {
        private EnterVm viewmodel;

        public Enter()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            DataContext = viewmodel = VariableCachedData.ModelFor<EnterVm>();
            
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            var service = ClientServiceManager.CurrentItem;
            service.IsFixedPrice = true;

            // Commission is computed on the total, e.g. a total of 100 with a commission of 5
            // gives 105 as the fixed cash amount.
            service.UserMoneyCash = viewmodel.TotalAmount + service.CommissionByPaySum(viewmodel.TotalAmount);

            var data = String.Empty;
            // With no phone, the text lists each nonzero count under translations 1611 and 1612,
            // e.g. only the first part for 2 regular and 0 discounted tickets; a phone number
            // replaces the counts entirely.
            if (Phone.IsEmpty)
            {
                if (viewmodel.StandartCount > 0)
                {
                    data += (String.Format("{0}: {1} шт. ", LanguageContext.Translate(1611),
                        viewmodel.StandartCount));
                }
                if (viewmodel.BenefitCount > 0)
                {
                    data+=(String.Format("{0}: {1} шт.", LanguageContext.Translate(1612),
                        viewmodel.BenefitCount));
                }
            }
            else {
                data = Phone.Text;
            }
            ClientService.DisplayData = data;
            RequisitesValidator.BeginValidate(null);
        }
    }
}
