using System.ComponentModel;
using Dispatcher.Annotations;

namespace Dispatcher.Xaml.SydaRen.Models
{
    /// <summary>
    /// One row of the charge breakdown: the amount used, its rate and their product. Notifications
    /// for Total are raised from both setters, because Total has no stored value of its own.
    /// </summary>
    public class SydaRenTariffResult: INotifyPropertyChanged
    {
        private decimal used;

        private decimal rate;

        public decimal Used
        {
            get
            {
                return used;
            }
            set
            {
                // Assigning an equal value raises no events.
                if (value != used)
                {
                    used = value;
                    NotifyPropertyChanged("Used");
                    NotifyPropertyChanged("Total");
                }
            }
        }

        public decimal Rate
        {
            get
            {
                return rate;
            }
            set
            {
                if (value != rate)
                {
                    rate = value;
                    NotifyPropertyChanged("Rate");
                    NotifyPropertyChanged("Total");
                }
            }
        }

        public decimal Total 
        { 
            get 
            { 
                // For example, 500 units at rate 3 give 1500. The value is recomputed on each
                // read.
                return Used * Rate;
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
