/*
 * Bet state of a lottery page, kept for the client session by VariableCachedData: the jackpot the
 * server reported. The games add the numbers they let the customer pick; the bet goes to the
 * server in the user variables, like every other requisite.
 */
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Lottery.Models
{
    public class LotteryVM : PageVM
    {
        private string jackpotText;

        /// <summary>
        /// Set by the page from "jackpot_amount" when the jackpot request completes.
        /// </summary>
        public string JackpotText
        {
            get { return jackpotText; }
            set
            {
                jackpotText = value;
                NotifyPropertyChanged("JackpotText");
            }
        }
    }

    public class SecondVM : LotteryVM
    {
    }

    public class TripleVM : LotteryVM
    {
    }
}
