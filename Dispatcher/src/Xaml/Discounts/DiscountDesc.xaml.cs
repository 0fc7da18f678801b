/*
 * Shows the discount terms with an agreement checkbox, then moves on to phone entry. The checkbox
 * state is kept in the current item's chbx_agree variable, so it is restored when the customer
 * comes back from DiscountInfo. Next sets the display text. If the NeedEnterPhoneNumber parameter
 * is true, it opens the phone entry page. Otherwise it starts validation, and a successful
 * validation loads Discounts/PhoneNumber.
 */
using System;
using System.Linq;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.Discounts
{
    public partial class DiscountDescClass : Page
    {
        #region .ctor

        public DiscountDescClass()
        {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
            InitData();
        }

        #endregion

        private void InitData()
        {
            string rowText = string.Empty;
            Variable oldChbxAgree = ClientServiceManager.CurrentItem.Variables.FirstOrDefault(var => var.Name == "chbx_agree"); // получаем данные о нажатии чекбокса

            // The box is ticked only when the stored value's text is exactly "1". A missing
            // variable or "0" leaves it unticked.
            ChbxAgree.IsChecked = oldChbxAgree != null && oldChbxAgree.Value.ToString() == "1";
            
            try
            {
                rowText = LanguageContext.Translate(1300);
                // If SetFormattedText throws, the catch shows the translated text unformatted.
                DiscountDescr.SetFormattedText(rowText);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                DiscountDescr.Text = rowText;
            }
        }

        private void AgreementConditionsClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowTextMessageBox(1344, 60); // Условия использования скидки
        }

        private void ChbxAgreeClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so anything but true, including null, is stored as
            // "0".
            if (ChbxAgree.IsChecked == true)
            {
                Variables["chbx_agree"] = "1";
            }
            else
            {
                Variables["chbx_agree"] = "0";
            }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // Returns early when Next is disabled, so DisplayData is not set and nothing
            // navigates.
            if (!Next.IsEnabled)
            {
                return;
            }
            string displayText = global::Dispatcher.Context.ModuleContext.LanguageContext.Translate(1301);
            ClientService.DisplayData = displayText;
            // Defaults to false when the parameter is absent, so validation runs.
            if (ServiceParametersProvider.GetValue<bool>("NeedEnterPhoneNumber", false))
            {
                UIDispatcher.LoadPhoneEnterPage(null);
            }
            else
            {
                RequisitesValidator.BeginValidate();
            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("Discounts/DiscountInfo", false, false);
        }

        /// <summary>
        /// Reached only through the BeginValidate branch of NextClick.
        /// </summary>
        protected override void ValidationComplete(ValidationParam parameters)
        {
            UIDispatcher.LoadPage("Discounts/PhoneNumber", false, false);
        }
    }
}
