/*
 * Second-of-luck lottery page: it turns off the jackpot request, then sets SecondVM as the base
 * ViewModel and the DataContext before base initialization.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Xaml.Lottery.Models;

namespace Dispatcher.Xaml.Lottery
{
    /// <summary>
    /// Логика взаимодействия для second.xaml
    /// </summary>
    public partial class SecondOfLuck : Base.LotteryPage
    {
        public SecondOfLuck()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {            
            // Set before the page loads, which is when the base reads it.
            needJackpotFetch = false;
            LotteryVM model = base.ViewModel = VariableCachedData.ModelFor<SecondVM>();
            DataContext = model;
            
            base.OnInitialized(e);
        }
    }
}
