/*
 * Shows a discount description, a product image and a countdown to the offer's expiry. InitData
 * reads the description text, the ExpirationDate and the ProductImage service parameters. If the
 * date parses, it starts a one-second DispatcherTimer, and each tick rewrites RemainsInfo from
 * ExpirationDateText. The timer is stopped when the page unloads. Back returns from the service,
 * and Next goes to the DiscountDesc page.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Discounts
{
    public partial class DiscountInfoClass : Page
    {
        private readonly System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        private DateTime? expirationDate;
        /// <summary>
        /// Returns empty text when no date was parsed. Otherwise it formats the time left as days,
        /// translated text 1406, then hh:mm:ss. For example, 1 day 2 h 3 min 4 s left gives "1" +
        /// text + spaces + "02:03:04". After expiry the difference is negative, so each part prints
        /// with a minus sign.
        /// </summary>
        private string ExpirationDateText
        {
            get
            {
                if (!expirationDate.HasValue)
                {
                    return string.Empty;
                }

                // Uses local time, matching DateTime.TryParse, which also reads the date as local.
                DateTime now = DateTime.Now;
                TimeSpan difference = expirationDate.Value - now;
                string daysText = ModuleContext.LanguageContext.Translate(1406);

                return string.Format("{0}{1}      {2:00}:{3:00}:{4:00}",
                                     difference.Days, daysText,
                                     difference.Hours, difference.Minutes, difference.Seconds);
            }
        }

        #region .ctor

        public DiscountInfoClass()
        {
            InitializeComponent();
            InitData();
            // Stopping the timer on Unloaded ends the ticks once the page leaves the visual tree.
            Unloaded += DiscountPageUnloaded;
        }

        #endregion

        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ReturnFromService();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("Discounts/DiscountDesc", false, false);
        }

        private void DiscountPageUnloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void InitData()
        {
            string rowText = string.Empty;

            try
            {
                rowText = ModuleContext.LanguageContext.Translate(1410);

                // The translated text is wrapped in a Span with the WPF presentation namespace, so
                // any inline markup it holds becomes formatted inlines. xml:space="preserve" keeps
                // its spaces. Text that is not valid XAML makes Parse throw, which sends control
                // to the catch.
                System.Windows.Documents.Span disNode = (System.Windows.Documents.Span)System.Windows.Markup.XamlReader
                    .Parse(string.Format(@"<Span xml:space=""preserve""
                                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
                                    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">{0}</Span>",
                                         rowText));

                DiscountDescr.Inlines.Add(disNode);

                string expirationServiceData = ServiceParametersProvider.GetValue<string>("ExpirationDate");

                if (!string.IsNullOrEmpty(expirationServiceData))
                {
                    DateTime tempTime;

                    // The timer is wired only when the text parses with the current culture. If
                    // the date is missing or unreadable, there is no countdown and RemainsInfo
                    // stays empty.
                    if (DateTime.TryParse(expirationServiceData, out tempTime))
                    {
                        expirationDate = tempTime;
                        timer.Tick += TimerTick;
                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Start();
                        // Sets the text at once, so the countdown shows before the first tick a
                        // second later.
                        RemainsInfo.Text = ExpirationDateText;
                    }
                }

                string productImage = ServiceParametersProvider.GetValue<string>("ProductImage");

                if (!string.IsNullOrEmpty(productImage))
                {
                    // new Uri needs an absolute address, and a relative path throws here. Any
                    // exception in this try, including one from the image, goes to the catch.
                    ProductImage.Source = ModuleContext.CachedImageRepository.GetBitmapImage(new Uri(productImage));
                }
            }
            catch (Exception ex)
            {
                // Setting Text replaces any inlines already added, so the description is shown as
                // raw text.
                Logger.Error(ex.Message, ex);
                DiscountDescr.Text = rowText;
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            RemainsInfo.Text = ExpirationDateText;
        }
    }
}
