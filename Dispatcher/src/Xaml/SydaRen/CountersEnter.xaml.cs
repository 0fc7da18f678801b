/*
 * Collects the customer's old and new meter readings on a page whose view model is taken from
 * VariableCachedData. CreateModel is the factory handed to ModelFor. It pre-fills the previous
 * reading from a stored variable when one exists. Going back drops the cached model and the last
 * service validation, then returns to the SydaRenEnter page.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.SydaRen.Models;
using Garvifen.Common.BusinessObjects;
using System;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.SydaRen
{
    /// <summary>
    /// Логика взаимодействия для CountersEnter.xaml
    /// </summary>
    public partial class CountersEnter : Page
    {
        public CountersEnter()
        {
            InitializeComponent();
        }

        private CountersEnterVM dataSource;
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // DataSource is assigned through its property, so the "DataSource" change notification
            // fires and bindings pick up the model.
            DataSource = VariableCachedData.ModelFor(CreateModel);
        }

        CountersEnterVM CreateModel()
        {
            var vm = new CountersEnterVM();

            // "old_counter_value" wins. "familnyj_old_counter_value" is read only when the first
            // name is absent.
            var previousValue = Variables.Variables.FirstOrDefault(x => x.Name == "old_counter_value")
                ?? Variables.Variables.FirstOrDefault(var => var.Name == "familnyj_old_counter_value");

            // With neither variable present, PreviousValue keeps its default of zero, and the
            // customer enters both readings.
            if (previousValue != null)
                vm.PreviousValue = previousValue.Value.SafeDecimal();

            return vm;
        }

        public CountersEnterVM DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // Assigning the same instance again raises no notification.
                if (dataSource != value)
                {
                    dataSource = value;
                    NotifyPropertyChanged("DataSource");
                }
            }
        }

        private void GoBack(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cached CountersEnterVM is invalidated before leaving, so readings typed here are
            // not offered again through ModelFor on a later visit.
            VariableCachedData.InvalidateCache<CountersEnterVM>();
            ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadPage("SydaRen/SydaRenEnter");
        }
    }
}
