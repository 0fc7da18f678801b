/*
 * Holds the meter readings and flags entered on the counters page. Every setter mirrors its value
 * into UserVariables under a fixed name and raises notifications for the computed properties that
 * depend on it. The decimal setters always write and notify, even when the value is unchanged. The
 * bool setters act only on a real change. A flag never set to true is therefore never written to
 * UserVariables at all. SydaRenDataClass later reads Difference, IsPrivileged and IsCountrySide
 * from this model.
 */
using Dispatcher.Controls;
using System;

namespace Dispatcher.Xaml.SydaRen.Models
{
    public class CountersEnterVM : PageVM
    {
        private decimal previousValue;
        private decimal currentValue;
        private bool isPrivileged;
        private bool isGas;
        private bool isElectricity;
        private bool isCountrySide;

        public decimal PreviousValue
        {
            get { return previousValue; }
            // Difference and NextButtonEnabled are computed from this value, so they are announced
            // here as well.
            set
            {
                previousValue = value;
                UserVariables["old_counter_value"] = value;
                NotifyPropertyChanged("PreviousValue");
                NotifyPropertyChanged("Difference");
                NotifyPropertyChanged("NextButtonEnabled");
            }
        }

        public decimal CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                UserVariables["new_counter_value"] = value;
                NotifyPropertyChanged("CurrentValue");
                NotifyPropertyChanged("Difference");
                NotifyPropertyChanged("NextButtonEnabled");
            }
        }

        public decimal Difference
        {
            get
            {
                // Clamped at zero. A previous reading of 1200 and a current one of 1150 give 0,
                // not -50. A lower new reading therefore keeps NextButtonEnabled false instead of
                // producing a negative charge.
                return Math.Max(0, CurrentValue - PreviousValue);
            }
        }

        public bool IsGas
        {
            get { return isGas; }
            set
            {
                if (isGas != value)
                {
                    isGas = value;
                    UserVariables["is_gas"] = value;
                    NotifyPropertyChanged("IsGas");
                    NotifyPropertyChanged("NextButtonEnabled");
                }
            }
        }

        public bool IsElectricity
        {
            get { return isElectricity; }
            set
            {
                if (isElectricity != value)
                {
                    isElectricity = value;
                    UserVariables["is_electricity"] = value;
                    NotifyPropertyChanged("IsElectricity");
                    NotifyPropertyChanged("NextButtonEnabled");
                }
            }
        }

        public bool IsPrivileged
        {
            get { return isPrivileged; }
            // Unlike the readings, this flag and IsCountrySide notify nothing else. Their effect
            // only appears when SydaRenDataClass reads them to compute the charge.
            set
            {
                if (isPrivileged != value)
                {
                    isPrivileged = value;
                    UserVariables["is_privileged"] = value;
                    NotifyPropertyChanged("IsPrivileged");
                }
            }
        }

        public bool IsCountrySide
        {
            get { return isCountrySide; }
            set
            {
                if (isCountrySide != value)
                {
                    isCountrySide = value;
                    UserVariables["is_countryside"] = value;
                    NotifyPropertyChanged("IsCountrySide");
                }
            }
        }

        public bool NextButtonEnabled
        {
            get
            {
                // True only when the consumption is strictly positive. Equal readings keep the
                // next button disabled.
                return Difference > 0;
            }
        }
    }
}
