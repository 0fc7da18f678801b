/*
 * Code-behind for a credentials page that shows a configured information image and a translated
 * description with the commission rate filled in. InitData runs once on construction and again on
 * every LanguageContext property change, so the text is translated again when the language
 * switches. Rejecting the dialog goes back to the start page.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using System;

namespace Dispatcher.Xaml.Zalvetia
{
    public partial class CredentialsEnterClass : PageWithAgreement
    {
        public CredentialsEnterClass()
        {
            this.InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
            this.LanguageContext.PropertyChanged += (sender, args) => this.InitData();
            this.InitData();
        }

        private void InitData()
        {
            try
            {
                string @string = ServiceParametersProvider.GetValue<string>("RequisitesInfoImage");
                if (!string.IsNullOrEmpty(@string))
                    this.RequisitesInfoImage.Source = ModuleContext.CachedImageRepository.GetBitmapImage(new Uri(@string));
                // This call sits in the same try block as the image load, so an image failure is
                // logged and the description is not refreshed.
                this.UpdateText();
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message, ex);
            }
        }

        private void UpdateText()
        {
            string text = string.Empty;
            try
            {
                text = this.LanguageContext.Translate(1468);
                // The commission is looked up for an amount of 10, and its rate is put into the
                // text as stored, without scaling.
                Commission requiredCommission = ClientServiceManager.CurrentItem.GetRequiredCommission(10M);
                decimal commissionRate = requiredCommission == null ? decimal.Zero : requiredCommission.CommissionRate.GetValueOrDefault(decimal.Zero);
                text = string.Format(text, commissionRate);
                this.DescriptionText.Text = text;
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message, ex);
                // After a failure the text shows whatever was reached before it: empty, the raw
                // translated template, or the finished text.
                this.DescriptionText.Text = text;
            }
        }

        protected override void DialogReject(object sender)
        {
            UIDispatcher.LoadStartPage();
        }
    }
}
