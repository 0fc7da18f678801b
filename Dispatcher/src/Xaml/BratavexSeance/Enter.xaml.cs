/*
 * Start page of the show flow: before its XAML loads it copies the ShowID service parameter into
 * the show_id service variable, and Next starts a GetEventsShort validation. ValidationComplete
 * branches on the request type: GetEventsShort deserializes entertainment_periods, publishes the
 * first period's entertainments and opens the session-selection page, while GetShowInfo
 * deserializes entertainment_show into the DataContext and shows its name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Garvifen.Common.BusinessObjects.Entertainments;
using Garvifen.Common.BusinessObjects.Archiver;

namespace Dispatcher.Xaml.BratavexSeance
{
    /// <summary>
    /// Interaction logic for Enter.xaml
    /// </summary>
    public partial class Enter : Dispatcher.Controls.Page
    {
        public Enter()
        {
            // It touches no named element, so it can run before InitializeComponent; SetHeaders,
            // which writes PlaceName, cannot.
            GetServerValues();
            InitializeComponent();
        }

        /// <summary>
        /// Stores the show id from the service parameters
        /// </summary>
        private void GetServerValues()
        {
            RequisitesValidator.CloseKioskLock();
            var showID = ServiceParametersProvider.GetValue<string>("ShowID");
            Variables["show_id", VariableType.Service] = showID;
        }
        /// <summary>
        /// Seance recognition for a service
        /// </summary>
        private void ParseSeances()
        {
            // Without periods the page stays as it is.
            if (Variables["entertainment_periods"] == null) return;
            var periods = new Serializer<List<Period>>()
                .ExtractObject(Encoding.UTF8.GetBytes(Variables["entertainment_periods"].ToString()));
            // Only the first period is used; a reply without periods shows the validation failure
            // message.
            var period = periods == null ? null : periods.FirstOrDefault();
            if (period == null)
            {
                UIDispatcher.ShowValidationFailedMessage();
                return;
            }
            Variables["entertainments_list"] = period.Entertainments;
            UIDispatcher.LoadPage("BratavexUni/SeanceSelect");
        }

        /// <summary>
        /// Header setting
        /// </summary>
        private void SetHeaders()
        {
            var show = DataContext as ShowInfo;
            // Anything other than a ShowInfo leaves the header untouched.
            if (show == null)
                return;
            PlaceName.Text = show.Name;
            Variables["placeName"] = show.Name;
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // A null parameter or an unlisted request type does nothing.
            if (parameters == null) return;
            switch (parameters.RequestType)
            {
                case "GetEventsShort":
                    ParseSeances();                    
                    break;
                case "GetShowInfo":
                    DataContext = new Serializer<ShowInfo>()
                        .ExtractObject(Encoding.UTF8.GetBytes(Variables["entertainment_show"].ToString()));
                    SetHeaders();
                    break;
            }
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            UIDispatcher.ShowValidationFailedMessage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            RequisitesValidator.BeginValidate(new ValidationParam("GetEventsShort"));
        }
    }
}
