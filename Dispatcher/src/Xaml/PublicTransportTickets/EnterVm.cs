/*
 * Holds the public-transport ticket choice: it loads the regular and discounted prices from the
 * service dictionary, tracks the two counts, mirrors each count into user variables and derives
 * the total and whether the customer may proceed. A zero for either price logs a warning, shows
 * message 1691 and blocks proceeding for the life of this model.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;
using Dispatcher.Properties;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PublicTransportTickets
{
    public class EnterVm : PageVM
    {
        /// <summary>
        /// Set only in the constructor, so once a price is missing CanProceed stays false whatever
        /// the counts become.
        /// </summary>
        readonly bool isFailed;

        public EnterVm()
        {
            StandartCost = ServiceDictionary.GetValue<decimal>("StandartCost");
            BenefitCost = ServiceDictionary.GetValue<decimal>("BenefitCost");

            // Zero stands for no price here, so either price being 0 blocks the page.
            if (StandartCost == decimal.Zero || BenefitCost == decimal.Zero)
            {
                Logger.Warn("Не удалось получить цену для стандартного или льготного билетов");
                isFailed = true;
                UIDispatcher.ShowTextMessageBox(1691,30);
            }
        }

        public decimal StandartCost
        {
            get { return standartCost; }
            set
            {
                if (standartCost != value)
                {
                    standartCost = value;
                    NotifyPropertyChanged("StandartCost");
                }
            }
        }
        public decimal BenefitCost
        {
            get { return benefitCost; }
            set
            {
                if (benefitCost != value)
                {
                    benefitCost = value;
                    NotifyPropertyChanged("BenefitCost");
                }
            }
        }

        private int standartCount;
        public int StandartCount
        {
            get { return standartCount; }
            set
            {
                if (standartCount != value)
                {
                    standartCount = value;
                    NotifyPropertyChanged("StandartCount");
                    NotifyPropertyChanged("TotalAmount");
                    NotifyPropertyChanged("TicketsSelected");
                    NotifyPropertyChanged("CanProceed");
                    // The user variable is written only on a change, so it stays unset until the
                    // count first moves away from 0.
                    UserVariables["standart_count"] = value;
                }
            }
        }

        private int benefitCount;
        public int BenefitCount
        {
            get { return benefitCount; }
            set
            {
                if (benefitCount != value)
                {
                    benefitCount = value;
                    NotifyPropertyChanged("BenefitCount");
                    NotifyPropertyChanged("TotalAmount");
                    NotifyPropertyChanged("TicketsSelected");
                    NotifyPropertyChanged("CanProceed");
                    UserVariables["benefit_count"] = value;
                }
            }
        }

        private decimal standartCost;
        private decimal benefitCost;


        /// <summary>
        /// e.g. regular 40 × 3 plus discounted 20 × 2 gives 160.
        /// </summary>
        public decimal TotalAmount { get { return StandartCost * StandartCount + BenefitCost * BenefitCount; } }

        public bool TicketsSelected { get { return StandartCount + BenefitCount > 0; } }

        /// <summary>
        /// Needs at least one ticket of either kind and both prices loaded.
        /// </summary>
        public bool CanProceed { get { return TicketsSelected && !isFailed; } }
    }
}
