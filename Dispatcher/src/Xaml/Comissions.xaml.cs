/*
 * Splits the amount entered on the page into what reaches the service and the commission taken by
 * the current client service item. It then checks the paid part against the service's minimum and
 * maximum. Setting TotalSum raises change notifications for all three amounts and recomputes the
 * localized error text. A language change also re-translates that text while the page is loaded.
 */
using System;
using System.ComponentModel;
using Dispatcher.Controls;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Interaction logic for Comissions.xaml
    /// </summary>
    public partial class Comissions : Page
    {
        private decimal totalSum;
        private string errorText;

        public Comissions()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            // The handler is attached on load and removed on unload, so a page that is shown
            // several times never holds more than one subscription.
            LanguageContext.PropertyChanged += LanguageContext_PropertyChanged;
            base.OnPageLoaded();
        }

        protected override void OnPageUnloaded()
        {
            LanguageContext.PropertyChanged -= LanguageContext_PropertyChanged;
            base.OnPageUnloaded();
        }

        private void LanguageContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LanguageContext.BindablePath)
            {
                UpdateErrorState();
            }
        }

        /// <summary>
        /// The total minus the commission, for example 100 minus a 2 commission gives 98. This is
        /// the amount checked against the limits.
        /// </summary>
        public decimal PaySum
        {
            get
            {
                return TotalSum - ComissionSum;
            }
        }

        public decimal ComissionSum
        {
            get
            {
                return ClientServiceManager.CurrentItem.CommissionByPaySum(TotalSum);
            }
        }

        public decimal TotalSum
        {
            get { return totalSum; }
            set
            {
                totalSum = value;
                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            NotifyPropertyChanged("PaySum");
            NotifyPropertyChanged("ComissionSum");
            NotifyPropertyChanged("TotalSum");

            UpdateErrorState();
        }

        /// <summary>
        /// The maximum is checked first, so at most one message is produced. Any exception, for
        /// example with no current item, is logged and leaves the text empty, which shows no error.
        /// The message number is formatted with the limit value in the current language.
        /// </summary>
        private void UpdateErrorState()
        {
            string error = string.Empty;

            try
            {
                var si = ClientServiceManager.CurrentItem.Service;
                var lang = Context.ModuleContext.LanguageContext;
                if (si.Service.PayMax != null && PaySum > si.Service.PayMax.Value)
                {
                    error = String.Format(lang.Translate(381),
                                         si.Service.PayMax.Value);
                }
                else if (si.Service.PayMin != null && PaySum < si.Service.PayMin.Value)
                {
                    error = String.Format(lang.Translate(380),
                                         si.Service.PayMin.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            ErrorText = error;
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                if (errorText == value) return;
                errorText = value;
                // Raised only when the text actually changes, so re-checking an unchanged amount
                // causes no notification.
                NotifyPropertyChanged("ErrorText");
            }
        }
    }

}
