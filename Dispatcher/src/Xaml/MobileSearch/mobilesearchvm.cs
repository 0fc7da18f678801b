/*
 * Lets the customer type a phone number and picks the mobile operator's service from its prefix.
 * The constructor loads the services under the current button, and their "Phone"/"Codes"
 * parameters are turned once into a map from prefix to service id. Setting ActiveCode looks the
 * prefix up and sets SelectedService, which loads that service into the client context.
 * ValidateCommand is enabled once a service is selected and the number is valid, and it stores the
 * number on the current item before starting validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Interfaces;
using Garvifen.Common.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MobileSearch
{
    class MobileSearchVM : PageVM
    {
        public MobileSearchVM()
        {
            // Services must be set here because the lazily built code map reads it on first use.
            Services = Context.DBContext.ServiceManager.GetBriefServiceInfoList(CurrentButton.ID, false);
        }

        private IEnumerable<ServiceInfo> services;
        public IEnumerable<ServiceInfo> Services {
            get { return services; }
            set {
                services = value;
                NotifyPropertyChanged("Services");
                NotifyPropertyChanged("AvailableCodes");
            }
        }

        private Dictionary<string, int> servicesCodeDictionary;
        public Dictionary<string, int> ServicesCodeDictionary {
            get {
                // The map is built on first read and kept afterwards. Codes are split on '|' with
                // empty pieces dropped, and a code that is already taken keeps its first service:
                // if service 10 has "901|902" and service 11 has "902|903", the map is 901→10,
                // 902→10, 903→11.
                if (servicesCodeDictionary == null) {
                    servicesCodeDictionary = new Dictionary<string, int>();
                    foreach (var serviceInfo in Services.Where(o => o.Service.Activated)) {
                        string codesString = ((IServiceParametersProvider)ServiceDictionary).GetValue<string>(serviceInfo.Service.ServiceID, "Phone", "Codes");
                        // Services without codes are skipped.
                        if (string.IsNullOrEmpty(codesString))
                            continue;
                        foreach (string code in codesString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(code => !servicesCodeDictionary.ContainsKey(code))) {
                            servicesCodeDictionary.Add(code, serviceInfo.Service.ServiceID);
                        }                        
                    }
                }
                return servicesCodeDictionary;
            }
        }

        public string AvailableCodes {
            // All known prefixes joined by '|'; for the map above the string contains 901, 902 and
            // 903.
            get { return ServicesCodeDictionary.Keys.AggregatedStringWithSeparator("|"); }
        }
        /// <summary>
        /// Код услуги
        /// </summary>
        #region ActiveCode
        private string activeCode;
        public string ActiveCode {
            get { return activeCode; }
            set {
                // The service is looked up before ActiveCode is announced, so bindings already see
                // the matching SelectedService.
                if (activeCode != value) {
                    activeCode = value;
                    FindConformingService();
                    NotifyPropertyChanged("ActiveCode");
                }
            }
        }
        #endregion ActiveCode

        public bool IsServiceSelected
        {
            get
            {
                return SelectedService != null;
            }
        }

        #region IsPhoneNumberValid
        private bool isPhoneNumberValid;
        public bool IsPhoneNumberValid {
            get { return isPhoneNumberValid; }
            set {
                if (isPhoneNumberValid != value) {
                    isPhoneNumberValid = value;
                    NotifyPropertyChanged("IsPhoneNumberValid");
                }
            }
        }
        #endregion IsPhoneNumberValid

        private ButtonInfo currentButton;
        public ButtonInfo CurrentButton {
            get {
                if (currentButton != null)
                    return currentButton;

                // The result is cached after the first success. It prefers the current item's own
                // button, falls back to the button named by its service's ParentButtonId, and
                // stays null if neither is available.
                if (ClientServiceManager.CurrentItem.Service.ButtonInfo != null)
                    currentButton = ClientServiceManager.CurrentItem.Service.ButtonInfo;
                else if (ClientServiceManager.CurrentItem.Service.Service != null) {
                    if (ClientServiceManager.CurrentItem.Service.Service.ParentButtonId.HasValue)
                        currentButton = Context.DBContext.ServiceManager.GetButtonInfo(ClientServiceManager.CurrentItem.Service.Service.ParentButtonId.GetValueOrDefault());
                }
                return currentButton;
            }
        }

        private ServiceInfo selectedService;
        public ServiceInfo SelectedService {
            get { return selectedService; }
            set {
                if (selectedService != value) {
                    selectedService = value;
                    
                    // Clearing the selection leaves the client context unchanged; only a found
                    // service is loaded.
                    if (selectedService != null)
                        ClientServiceContext.LoadServiceOnly(SelectedService);

                    NotifyPropertyChanged("SelectedService");
                    NotifyPropertyChanged("IsServiceSelected");
                }
            }
        }

        [OnMethodInvokeAspect]
        private void FindConformingService()
        {
            // An empty or unknown prefix clears the selection, which also disables
            // ValidateCommand.
            if (!string.IsNullOrEmpty(ActiveCode) && ServicesCodeDictionary.ContainsKey(ActiveCode)) {
                SelectedService = Context.DBContext.ServiceManager.GetServiceInfo(ServicesCodeDictionary[ActiveCode]);
            }
            else
                SelectedService = null;
        }

        public ICommand ValidateCommand {
            // A new command is built on every read; it can run only with a selected service and a
            // valid number.
            get { return new RelayCommand(ValidateExecute, (o) => IsServiceSelected && IsPhoneNumberValid); }
        }

        private void ValidateExecute(object o)
        {
            // The number becomes the item's display data, and the previous amount is cleared and
            // the price marked as not fixed before validation starts.
            ClientServiceManager.CurrentItem.DisplayData = PhoneNumber;
            ClientServiceManager.CurrentItem.UserMoneyInput = null;
            ClientServiceManager.CurrentItem.IsFixedPrice = false;

            RequisitesValidator.BeginValidate();
        }

    }
}
