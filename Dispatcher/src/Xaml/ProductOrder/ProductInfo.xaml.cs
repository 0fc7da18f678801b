/*
 * Intro screen of a product order that shows an explanatory text with the current service's
 * maximum payment inserted into it. InitData builds the text at construction. It is rebuilt
 * whenever the language context raises PropertyChanged, so a language switch re-renders it. Next
 * opens ProductEnter, and Back leaves the service.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using System.Windows.Controls;

namespace Dispatcher.Xaml.ProductOrder
{
    /// <summary>
    /// Логика взаимодействия для ProductInfo.xaml
    /// </summary>
    public partial class ProductInfoClass : Controls.Page
    {
        public ProductInfoClass()
        {
            InitializeComponent();
            LanguageContext.PropertyChanged += LanguageContext_PropertyChanged;
            InitData();
        }

        void LanguageContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InitData();
        }

        void InitData()
        {
            string voucherText = string.Empty;
            try
            {
                voucherText = LanguageContext.Translate(1300); // Пояснительный текст

                var service = ClientServiceManager.CurrentItem.Service;
                // The translated text is a format string whose {0} receives PayMax formatted as
                // N2, or 0 when PayMax is null. For example, 1500 becomes "1,500.00" under an
                // en-US culture.
                voucherText = string.Format(voucherText, service.Service.PayMax.GetValueOrDefault().ToString("N2"));

                VoucherDescr.SetFormattedText(voucherText);
            }
            catch (Exception ex)
            {
                // If the service lookup or formatting throws, the error is logged and the
                // translated text is shown as-is. If translation itself failed, the text is empty.
                Logger.Error(ex.Message, ex);
                VoucherDescr.Text = voucherText;
            }
        }

        void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ReturnFromService();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("ProductOrder/ProductEnter");
        }
    }
}
