/*
 * Lists the shows on sale and routes the customer's first choice. Initialization closes the kiosk
 * lock and sends a GetShowList request, and ValidationComplete then branches on the request type
 * of each reply. One page-level click handler stores the clicked item's show id in show_id. It
 * then requests GetShowInfo, whose reply opens the poster popup, or GetEventsShort, whose reply
 * puts the first period's sessions into entertainments_list and opens SeanceSelect.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Internal;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Entertainments;
using Garvifen.Common.BusinessObjects.Validation;
using Page = Dispatcher.Controls.Page;
using Archiver = Garvifen.Common.BusinessObjects.Archiver;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Логика взаимодействия для Enter.xaml
    /// </summary>
    public partial class Enter : Page
    {
        private List<ShowInfo> showsList;

        public Enter()
        {
            InitializeComponent();
        }

        public List<ShowInfo> ShowsList
        {
            get { return showsList; }
            // The check compares references, so each newly deserialized list raises a change and
            // rebinds the view, while assigning the same list again does nothing.
            set
            {
                if (showsList != value)
                {
                    showsList = value;
                    NotifyPropertyChanged("ShowsList");
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            RequisitesValidator.CloseKioskLock(null);
            // The list is requested on every initialization, so coming back to this page reloads
            // it.
            RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "GetShowList" });
            // The handler is registered on the page for the bubbling Click event, so buttons
            // generated inside the show list reach it without per-item handlers, and
            // OriginalSource is the button actually pressed.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(SeanceSelected));
            base.OnInitialized(e);
        }

        private void SeanceSelected(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;

            // Both branches run only after show_id has been saved. A button whose DataContext is
            // not a ShowInfo is logged and ignored.
            if (SaveSeanceInfo(e.OriginalSource as FrameworkElement))
            {
                // A QuestionButton inside an item asks for the poster and details, and any other
                // button goes straight to that show's sessions.
                if (button is QuestionButton)
                {
                    DisplayShowInfo();
                }
                else
                {
                    LoadSeances();
                }
            }
        }

        private bool SaveSeanceInfo(FrameworkElement element)
        {
            if (element == null)
            {
                Logger.Error("Элемент не является компонентом интерфейса");
                return false;
            }
            var dataContext = element.DataContext as ShowInfo;
            if (dataContext != null)
            {
                UserVariables["show_id"] = dataContext.Id;
                return true;
            }
            Logger.Error("DataContext элемента не содержит данных о сеансе");
            return false;
        }

        private void DisplayShowInfo()
        {
            RequisitesValidator.BeginValidate(new ValidationParam("GetShowInfo"));
        }

        private void ParseShows()
        {
            if (Variables.HasVariable("entertainment_show_list"))
            {
                ShowsList =
                    Archiver.Serializer.ExtractObject<List<ShowInfo>>(
                        Variables.ValueFor<string>("entertainment_show_list"));
            }
        }

        private void ParseSeances()
        {
            if (Variables.HasVariable("entertainment_periods"))
            {
                var periods =
                    Archiver.Serializer.ExtractObject<List<Period>>(Variables["entertainment_periods"].ToString());
                // Only the first period is used; a reply without periods is logged and shows the
                // validation failure message.
                var period = periods == null ? null : periods.FirstOrDefault();
                if (period == null)
                {
                    Logger.Error("Ответ не содержит периодов");
                    UIDispatcher.ShowValidationFailedMessage();
                    return;
                }
                var entertainments = period.Entertainments;
                // SeanceSelect reads this key in its OnInitialized, so it must be written before
                // the page is loaded on the next line.
                Variables["entertainments_list"] = entertainments;
                UIDispatcher.LoadPage("BratavexUni/SeanceSelect");
            }
        }

        private void SetHeaders()
        {
            // When deserialization gives null, the three header variables keep their earlier
            // values.
            var place = Archiver.Serializer.ExtractObject<Place>(Variables.ValueFor<string>("entertainment_place"));
            if (place != null)
            {
                Variables["placeName"] = place.Name;
                Variables["placeAddress"] = string.Format("{0}\r\n{1}", place.Location, place.Contacts);
                Variables["placeComment"] = place.Comment;
            }
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // A null parameter or an unlisted request type is ignored.
            if (parameters == null)
            {
                return;
            }
            switch (parameters.RequestType)
            {
                case "GetShowList":
                    ParseShows();
                    SetHeaders();
                    break;
                case "GetEventsShort":
                    ParseSeances();
                    break;
                case "GetShowInfo":
                    UIDispatcher.ShowMessageBox(new PosterView(), 30);
                    break;
            }
        }

        private void LoadSeances()
        {
            RequisitesValidator.BeginValidate(new ValidationParam("GetEventsShort"));
        }

        protected override void DialogAccept(object sender)
        {
            LoadSeances();
        }
    }
}
