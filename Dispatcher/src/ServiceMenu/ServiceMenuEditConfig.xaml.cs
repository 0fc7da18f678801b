/*
 * Loads kiosk settings into the controls of a service menu page, lets staff edit them and writes
 * them back. The constructor builds the controls, and FillControls then copies values into them
 * from ModuleContext.Settings, the kiosk database, the GPRS modem list and the connection manager.
 * The network interface list is a local ObservableCollection. UpPriority and DownPriority reorder
 * that collection in place, and the connection manager sees nothing until saving.
 * SaveSettingsClick runs SaveSetting, which parses each field and keeps the old value wherever
 * parsing fails. It then rebuilds the scheduled task list, saves, reschedules the tasks and
 * returns to ServiceMenuBase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.SystemTasks;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Network;
using Interfaces.Printers;
using log4net;
using Garvifen.Common.BusinessObjects.SystemEvent;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;
using Utilities;
using Dispatcher.Controls.Base;

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    ///     Логика взаимодействия для ServiceMenu_EditConfig.xaml
    /// </summary>
    public partial class ServiceMenuEditConfig : ServiceMenuPage
    {
        #region Properties

        public List<IInstalledPrinter> InstalledPrinters
        {
            get
            {
                // The provider is resolved again on every read, so a printer provider registered
                // later is picked up. If none is registered, the property returns null rather than
                // an empty list.
                IInstalledPrinterProvider printerProvider = DependencyManager.Resolve<IInstalledPrinterProvider>();

                if (printerProvider != null)
                    return printerProvider.AvailablePrinters;

                return null;
            }
        }

        public string[] PrinterPorts
        {
            get
            {
                // The two fixed choices always come first, followed by whatever serial ports the
                // system reports. With one port COM1, for example, the result is Auto, USB, COM1.
                List<string> ports = new List<string> { "Auto", "USB" };
                ports.AddRange(SerialPort.GetPortNames());
                return ports.ToArray();
            }
        }

        #endregion Properties

        #region FillControls

        private void FillControls()
        {
            // Controls are filled from the live settings object, which is the same instance
            // SaveSetting later edits and saves.
            var settings = ModuleContext.Settings;
            var kioskData = DependencyManager.Resolve<IDBKioskData>();
            GprsSettings gprsSettings = ModuleContext.SettingsManager.GprsSettings;

            // The += appends to whatever text the label already holds, so the value follows that
            // text rather than replacing it.
            NextRebootTime.Text += App.NextRestartDate.ToString(CultureInfo.InvariantCulture); // точное время перезагрузки
            ConnectIntervalTime.Text += App.ConnectInterval.TotalMinutes + " хвилин"; // Through xx minutes

            MaxNotSendPaymentsCount.Text = settings.NotSendPaymentsLimit.ToString(CultureInfo.InvariantCulture);

            ConnectionBrokenTimeout.Text = settings.NetworkSettings.ConnectionTimeout.TotalMinutes.ToString(CultureInfo.InvariantCulture);
            ConnectionAbortiveAttemptsCount.Text = settings.NetworkSettings.RetryCount.ToString(CultureInfo.InvariantCulture);
            PriorityCheckFrequencyBox.Text = settings.NetworkSettings.PriorityCheckFrequency.ToString(CultureInfo.InvariantCulture);

            WorkWithoutPrinter.Text = settings.PrintersSettings.WorkWithoutPrinter.ToString(CultureInfo.InvariantCulture);

            var cassetteCapacity = kioskData.GetKioskProperty(KioskPropertyKeys.CasetteCapacity);

            // An empty or missing cassette capacity property is shown as 1000.
            CassetteCapacity.Text = string.IsNullOrEmpty(cassetteCapacity) ? "1000" : cassetteCapacity;

            GPRSModemBrand.Items.Clear();
            // Auto goes first and stands for no explicit modem brand. On save, Auto or no
            // selection is turned back into a null brand, so this round trip keeps an unset brand
            // unset.
            GPRSModemBrand.Items.Add("Auto");
            foreach (var modem in gprsSettings.Settings)
            {
                GPRSModemBrand.Items.Add(modem.Name);
            }
            // SaveSetting compares the box with the stored mode and saves the skin chosen here.
            SecureMode.IsChecked = settings.ValidatorSettings.SecureMode;
            ActiveUiSkin.ItemsSource = UIDispatcher.SkinManager.Skins.Select(o => o.Name).ToList();
            ActiveUiSkin.SelectedValue = UIDispatcher.SkinManager.ActiveSkin.Name;

            var currentModem = settings.NetworkSettings.ModemSettings.Brand;
            GPRSModemBrand.SelectedValue = string.IsNullOrEmpty(currentModem) ? "Auto" : currentModem;

            // The interfaces are copied into a separate ObservableCollection, so moving them in
            // the list updates the view without changing the connection manager's own ordering
            // until SaveSetting runs.
            var networkInterfaces = new ObservableCollection<INetworkInterfaceWrapper>();

            foreach (var nwi in ModuleContext.ConnectionManager.Interfaces)
            {
                networkInterfaces.Add(nwi);
            }
            NetworkInterfacesList.ItemsSource = networkInterfaces;

            // Begin and end times are stored as minutes since midnight and shown as HH:mm. Any
            // event type that is absent from the settings leaves its controls with their XAML
            // defaults.
            var systemTaskSettings = settings.SystemTaskSettings.Settings;

            if (systemTaskSettings != null)
            {
                foreach (var systemTaskSetting in systemTaskSettings)
                {
                    switch (systemTaskSetting.EventType)
                    {
                        case SystemEventType.IdleSleep:
                            SleepEventBeginTime.Text = TimeToString(systemTaskSetting.BeginTime);
                            SleepEventEndTime.Text = TimeToString(systemTaskSetting.EndTime);
                            SleepEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            break;
                        case SystemEventType.Shutdown:
                            ShutDownEventTime.Text = TimeToString(systemTaskSetting.BeginTime);
                            ShutDownEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            break;
                        case SystemEventType.IdleHibernate:
                            HibernateEventBeginTime.Text = TimeToString(systemTaskSetting.BeginTime);
                            HibernateEventEndTime.Text = TimeToString(systemTaskSetting.EndTime);
                            HibernateEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            break;
                        case SystemEventType.IdleScreenOff:
                            ScreenOffEventBeginTime.Text = TimeToString(systemTaskSetting.BeginTime);
                            ScreenOffEventEndTime.Text = TimeToString(systemTaskSetting.EndTime);
                            ScreenOffEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            break;
                        case SystemEventType.LowMemoryReboot:
                            // For low memory reboot, BeginTime holds a period rather than a clock
                            // time, so it is shown as a plain number without decimals. Options
                            // holds the limit as raw text.
                            LowMemoryEventPeriod.Text = systemTaskSetting.BeginTime.ToString("F0");
                            LowMemoryEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            LowMemoryEventLimit.Text = systemTaskSetting.Options;
                            break;
                        case SystemEventType.RebootOnNoClick:
                            // For reboot on no click, Options holds the period as text, while the
                            // begin and end values are clock times.
                            RebootOnNoClickEventBeginTime.Text = TimeToString(systemTaskSetting.BeginTime);
                            RebootOnNoClickEventEnabled.IsChecked = systemTaskSetting.IsEnabled;
                            RebootOnNoClickEventEndTime.Text = TimeToString(systemTaskSetting.EndTime);
                            RebootOnNoClickEventPeriod.Text = systemTaskSetting.Options;
                            break;
                    }
                }
            }

            BaseContentControl.Logger.Info("Loaded page => ServiceMenuEditConfig");
        }

        #endregion FillControls

        #region SaveSetting

        private void SaveSetting()
        {
            var settings = ModuleContext.Settings;
            var kioskData = DependencyManager.Resolve<IDBKioskData>();
            // The cassette capacity is written only when the text parses as an int. The event log
            // entry and the info log line are written only when the database update reports
            // success.
            var cassetteCapacity = CassetteCapacity.Text;
            int converterValue;

            if (!string.IsNullOrEmpty(cassetteCapacity) && int.TryParse(cassetteCapacity, out converterValue))
            {
                if (kioskData.UpdateKioskProperty("CasetteCapacity", cassetteCapacity))
                {
                    BaseContentControl.Logger.InfoFormat("Свойство CasetteCapacity измененно. Пользователь: {0} ({1})",
                        ServiceMenuContext.Instance.UserLogin,
                        ServiceMenuContext.Instance.UserName
                        );

                    DBContext.EventManager.AddToEventLog(EventSource.ServiceMenu, EventCode.CasetteCapacityChanged, cassetteCapacity);
                }
            }

            var selectedModem = GPRSModemBrand.SelectedValue;
            // Auto or no selection clears the brand, which matches how FillControls shows an empty
            // brand as Auto.
            if (selectedModem == null || Equals(selectedModem, "Auto"))
            {
                settings.NetworkSettings.ModemSettings.Brand = null;
            }
            else
            {
                settings.NetworkSettings.ModemSettings.Brand = selectedModem.ToString();
            }

            // This and the following numeric fields all follow one rule: an empty or non-integer
            // entry leaves the stored value untouched instead of resetting it.
            var retryText = ConnectionAbortiveAttemptsCount.Text;
            if (!string.IsNullOrEmpty(retryText))
            {
                int count;
                if (int.TryParse(retryText, out count))
                {
                    settings.NetworkSettings.RetryCount = count;
                }
            }

            var frequencyText = PriorityCheckFrequencyBox.Text;
            if (!string.IsNullOrEmpty(frequencyText))
            {
                int count;
                if (int.TryParse(frequencyText, out count))
                {
                    settings.NetworkSettings.PriorityCheckFrequency = count;
                }
            }

            string connectionTimeoutText = ConnectionBrokenTimeout.Text;
            if (!string.IsNullOrEmpty(connectionTimeoutText))
            {
                int minutes;
                if (int.TryParse(connectionTimeoutText, out minutes))
                {
                    // The box holds whole minutes. Entering 5, for example, stores a five minute
                    // timeout.
                    settings.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(minutes);
                }
            }

            string maxNotSendPayments = MaxNotSendPaymentsCount.Text;
            if (!string.IsNullOrEmpty(maxNotSendPayments))
            {
                int maxNotSend;
                if (int.TryParse(maxNotSendPayments, out maxNotSend))
                {
                    settings.NotSendPaymentsLimit = maxNotSend;
                }
            }

            // Priorities are numbered from 1 in the order shown in the list, so the top item gets
            // 1. For three interfaces the priorities are 1, 2 and 3. Reorder is then called so the
            // connection manager applies the new numbering.
            var networkInterfaces = NetworkInterfacesList.ItemsSource as IEnumerable<INetworkInterfaceWrapper>;
            if (networkInterfaces != null)
            {
                int priority = 1;
                foreach (var wrapper in networkInterfaces)
                {
                    wrapper.Priority = priority++;
                }
                ModuleContext.ConnectionManager.Reorder();
            }

            // Secure mode is only considered when the selected validator's name equals
            // Validators.SS. The validator is reopened only when the checkbox value actually
            // differs from the saved one.
            if (SecureMode.IsChecked != null && settings.ValidatorSettings.SelectedValidator == Validators.SS.ToString())
            {
                if (SecureMode.IsChecked.Value != settings.ValidatorSettings.SecureMode)
                {
                    settings.ValidatorSettings.SecureMode = SecureMode.IsChecked.Value;

                    Reinitialization();
                }
            }

            // Interface settings are read from the connection manager after the priorities have
            // been assigned and Reorder has run.
            settings.NetworkSettings.InterfaceSettings = ModuleContext.ConnectionManager.CurrentSettings;

            var selectedSkin = ActiveUiSkin.SelectedValue;

            if (selectedSkin != null)
            {
                settings.UISettings.Skin = selectedSkin.ToString();
            }

            // Each task's times are converted from HH:mm text to minutes, so "07:45" becomes 465.
            // Text that cannot be parsed becomes 0. Only the shutdown task is marked as
            // time-started.
            var shutDownTask = new SystemTaskSetting { EventStartType = SystemEventStartType.Time, EventType = SystemEventType.Shutdown, BeginTime = ToTimeSpan(ShutDownEventTime.Text).TotalMinutes, IsEnabled = ShutDownEventEnabled.IsChecked == true };
            var sleepTask = new SystemTaskSetting { EventType = SystemEventType.IdleSleep, BeginTime = ToTimeSpan(SleepEventBeginTime.Text).TotalMinutes, EndTime = ToTimeSpan(SleepEventEndTime.Text).TotalMinutes, IsEnabled = SleepEventEnabled.IsChecked == true };
            var hibernateTask = new SystemTaskSetting { EventType = SystemEventType.IdleHibernate, BeginTime = ToTimeSpan(HibernateEventBeginTime.Text).TotalMinutes, EndTime = ToTimeSpan(HibernateEventEndTime.Text).TotalMinutes, IsEnabled = HibernateEventEnabled.IsChecked == true };
            var rebootTask = new SystemTaskSetting { EventType = SystemEventType.LowMemoryReboot, EventStartType = SystemEventStartType.ServiceStart };
            // The low memory task marks its start as service start. TryParse sets converterValue
            // to 0 on failure, and the task is then saved disabled even if its checkbox is ticked.
            bool converted = int.TryParse(LowMemoryEventPeriod.Text, out converterValue);
            
            rebootTask.BeginTime = converterValue;
            rebootTask.Options = LowMemoryEventLimit.Text;
            rebootTask.IsEnabled = LowMemoryEventEnabled.IsChecked == true && converted;
            var screenOffTask = new SystemTaskSetting { EventType = SystemEventType.IdleScreenOff, BeginTime = ToTimeSpan(ScreenOffEventBeginTime.Text).TotalMinutes, EndTime = ToTimeSpan(ScreenOffEventEndTime.Text).TotalMinutes, IsEnabled = ScreenOffEventEnabled.IsChecked == true };
            var rebootOnNoClickTask = new SystemTaskSetting { EventType = SystemEventType.RebootOnNoClick, BeginTime = ToTimeSpan(RebootOnNoClickEventBeginTime.Text).TotalMinutes, EndTime = ToTimeSpan(RebootOnNoClickEventEndTime.Text).TotalMinutes, Options = RebootOnNoClickEventPeriod.Text, IsEnabled = RebootOnNoClickEventEnabled.IsChecked == true };

            // The whole task list is replaced with these six entries, so any other task settings
            // previously held are dropped.
            settings.SystemTaskSettings.Settings = new[] { shutDownTask, sleepTask, hibernateTask, rebootTask, screenOffTask, rebootOnNoClickTask };

            // Settings are saved first, and the system tasks are dispatched again afterwards, so
            // the schedule is rebuilt after the new task list is in place.
            ModuleContext.SettingsManager.Save();

            SystemTaskDispatcher.Dispatch();

        }

        #endregion SaveSetting

        #region Reinitialization

        private void Reinitialization()
        {
            try
            {
                // The validator is closed and then opened again. Any exception is only logged. If
                // Close throws, Open is not attempted.
                ModuleContext.CashValidator.Close();

                ModuleContext.CashValidator.Open();
            }
            catch (Exception exc)
            {
                BaseContentControl.Logger.Error(exc.Message);
            }
        }

        #endregion Reinitialization

        #region Convert time to string

        private string TimeToString(double time)
        {
            // Only the hours and minutes components are used. For example, 90 minutes gives
            // "01:30", and the whole days of a value of 1440 or more are dropped.
            var timeSpan = TimeSpan.FromMinutes(time);
            return string.Format("{0:00}:{1:00}", timeSpan.Hours, timeSpan.Minutes);
        }

        private TimeSpan ToTimeSpan(string time)
        {
            try
            {
                // The text is split on colons, and only the first two parts are read as hours and
                // minutes in the current culture. Any further parts are ignored.
                var split = time.Split(':');  //00:00
                var hourse = Convert.ToInt32(split[0]);  //convert hours from parse
                var minutes = Convert.ToInt32(split[1]);  //convert minutes from parse
                return new TimeSpan(0, hourse, minutes, 0);
            }
            catch (Exception)
            {
                // Any failure, such as null text, no colon or a non-numeric part, yields a zero
                // TimeSpan, which the callers store as 0 minutes.
                return new TimeSpan();
            }
        }

        #endregion Convert time to string

        public ServiceMenuEditConfig()
        {
            // InitializeComponent must run first because FillControls writes to the named controls
            // it creates.
            InitializeComponent();

            FillControls();
        }

        #region Navigation

        /// <summary>
        ///     BackClick - back page navigation
        /// </summary>
        private void BackClick(object sender,
            RoutedEventArgs e)
        {
            
            // Leaves without calling SaveSetting, so any edits on the page are discarded.
            BackPage();
        }
        private void BackPage()
        {
            // Navigation works by replacing the screen content with a new service menu base page.
            UIDispatcher.ScreenContent = new ServiceMenuBase();
        }

        #endregion Navigation

        #region Actions

        /// <summary>
        ///     SaveSettingsClick - Сохранение настроек, КФГ
        /// </summary>
        private void SaveSettingsClick(object sender, RoutedEventArgs e)
        {
            // The page is left only after SaveSetting returns. An exception thrown while saving
            // would keep the user on this page.
            SaveSetting();
            BackPage();
        }

        /// <summary>
        ///     UpPriority - приоритет выходе в сеть
        /// </summary>
        private void UpPriority(object sender, RoutedEventArgs e)
        {
            var selectedInterface = NetworkInterfacesList.SelectedValue as INetworkInterfaceWrapper;
            var itemSource = NetworkInterfacesList.ItemsSource as ObservableCollection<INetworkInterfaceWrapper>;

            if (selectedInterface != null && itemSource != null)
            {
                // The item is removed and reinserted one position higher, clamped at the top.
                // Index 2 moves to 1, and index 0 stays at 0. The selection then follows the moved
                // item.
                var index = itemSource.IndexOf(selectedInterface);

                itemSource.RemoveAt(index);

                var newIndex = Math.Max(index - 1, 0);

                itemSource.Insert(newIndex, selectedInterface);

                NetworkInterfacesList.SelectedIndex = newIndex;
            }
        }

        /// <summary>
        ///     DownPriority - приоритет выходе в сеть
        /// </summary>
        private void DownPriority(object sender, RoutedEventArgs e)
        {
            var selectedInterface = NetworkInterfacesList.SelectedValue as INetworkInterfaceWrapper;
            var itemSource = NetworkInterfacesList.ItemsSource as ObservableCollection<INetworkInterfaceWrapper>;

            if (selectedInterface != null && itemSource != null)
            {
                var index = itemSource.IndexOf(selectedInterface);

                // The target index is computed before removal and clamped to the last index. With
                // three items, index 1 becomes 2, and after the removal Insert(2) appends the item
                // at the end. The last item stays where it is.
                var newIndex = Math.Min(index + 1, itemSource.Count - 1);

                itemSource.RemoveAt(index);

                itemSource.Insert(newIndex, selectedInterface);

                NetworkInterfacesList.SelectedIndex = newIndex;
            }
        }

        #endregion Actions

        #region LogMouseUp

        private void LogMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var actionButton = sender as FrameworkElement;
            // Logs the name of the element that raised the mouse-up event.
            BaseContentControl.Logger.Info("Action log: " + actionButton.Name + "clicked.");
        }
        #endregion LogMouseUp
    }
}
