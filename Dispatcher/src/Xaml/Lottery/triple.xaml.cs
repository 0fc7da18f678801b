/*
 * Triple lottery page: it sets TripleVM as both the base ViewModel and the DataContext before base
 * initialization, and it keeps the default jackpot fetch on load.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Xaml.Lottery.Models;

namespace Dispatcher.Xaml.Lottery
{
    public partial class Triple : Base.LotteryPage
    {
        public Triple()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            LotteryVM model = base.ViewModel = VariableCachedData.ModelFor<TripleVM>();
            DataContext = model;
            
            base.OnInitialized(e);
        }
    }
}
