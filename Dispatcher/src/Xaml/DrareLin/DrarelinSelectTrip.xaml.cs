/*
 * Builds the list of trips from the "trip_list_xml" variable, shows each trip as a radio button,
 * and records which one is chosen. A Checked handler attached at page level catches whichever
 * radio button is checked and sets SelectedItem. That setter also raises the notification for
 * IsTripSelected, which enables the Next button. Next stores the choice so OnInitialized can
 * restore it on a later visit and passes the trip ID on.
 */
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Drarelin;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace Dispatcher.Xaml.DrareLin {
    public partial class DrarelinSelectTripClass {
        #region Constructor      

        public DrarelinSelectTripClass() {
            InitializeComponent();
            // Registering on the page catches Checked events that bubble up from every templated
            // radio button, so no handler is needed on each item.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(RadioButtonChecked));
        }

        private void RadioButtonChecked(object sender, RoutedEventArgs routedEventArgs) {
            var radioButton = routedEventArgs.OriginalSource as RadioButton;

            if (radioButton != null && radioButton.DataContext is TripInfoItem) {
                SelectedItem = radioButton.DataContext as TripInfoItem;
            }
        }

        #endregion
        #region Object Members

        TripInfoItem selectedItem;
        List<TripInfoItem> tripInfoList;

        public TripInfoItem SelectedItem {
            get { return selectedItem; }
            set {
                // Notifies only on a real change; IsTripSelected has no setter of its own, so its
                // notification is raised here.
                if (selectedItem != value) {
                    selectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                    NotifyPropertyChanged("IsTripSelected");
                }
            }
        }

        public List<TripInfoItem> TripInfoList {
            get { return tripInfoList; }
            set {
                if (tripInfoList != value) {
                    tripInfoList = value;
                    NotifyPropertyChanged("TripInfoList");
                }
            }
        }

        #endregion
        #region Overrides

        protected override void OnInitialized(EventArgs e) {
            TripInfoList = ParseTripList();
            // Restores a selection that NextClick saved on an earlier visit.
            SelectedItem = Variables.ValueFor<TripInfoItem>("SelectedTripItem");
            base.OnInitialized(e);
        }


        #endregion

        /// <summary>
        /// The captions are translated once, before the loop. A node that fails to parse is logged
        /// and skipped, so the remaining trips still appear; if the document itself cannot be
        /// loaded, the error is logged and an empty list is returned.
        /// </summary>
        private List<TripInfoItem> ParseTripList() {
            var list = new List<TripInfoItem>();
            var languageContext = ModuleContext.LanguageContext;
            var busCaption = languageContext.Translate(1396);
            var places = languageContext.Translate(1397);
            var placesFree = languageContext.Translate(1402);
            var totalCost = languageContext.Translate(1281);
            var hrivnasUah = languageContext.Translate(206);

            try {
                var xDocument = new XmlDocument();
                xDocument.LoadXml(ModuleContext.AllVariables.ValueFor<string>("trip_list_xml"));

                foreach (XmlNode node in xDocument.DocumentElement.ChildNodes) {
                    try {
                        var item = new TripInfoItem(node);
                        // The slash in FreeBusyPlaces is replaced by the free-places caption; for
                        // example "12/40" becomes "12 <caption> 40", after the places caption.
                        item.BusInfo = busCaption + " " + item.CarrierName + "\n" + places + " " + item.FreeBusyPlaces.Replace("/", " " + placesFree + " ");
                        // "N2" gives two decimals with group separators in the current culture;
                        // for example 1234.5 becomes "1,234.50" under en-US.
                        item.TripCostStr = totalCost + ": " + item.TotalCost.ToString("N2") + " " + hrivnasUah + ".";
                        list.Add(item);
                    } catch (Exception ex) {
                        BaseContentControl.Logger.Error(ex.Message, ex);
                    }
                }
            } catch (Exception ex) {
                BaseContentControl.Logger.Error(ex.Message, ex);
            }
            return list;
        }

        public bool IsTripSelected {
            get {
                return SelectedItem != null;
            }
        }

        private void NextClick(object sender, RoutedEventArgs e) {
            Variables["SelectedTripItem"] = SelectedItem;
            UserVariables["trip_id"] = SelectedItem.TripId;
            UIDispatcher.LoadPage("Drarelin/DrarelinEnterPassengerInfo", isBackProcess: false);
        }        
    }
}
