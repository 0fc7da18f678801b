/*
 * Keno: the customer picks from one to MaxPicked numbers of 1..NumbersCount on the number selector.
 * Each pick or unpick writes the picked numbers, ascending and comma-separated, to the "numbers"
 * user variable that the validation sends; a pick beyond MaxPicked is undone. Next is enabled while
 * at least one number is picked.
 */
using System.ComponentModel;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Lottery.Models
{
    public class KenoVM : LotteryVM
    {
        public const int NumbersCount = 80;
        public const int MaxPicked = 10;

        public KenoVM()
        {
            Numbers = Enumerable.Range(1, NumbersCount).Select(o => new LotteryNumber(o)).ToArray();
            foreach (var number in Numbers)
                number.PropertyChanged += NumberPicked;
        }

        public LotteryNumber[] Numbers { get; private set; }

        public int[] PickedNumbers
        {
            get { return Numbers.Where(o => o.IsSelected).Select(o => o.Number).ToArray(); }
        }

        private void NumberPicked(object sender, PropertyChangedEventArgs e)
        {
            var picked = PickedNumbers;
            if (picked.Length > MaxPicked)
            {
                ((LotteryNumber)sender).IsSelected = false;
                return;
            }
            UserVariables["numbers"] = picked.AggregatedStringWithSeparator(",");
            NextButtonEnabled = picked.Length > 0;
            NotifyPropertyChanged("PickedNumbers");
        }
    }

    /// <summary>
    /// One number of the selector; IsSelected follows its item on the selector.
    /// </summary>
    public class LotteryNumber : INotifyPropertyChanged
    {
        private bool isSelected;

        public LotteryNumber(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
