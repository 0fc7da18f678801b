/*
 * Shows an earlier payment whose number PaymentInfoShow stored in Variables["paymentID"]. The
 * constructor starts two independent loaders: one fetches the archived payment and unpacks it into
 * Info, the other fetches the cash-collection receipt text into EncashmentCheck. The button states
 * are computed from those two values, so their setters raise notifications for them. Reprinting
 * marks the payment receipt as a duplicate and then drops it from the payment's parameters. The
 * two converters turn the status code into the incomplete-payment text and a visibility.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.Printers.Enum;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.TerminalServer.PaymentsService;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.InfoPages
{
    /// <summary>
    /// Interaction logic for PaymentInfoResult.xaml
    /// </summary>
    public partial class PaymentInfoResult
    {
        private Payment _infoInner;
        public Payment Info
        {
            get { return _infoInner; }
            private set
            {
                // The three computed properties have no setters of their own, so each change of
                // Info notifies them too; the Equals check skips notifications when the same
                // payment is assigned again.
                if (!Equals(value, _infoInner))
                {
                    _infoInner = value;
                    NotifyPropertyChanged(nameof(IsPrintButtonEnabled));
                    NotifyPropertyChanged(nameof(PayAgainButtonEnabled));
                    NotifyPropertyChanged(nameof(PaymentStatus));
                    NotifyPropertyChanged(nameof(Info));
                }
            }
        }

        private string _encashmentCheck;
        public string EncashmentCheck
        {
            get { return _encashmentCheck; }
            private set
            {
                if (value != _encashmentCheck)
                {
                    _encashmentCheck = value;
                    NotifyPropertyChanged(nameof(EncashmentCheck));
                    NotifyPropertyChanged(nameof(PrintEncashmentCheckEnabled));
                }
            }
        }

        /// <summary>
        /// False before loading and after a failed load, because EncashmentCheck is then null.
        /// </summary>
        public bool PrintEncashmentCheckEnabled
        {
            get { return !string.IsNullOrEmpty(EncashmentCheck); }
        }

        [Loaded]
        [Background]
        private void LoadEncashmentCheck()
        {
            try
            {
                var paymentID = Variables.ValueFor<string>("paymentID");
                // Cleared first so the button stays disabled while loading and after any failure,
                // since the catch leaves it null.
                EncashmentCheck = null;
                var id = Convert.ToInt64(paymentID);
                using(IPaymentsService service = ModuleContext.ConnectionManager.PaymentsService)
                    EncashmentCheck = service.GetEncashmentCheck(id);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        [Loaded]
        [Background]
        private void LoadPayment()
        {
            try
            {
                var paymentID = Variables.ValueFor<string>("paymentID");
                Info = null;
                // The validation window stays open during the request; the finally block closes it
                // whether the request succeeds or throws.
                UIManager.ShowValidationWindow();
                var id = Convert.ToInt64(paymentID);
                using (IPaymentsService service = ModuleContext.ConnectionManager.PaymentsService)
                {
                    // The service returns the payment in archived form, and ArchiverSerializer
                    // unpacks it back into a Payment before it is assigned.
                    var payment = service.GetPaymentZip(id);
                    var deserializedPayment = new ArchiverSerializer<Payment>().ExtractObject(payment);
                    Info = deserializedPayment;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                UIManager.CloseDialog();
            }
        }

        public bool IsPrintButtonEnabled
        {
            // With Info null the result is a null bool?, which == true turns into false.
            get { return Info?.Params.Any(o => o.Name == "PaymentCheck") == true; }
        }

        public bool PayAgainButtonEnabled
        {
            get
            {
                if (Info == null)
                    return false;
                // True only when the payment's service is still known and its client status is
                // Enabled.
                var serviceInfo = DBContext.ServiceManager.GetServiceInfo(Info.ServiceID);
                return serviceInfo != null && ModuleContext.ClientServiceContext.GetServiceStatus(serviceInfo) == ServiceStatus.Enabled;
            }
        }

        public int? PaymentStatus
        {
            get { return Info?.StatusCodeId; }
        }

        public PaymentInfoResult()
        {
            InitializeComponent();
            // The work of the [Background] marks: the server is asked on worker threads, so the
            // screen does not wait for its answers.
            ThreadPool.QueueUserWorkItem(o => LoadPayment());
            ThreadPool.QueueUserWorkItem(o => LoadEncashmentCheck());
        }

        void PrintCheck(object sender, RoutedEventArgs e)
        {
            if (ModuleContext.PaymentsReceiver.PrinterState == PrinterState.PrinterStateOnline)
            {
                // Only the first PaymentCheck parameter is printed; with none there is nothing to
                // reprint.
                var check = Info.Params.FirstOrDefault(o => o.Name == "PaymentCheck");
                if (check == null)
                    return;
                var duplicateCheck = DuplicateCheck(check.Value);
                ModuleContext.PaymentsReceiver.PrintCheck(duplicateCheck);
                // Removing the parameter turns IsPrintButtonEnabled false, so a loaded payment's
                // receipt can be reprinted once on this page.
                Info.Params.Remove(check);
                NotifyPropertyChanged(nameof(IsPrintButtonEnabled));
            }
            else
                UIManager.ShowServiceDisabledMessage();
        }

        private static string DuplicateCheck(string check)
        {
            var xmlDocument = new XmlDocument();
            // With no resolver, loading the receipt resolves no external DTDs or entities.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(check);
            if (xmlDocument.DocumentElement == null)
                return check;

            // Example: for <check><p>Header</p><p>Sum</p></check> the b element lands between the
            // two p elements. A root with no children gives a null FirstChild, and InsertAfter
            // then puts the label first.
            var pNode = xmlDocument.DocumentElement.FirstChild;
            var duplicateNode = xmlDocument.CreateNode(XmlNodeType.Element, "b", "");
            duplicateNode.InnerXml = $"{Environment.NewLine}Дублікат. Дата: {DateTime.Now}. {Environment.NewLine}";
            xmlDocument.DocumentElement?.InsertAfter(duplicateNode, pNode);

            return xmlDocument.InnerXml;
        }

        void PayAgain(object sender, RoutedEventArgs e)
        {
            PaymentHelper.LoadServiceFromPayment(Info.ServiceID, Info.Properties);
        }

        void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("InfoPages/PaymentInfo", false, false);
        }

        void PrintEncashment(object sender, RoutedEventArgs e)
        {
            if (ModuleContext.PaymentsReceiver.PrinterState == PrinterState.PrinterStateOnline)
            {
                // Prints the receipt text unchanged, without the duplicate mark, and keeps it, so
                // it can be printed again.
                ModuleContext.PaymentsReceiver.PrintCheck(EncashmentCheck);
                NotifyPropertyChanged(nameof(IsPrintButtonEnabled));
            }
            else
                UIManager.ShowServiceDisabledMessage();
        }
    }

    internal class IncompletePaymentTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var status = values[0].ToNullableInt();
            var languageContext = ModuleContext.LanguageContext;
            // Status 7 picks text 1493, and every other status, including null, picks 1495; with
            // no language context the result is null.
            return languageContext?.Translate(status == 7 ? 1493 : 1495);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class PaymentStatusVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var status = value.ToNullableInt();
            // Only status 8 shows the element; null or any other code collapses it.
            return status == 8 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
