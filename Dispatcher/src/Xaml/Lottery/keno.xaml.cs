/*
 * Keno lottery page: it uses the same setup as the other lottery pages with KenoVM, and it sends
 * no jackpot request on load.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Xaml.Lottery.Models;

namespace Dispatcher.Xaml.Lottery
{
    public partial class Keno : Base.LotteryPage
    {
        public Keno()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            needJackpotFetch = false;
            LotteryVM model = base.ViewModel = VariableCachedData.ModelFor<KenoVM>();
            DataContext = model;
            
            base.OnInitialized(e);
        }
    }
}
