/*
 * Serializable setting that pairs a network interface name with a priority. Each setter stores its
 * value and raises PropertyChanged with the property's name, so bound WPF views refresh.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Interfaces.Network
{
    [Serializable]
    public class NetworkInterfaceSetting : INetworkInterfaceSetting, INotifyPropertyChanged
    {
        private int priority;

        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public int Priority
        {
            get { return priority; }
            set
            {
                priority = value;
                NotifyPropertyChanged("Priority");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed on another thread between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
