/*
 * Edits birth date, student card and ISIC details for each ticket in the current sale and saves
 * them as numbered variables before returning to the current item's entry page. The list has one
 * entry per ticket_count and is refilled from any values saved earlier. Next clears the old keys
 * before writing the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Controls;
using System.Windows;
using Garvifen.Common.BusinessObjects;

using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Drarelin
{
    public partial class FindSaleClass
    {
        private List<PassengerInfoItem> passengerData;

        public FindSaleClass()
        {
            InitializeComponent();
        }

        public List<PassengerInfoItem> PassengerData
        {
            get { return passengerData; }
            set
            {
                if (passengerData != value)
                {
                    passengerData = value;
                    NotifyPropertyChanged("PassengerData");
                }
            }
        }

        /// <summary>
        /// The entry page is loaded unconditionally; no field is checked first.
        /// </summary>
        private void Next_MouseUp(object sender, RoutedEventArgs routedEventArgs)
        {
            ClearData();
            SaveData();
            UIDispatcher.LoadPage(ClientServiceManager.CurrentItem.EntryPage);
        }
        protected override void OnInitialized(EventArgs e)
        {
            // ParsePassengerInfo is passed as a delegate rather than called here, so
            // VariableCachedData.ModelFor decides when it runs.
            PassengerData = VariableCachedData.ModelFor(ParsePassengerInfo);
            base.OnInitialized(e);
        }

        private List<PassengerInfoItem> ParsePassengerInfo()
        {
            var allVars = ModuleContext.AllVariables;
            var list = new List<PassengerInfoItem>();
            // ticket_count is unboxed directly to int, so it must be stored as an int; zero gives
            // an empty list. The index i is zero-based while ItemNumber is i + 1.
            for (int i = 0; i < (int)allVars[@"ticket_count"]; i++)
            {
                var item = new PassengerInfoItem()
                {
                    ItemNumber = i + 1,
                    DateBirthday = allVars.ValueFor<string>(string.Format(@"passenger_birthday_{0}", i)),
                    NumberISIC = allVars.ValueFor<string>(string.Format(@"passenger_isic_{0}", i)),
                    NumberStudentTicket = allVars.ValueFor<string>(string.Format(@"passenger_student_ticket_{0}", i))
                };
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// All three keys are written for every passenger even when the value is null or empty,
        /// unlike the passenger-name page.
        /// </summary>
        private void SaveData()
        {
            foreach (var item in PassengerData)
            {
                int i = item.ItemNumber - 1;
                UserVariables[string.Format(@"passenger_birthday_{0}", i)] = item.DateBirthday;
                UserVariables[string.Format(@"passenger_student_ticket_{0}", i)] = item.NumberStudentTicket;
                UserVariables[string.Format(@"passenger_isic_{0}", i)] = item.NumberISIC;
            }
        }
        private void ClearData()
        {
            var varsToRemove = new[] { "passenger_student_ticket", "passenger_birthday", "passenger_isic" };
            Variables.RemoveWhere(o => varsToRemove.Any(v => o.Name.StartsWith(v)));
        }
    }
}
