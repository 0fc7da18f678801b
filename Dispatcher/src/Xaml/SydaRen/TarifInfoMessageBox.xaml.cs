/*
 * A message box showing the electricity, gas and countryside tariffs. Each property delegates to
 * SydaRenHelper, which reads the setting again on every access. Any of them can be null when its
 * setting is missing or malformed.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Xaml.SydaRen.Models;

namespace Dispatcher.Xaml.SydaRen
{
    /// <summary>
    /// Логика взаимодействия для TarifInfo.xaml
    /// </summary>
    public partial class TarifInfoMessageBox
    {
        public TarifInfoMessageBox()
        {
            InitializeComponent();
        }

        public SydaRenTariff ElectroTariff
        {
            get
            {
                return SydaRenHelper.ElectroTariff;
            }
        }

        public SydaRenTariff GasTariff
        {
            get
            {
                return SydaRenHelper.GasTariff;
            }
        }

        public SydaRenTariff CountrysideTariff
        {
            get
            {
                return SydaRenHelper.CountrysideTariff;
            }
        }
    }
}
