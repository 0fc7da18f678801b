/*
 * Computes the amount owed for the consumption held in the cached CountersEnterVM. It picks the
 * countryside or general tariff and splits the consumption across four SydaRenTariffResult rows:
 * a benefit row and three limit tiers. The rows are filled once, in the constructor. Because
 * TotalSum and CanGoNext are computed, they are announced by hand after the rows are set. Pressing
 * next stores TotalSum as the fixed price of the current item before moving on to payment.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.SydaRen.Models;
using System;

namespace Dispatcher.Xaml.SydaRen
{
    /// <summary>
    /// Interaction logic for SydaRenData.xaml
    /// </summary>
    public partial class SydaRenDataClass : Page
    {
        /// <summary>
        /// These four result objects are created once and never replaced, so bindings to them stay
        /// valid. Only their Used and Rate values change.
        /// </summary>
        private readonly SydaRenTariffResult benefitResult = new SydaRenTariffResult();
        private readonly SydaRenTariffResult firstLimitResult = new SydaRenTariffResult();
        private readonly SydaRenTariffResult secondLimitResult = new SydaRenTariffResult();
        private readonly SydaRenTariffResult thirdLimitResult = new SydaRenTariffResult();

        public SydaRenDataClass()
        {
            InitializeComponent();

            FillData();
        }

        private void FillData()
        {
            // Assumes the counters page has already cached its model. The consumption and the
            // privilege and countryside flags are read from it here.
            var dataSource = VariableCachedData.ModelFor<CountersEnterVM>();
            if (dataSource.IsCountrySide)
            {
                var tariff = SydaRenHelper.CountrysideTariff;
                // When the tariff is missing, all rows stay at zero. TotalSum is then 0 and
                // CanGoNext is false, so the customer cannot continue.
                if (tariff != null)
                {
                    CalculateTariff(tariff, dataSource.Difference, dataSource.IsPrivileged, isCountrySide: true);
                }
                else
                {
                    Logger.Error("Тариф для сельской местности не найден");
                }
            }
            else
            {
                var tariff = SydaRenHelper.GeneralTariff;
                if (tariff != null)
                {
                    CalculateTariff(tariff, dataSource.Difference, dataSource.IsPrivileged, isCountrySide: false);
                }
                else
                {
                    Logger.Error("Тариф для квартир не найден");
                }
            }

            NotifyPropertyChanged("TotalSum");
            NotifyPropertyChanged("CanGoNext");
        }


        /// <summary>
        /// All four rates are set whatever the branch, so every row shows its price. Only the Used
        /// values decide which rows count toward the total.
        /// </summary>
        private void CalculateTariff(SydaRenTariff tariff, decimal used, bool hasBenefit, bool isCountrySide = false)
        {
            FirstLimitResult.Rate = tariff.FirstLimitPrice;
            SecondLimitResult.Rate = tariff.SecondLimitPrice;
            ThirdLimitResult.Rate = tariff.ThirdLimitPrice;
            BenefitResult.Rate = tariff.BenefitPrice;

            // A privileged customer pays the benefit rate for the whole consumption, and the tier
            // rows keep Used at zero.
            if (hasBenefit)
            {
                BenefitResult.Used = used;
            }
            else
            {
                // The first tier covers 150 units in the countryside and 100 otherwise. The second
                // tier makes the first two together reach 600: 450 or 500 units.
                var firstLimitValue = isCountrySide
                    ? 150
                    : 100;
                var secondLimitValue = 600 - firstLimitValue;

                // Worked example for general housing with 750 units used: the first tier takes
                // min(750, 100) = 100, leaving 650. The second takes min(650, 500) = 500, leaving
                // 150, and that 150 goes to the third tier.
                FirstLimitResult.Used = Math.Min(used, firstLimitValue);
                used = used - FirstLimitResult.Used;

                SecondLimitResult.Used = Math.Min(used, secondLimitValue);
                used = used - SecondLimitResult.Used;

                // Whatever is left above 600 falls into the third tier with no upper bound. Below
                // the limits it is zero.
                ThirdLimitResult.Used = used;
            }
        }

        public SydaRenTariffResult BenefitResult
        {
            get
            {
                return benefitResult;
            }
        }

        public SydaRenTariffResult FirstLimitResult
        {
            get
            {
                return firstLimitResult;
            }
        }

        public SydaRenTariffResult SecondLimitResult
        {
            get
            {
                return secondLimitResult;
            }
        }

        public SydaRenTariffResult ThirdLimitResult
        {
            get
            {
                return thirdLimitResult;
            }
        }

        private void SaveData()
        {
            // Must run before the payment page loads, since that is where the computed amount
            // reaches the current service item.
            ClientServiceManager.CurrentItem.SetFixedPrice(TotalSum);
        }

        public decimal TotalSum
        {
            get
            {
                // Each row's Total is Used × Rate. For example, 100 units at rate 2 plus 500 at 3
                // plus 150 at 4 gives 200 + 1500 + 600 = 2300.
                return BenefitResult.Total
                     + FirstLimitResult.Total
                     + SecondLimitResult.Total
                     + ThirdLimitResult.Total;
            }
        }

        public bool CanGoNext
        {
            get
            {
                return TotalSum > 0;
            }
        }

        private void NextMouseUp(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveData();
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
