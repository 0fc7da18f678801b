/*
 * Holds the whole kiosk configuration as one object that XmlSerializer writes to and reads from
 * the settings file. It has scalar options plus one object per area: network, printers, UI,
 * validator, system events, image cache and logger. Each field starts with its default, so values
 * absent from the file keep these defaults after deserialization. Most setters return early when
 * the value is unchanged and otherwise raise PropertyChanged, so bound WPF views follow edits. The
 * settings manager compares the stored Version with the static CurrentVersion to decide whether a
 * file must be migrated.
 */
using System;
using System.ComponentModel;
using SettingsConfig.Annotations;
using SettingsConfig.Properties;
using SettingsConfig.Sections;

namespace SettingsConfig
{
    [Serializable]
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// This is static, so XmlSerializer never writes it; only the instance Version travels with
        /// the file.
        /// </summary>
        private static int _currentVersion = 5;

        private int _notSendPaymentsLimit = 5;

        /// <summary>
        /// Read from the file. When it is below CurrentVersion, the manager carries printer values
        /// forward and then stamps CurrentVersion before saving.
        /// </summary>
        public int Version { get; set; }
        public static int CurrentVersion { get { return _currentVersion; } set { _currentVersion = value; } }

        public int NotSendPaymentsLimit
        {
            get { return _notSendPaymentsLimit; }
            set
            {
                // Change notification fires only when the value actually differs, so reassigning
                // the same number raises nothing.
                if (_notSendPaymentsLimit == value)
                    return;

                _notSendPaymentsLimit = value;
                NotifyPropertyChanged("NotSendPaymentsLimit");
            }
        }

        private bool _useBarcodeScanner;

        public bool UseBarcodeScanner
        {
            get { return _useBarcodeScanner; }
            set
            {
                if (_useBarcodeScanner == value)
                    return;

                _useBarcodeScanner = value;
                NotifyPropertyChanged("UseBarcodeScanner");
            }
        }

        private bool _syncTimeOnEncashment;

        public bool SyncTimeOnEncashment
        {
            get { return _syncTimeOnEncashment; }
            set
            {
                if (_syncTimeOnEncashment == value)
                    return;

                _syncTimeOnEncashment = value;
                NotifyPropertyChanged("SyncTimeOnEncashment");
            }
        }
        /// <summary>
        /// Unlike the other options, this setter raises no PropertyChanged, so bound views do not
        /// see changes made through it.
        /// </summary>
        private int _dbCachePages = 5000;

        public int DbCachePages
        {
            get { return _dbCachePages; }
            set { _dbCachePages = value; }
        }

        private String[] _autorunItems = {"EloDkMon.exe", "EloPCap_Driver.exe"};

        public string[] AutorunItems
        {
            get { return _autorunItems; }
            set
            {
                // This compares array references, not contents: a new array with identical items
                // still replaces the field and notifies.
                if (_autorunItems == value)
                    return;

                _autorunItems = value;
                NotifyPropertyChanged("AutorunItems");
            }
        }

        /// <summary>
        /// Section objects are compared by reference, so only assigning a different instance
        /// notifies. Edits made inside a section are not reported by this class.
        /// </summary>
        private NetworkSettings _networkSettings = new NetworkSettings();
        public NetworkSettings NetworkSettings
        {
            get { return _networkSettings; }
            set
            {
                if (_networkSettings == value)
                    return;

                _networkSettings = value;
                NotifyPropertyChanged("NetworkSettings");
            }
        }

        private PrintersSettings _printersSettings = new PrintersSettings();
        public PrintersSettings PrintersSettings
        {
            get { return _printersSettings; }
            set
            {
                if (_printersSettings == value)
                    return;

                _printersSettings = value;
                NotifyPropertyChanged("PrintersSettings");
            }
        }

        private UISettings _uiSettings = new UISettings();
        public UISettings UISettings
        {
            get { return _uiSettings; }
            set
            {
                if (_uiSettings == value)
                    return;

                _uiSettings = value;
                NotifyPropertyChanged("UISettings");
            }
        }

        private ValidatorSettings _validatorSettings = new ValidatorSettings();
        public ValidatorSettings ValidatorSettings
        {
            get {return _validatorSettings; }
            set
            {
                if (_validatorSettings == value)
                    return;

                _validatorSettings = value;
                NotifyPropertyChanged("ValidatorSettings");
            }
        }

        private SystemEventSettings _systemTaskSettings = new SystemEventSettings();

        public SystemEventSettings SystemTaskSettings
        {
            get { return _systemTaskSettings; }
            set
            {
                if (_systemTaskSettings == value)
                    return;

                _systemTaskSettings = value;
                NotifyPropertyChanged("SystemTaskSettings");
            }
        }

        private ImageCacheSettings _imageCacheSettings = new ImageCacheSettings();

        public ImageCacheSettings ImageCacheSettings
        {
            get { return _imageCacheSettings; }
            set
            {
                // Equals(object, object) is used here, so a type that overrides Equals can
                // suppress notification for an equal but distinct instance.
                if (Equals(value, _imageCacheSettings))
                    return;

                _imageCacheSettings = value;
                NotifyPropertyChanged("ImageCacheSettings");
            }
        }

        private LoggerSettings _loggerSettings = new LoggerSettings();

        public LoggerSettings LoggerSettings
        {
            get { return _loggerSettings; }
            set
            {
                if (Equals(value, _loggerSettings))
                    return;

                _loggerSettings = value;
                NotifyPropertyChanged("LoggerSettings");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name on the calling thread. Nothing
        /// happens when no handler is attached.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
