/*
 * Builds per-culture street lists for an autocomplete keyboard, keeps the chosen street in sync
 * with the street box, and on Next writes the payer name and address into the payment's variables
 * before validation starts. The constructor fills the lists before anything reads them. The street
 * box's text-change handler resolves the typed text back to an entry. SaveData then stores that
 * entry's ID and the formatted address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher;
using Dispatcher.AnimationKeyboards.AutoComplete;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.UI.Interfaces;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.Address
{
    /// <summary>
    /// Interaction logic for AddressEnter.xaml
    /// </summary>
    public partial class AddressEnterClass : PageWithAgreement
    {
        /// <summary>
        /// Keyed by "en-US", "ru-RU" and "uk-UA". Look-ups index it with the current culture name,
        /// so any other culture throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, List<AutoCompleteEntry>> routes = new Dictionary<string, List<AutoCompleteEntry>>();

        /// <summary>
        /// Null whenever the street box text matches no entry of the current culture.
        /// </summary>
        private AutoCompleteEntry street;
        public AddressEnterClass()
        {
            // Must precede FillData, which sets TxbStreet.Text.
            InitializeComponent();
            RequisitesValidator.CloseKioskLock();

            FillData();
        }

       


        private void FillData()
        {
            for (int i = 0; i < 3; i++)
            {
                string culture = string.Empty;
                if (i == 0)
                {
                    culture = "en-US";
                }
                else if (i == 1)
                {
                    culture = "ru-RU";
                }
                else if (i == 2)
                {
                    culture = "uk-UA";
                }
                // Expects "id|name" items separated by ';', in the key's language.
                string[] list = LanguageContext.Translate(1264, culture).Split(';');
                var lst = new List<AutoCompleteEntry>();
                foreach (var item in list)
                {
                    string[] parts = item.Split('|');
                    try
                    {
                        string id = parts[0];
                        // An item without '|' throws here. The catch logs it and skips the item,
                        // and an empty name is skipped too.
                        if (string.IsNullOrEmpty(parts[1]))
                        {
                            continue;
                        }
                        AutoCompleteEntry ae = new AutoCompleteEntry(id, parts[1], parts[1]);
                        lst.Add(ae);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorFormat("Ошибка при получении параметров поездов {0}",
                                           ex.Message);
                    }
                }

                routes.Add(culture, lst);
            }
            // Restores a previously saved street, so returning to the page shows its display name.
            var variable = Variables.Variables.FirstOrDefault(x => x.Name == "street_id");
            if (variable != null)
            {
                street = GetItemById(variable.Value as string);
                // Setting Text raises TxbStreetTextChanged, which re-resolves street by that
                // display name.
                TxbStreet.Text = street == null ? string.Empty : street.DisplayName;
            }
        }
        private void ShowAutoCompleteKeyboard(ITextInput sender)
        {
            UIDispatcher.ShowAutoCompleteKeyboard(sender, routes["uk-UA"], routes["ru-RU"], routes["en-US"]);
        }

        private void SaveData()
        {
            ClientService.DisplayData = TxbPayerName.Text;
            var cache = UserVariables;
            cache["house"] = TbxHouse.Text;
            cache["room"] = TxbRoom.Text;
            // For street "A", house "5" and room "12" this gives "A, дом 5, кв. 12". With an empty
            // room it gives "A, дом 5".
            cache["address", VariableType.Persistent] = string.Format("{0}, дом {1}{2}", TxbStreet.Text, TbxHouse.Text, string.IsNullOrEmpty(TxbRoom.Text) ? string.Empty : string.Format(", кв. {0}", TxbRoom.Text));
            cache["payer_name", VariableType.Persistent] = TxbPayerName.Text;
            // With no matching entry, street_id keeps whatever value it already had.
            if (street != null)
            {
                Variables["street_id", VariableType.Persistent] = street.ID;
            }

        }
        private void TbxStreetPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowAutoCompleteKeyboard(sender as ITextInput);
        }

        private AutoCompleteEntry GetItemByName(string name)
        {
            // The match is exact and case-sensitive, and only the current culture's list is
            // searched.
            return routes[LanguageContext.Culture.Name].FirstOrDefault(item => item.DisplayName.Equals(name));
        }

        private AutoCompleteEntry GetItemById(string id)
        {
            return routes[LanguageContext.Culture.Name].FirstOrDefault(item => item.ID.Equals(id));
        }

            
        private void TxbStreetTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            street = GetItemByName(TxbStreet.Text);
        }

       
        private void NextClick(object sender, RoutedEventArgs e)
        {
            // Saving first means the variables hold this page's input when validation begins.
            SaveData();
            RequisitesValidator.BeginValidate(null);
        }

        
    }
}
