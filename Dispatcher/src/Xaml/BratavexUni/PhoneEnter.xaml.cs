/*
 * The phone number entry page of the ticket flow. Through its base class's validation completion
 * override, it moves on to the "BratavexTickets/Summary" page once validation finishes.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using log4net;
using Garvifen.Common;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Interaction logic for PhoneEnter.xaml
    /// </summary>
    public partial class PhoneEnter : PageWithAgreement
    {
        public PhoneEnter()
        {
            InitializeComponent();
        }

        protected override void ValidationComplete(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.LoadPage("BratavexTickets/Summary");
        }
    }
}
