/*
 * Drives the service search screen: it loads all searchable services once, filters them on each
 * text change, ranks the matches and shows them six per page with previous and next commands.
 * Loading ends by searching whatever text is already typed. While a search runs, the keyboard is
 * detached and further text changes are ignored. Setting SearchSource resets the page, and the
 * page setter raises notifications for every derived property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using System.Windows.Input;
using Dispatcher.Controls;
using Utilities.ExtensionHelpers;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Controls.Commands;
using Garvifen.Common.BusinessObjects;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;
using PostSharp.Patterns.Threading;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Helpers;
using System.Windows;
using System.Globalization;

namespace Dispatcher.Xaml.Search
{
    public class SearchPageVM : PageVM
    {
        /// <summary>
        /// Length of the last searched text; zero forces the next search to scan all services.
        /// </summary>
        private int currentSymbolsCount;
        private string currentSearchText;
        /// <summary>
        /// Filled once by LoadSearchInfo; the same SearchItem objects are reused by every search,
        /// which overwrites their Position and Length.
        /// </summary>
        private SearchItem[] services;
        private const int ShowItemsCount = 6;
        private volatile bool servicesLoaded;
        private volatile bool searchInProgress;
        private IEnumerable<SearchItem> searchSource;
        private int pageOffset;
        private ExtTextBox textBox;

        public SearchPageVM()
        {
            // [Dispatched] (no weaver here): the load is posted to the UI thread's queue, so it
            // runs once the page has handed over its Keyboard and TextBox.
            Application.Current.Dispatcher.BeginInvoke(new Action(LoadSearchInfo));

            PreviousResultsCommand = new RelayCommand(o =>
            {
                if (PageOffset <= 0)
                {
                    return;
                }
                PageOffset--;
            },
            o => PreviousButtonActive);

            // The last page index is (count − 1) / 6 with integer division: 13 results give pages
            // 0 to 2, and 0 results give 0.
            NextResultsCommand = new RelayCommand(o =>
            {
                if (PageOffset >= (SearchSource.SafeCount() - 1) / ShowItemsCount)
                {
                    return;
                }
                PageOffset++;
            },
            o => NextButtonActive);
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public IEnumerable<SearchItem> SearchSource
        {
            get { return searchSource; }

            set
            {
                searchSource = value;
                PageOffset = 0;
                NotifyPropertyChanged("SearchSource");
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public int PageOffset
        {
            get { return pageOffset; }

            // SearchSource notifies only itself, so this setter refreshes everything derived from
            // the page and the results, including DisplayItems and the button states.
            private set
            {
                pageOffset = value;
                NotifyPropertyChanged("PageOffset");
                NotifyPropertyChanged("IsTextEntered");
                NotifyPropertyChanged("IsResultFound");
                NotifyPropertyChanged("DisplayItems");
                NotifyPropertyChanged("PreviousButtonActive");
                NotifyPropertyChanged("NextButtonActive");
            }
        }

        public TextKeyboard Keyboard { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public ExtTextBox TextBox
        {
            get { return textBox; }

            set
            {
                // Moves the TextChanged subscription to the new box so only the current one drives
                // searches.
                if (!Equals(textBox, value))
                {
                    if (textBox != null)
                    {
                        textBox.TextChanged -= TbxSearchTextChanged;
                    }

                    textBox = value;

                    if (textBox != null)
                    {
                        textBox.TextChanged += TbxSearchTextChanged;
                    }
                }
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public ICommand PreviousResultsCommand { get; private set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public ICommand NextResultsCommand { get; private set; }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool PreviousButtonActive
        {
            get
            {
                return PageOffset > 0;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool NextButtonActive
        {
            get
            {
                return PageOffset < (SearchSource.SafeCount() - 1) / ShowItemsCount;
            }
        }

        public bool IsTextEntered
        {
            get
            {
                // Requires TextBox to be set before it is read.
                return !string.IsNullOrEmpty(TextBox.Text);
            }
        }

        public bool IsResultFound
        {
            get
            {
                return SearchSource != null && SearchSource.Any();
            }
        }

        [Dispatched]
        private void TriggerSearch()
        {
            if (searchInProgress)
            {
                return;
            }

            Search(TextBox.Text);
        }

        [Dispatched]
        private void LoadSearchInfo()
        {
            services =
                DBContext.ServiceManager.ServicesForSearch.Select(i => new SearchItem(i)).ToArray();

            // Set before searching so later text changes are no longer dropped.
            servicesLoaded = true;
            // Emulate user input.
            TriggerSearch();
        }

        // ReSharper disable once InconsistentNaming
        [Dispatched]
        private void Search(string searchText)      
        {
            // Set first so text changes raised during the search are ignored; the finally block
            // clears it and reattaches the keyboard even on early return or exception.
            searchInProgress = true;

            // Disable keyboard.
            ChangeKeyboardState(false);

            try
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    // Nothing to search.
                    currentSymbolsCount = 0;
                    SearchSource = null;
                    return;
                }

                // A longer text containing the previous text can only match among the previous
                // matches, so those are rescanned; any other text, or a first search, scans all
                // services. Example: "ab" then "abc" filters the "ab" results, while "abc" then
                // "ab" scans everything.
                IEnumerable<SearchItem> searchScope;

                // Analize for cache search.
                if (currentSymbolsCount >= searchText.Length || currentSymbolsCount == 0 || currentSearchText == null
                    || searchText.IndexOf(currentSearchText, StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    // SearchScope = all services.
                    searchScope = services;
                }
                else
                {
                    // SearchScope = last search results.
                    searchScope = SearchSource;
                }

                currentSymbolsCount = searchText.Length;
                currentSearchText = searchText;

                var results = new List<SearchItem>();
                // Search in results scope.
                foreach (var searchServiceItem in searchScope)
                {
                    var searchItem = searchServiceItem;
                    // Case-insensitive substring match; "gas" in "City Gas" gives Position 5 and
                    // Length 3, marking the matched part.
                    var offset = searchItem.DisplayText.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase);
                    if (offset >= 0)
                    {
                        searchItem.Position = offset;
                        searchItem.Length = searchText.Length;
                        results.Add(searchServiceItem);
                    }
                }

                // Search by ID.
                foreach (var searchServiceItem in services.Except(results))
                {
                    if (
                        string.Equals(
                            searchServiceItem.ServiceID.ToString(CultureInfo.InvariantCulture),
                            searchText,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        searchServiceItem.Position = 0;
                        searchServiceItem.Length = 0;
                        results.Add(searchServiceItem);
                    }
                }

                // Most-paid first, ties broken by earlier match position; the ordering is
                // deferred, so it is re-evaluated each time it is read.
                SearchSource = results.OrderByDescending(o => o.PaymentCount).ThenBy(o => o.Position);
            }
            finally
            {
                searchInProgress = false;
                ChangeKeyboardState(true);
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        // ReSharper disable once UnusedMember.Global
        public IEnumerable<SearchItem> DisplayItems
        {
            get
            {
                // Page 2 shows results 12 to 17, fewer on the last page; null when there are no
                // results.
                return SearchSource?.Skip(PageOffset * ShowItemsCount).Take(ShowItemsCount).ToArray();
            }
        }

        [Dispatched]
        private void ChangeKeyboardState(bool enable)
        {
            Keyboard.AttachedControl = enable ? TextBox : null;
        }

        private void TbxSearchTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Ignores text changes before services are loaded or while a search is running.
            if (searchInProgress || !servicesLoaded)
            {
                return;
            }

            TriggerSearch();
        }
    }
}
