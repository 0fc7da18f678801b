/*
 * An observable collection that keeps at most Limit items, 20 by default, by removing the oldest
 * items from the front whenever a change is reported or the limit is set. AddRange inserts all
 * items silently and then raises a single Reset, which trims the collection before listeners see
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Dispatcher.Collections
{
    public class LimitedCollection<T> : ObservableCollection<T>
    {
        private bool suspendChangedNotification;

        private int limit = 20;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!suspendChangedNotification)
            {
                var countBefore = this.Count;
                TrimLimitedValues();
                if (this.Count != countBefore)
                    e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                base.OnCollectionChanged(e);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            suspendChangedNotification = true;
            
            try
            {
                // Insertions here report no changes because the flag is set; if enumeration
                // throws, the finally block still clears the flag and raises the Reset.
                foreach (var item in items)
                    InsertItem(this.Count, item);
            }
            finally
            {
                suspendChangedNotification = false;
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                OnCollectionChanged(args);
            }
        }
        
        public int Limit
        {
            get { return limit; }
            set
            {
                limit = value;
                TrimLimitedValues();
            }
        }

        private void TrimLimitedValues()
        {
            var currentLimit = Limit;

            if (this.Count > currentLimit)
            {
                suspendChangedNotification = true;

                // For example, with a limit of 20 and 23 items after AddRange, there are 3
                // removals at index 0, which keeps the 20 newest items.
                var removeAmount = this.Count - currentLimit;

                for (int i = 0; i < removeAmount; i++)
                    this.RemoveAt(0);

                suspendChangedNotification = false;
            }
        }
    }
}
