/*
 * A pop-up text keyboard that narrows a per-language list of suggestion entries as text is typed,
 * pages through the matches six at a time, and works out which characters can come next.
 * ShowKeyboard takes the three language lists from its parameters, picks the list for the
 * keyboard's culture, copies the masks and text from the attached input, then filters. Every text
 * change filters again and returns to the first page, and a culture change swaps the active list.
 * FilteredItems, CurrentPage and the paging flags raise notifications together so the bindings
 * stay in step.
 */
using Dispatcher.AnimationKeyboards.AutoComplete;

using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Inputs;

using Dispatcher.Context;

using Interfaces.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using Utilities.ExtensionHelpers;
using System.Linq;

namespace Dispatcher.AnimationKeyboards
{
	/// <summary>
	/// Interaction logic for AutoCompleteKeyboard.xaml
	/// </summary>
	public partial class AutoCompleteKeyboard : PopupContainer, IAnimatableKeyboard
	{
		#region Поля

		private int currentPage;
		/// <summary>
		/// Entries per page; DisplayItems, PageCount and LastPage all depend on it.
		/// </summary>
		private const int DisplayCount = 6;
		/// <summary>
		/// Guards the rebuild of the filtered list in UpdateShownItems.
		/// </summary>
		private readonly object shownLocker = new object();

		private IEnumerable<AutoCompleteEntry> entriesUa;
		private IEnumerable<AutoCompleteEntry> entriesRU;
		private IEnumerable<AutoCompleteEntry> entriesEn;
		/// <summary>
		/// Active list, chosen from the three language lists by UpdateListToCulture; null until one
		/// is chosen.
		/// </summary>
		private IEnumerable<AutoCompleteEntry> autoCompletionList;
		private IList<AutoCompleteEntry> filteredItems = new List<AutoCompleteEntry>();
		private ITextInput attachControl;
		private AutoCompleteEntry selectedEntry;
		
		#endregion

		#region  Методы

		public AutoCompleteKeyboard()
		{
			InitializeComponent();
			KeyBoard.AttachedControl = DisplayTextBox;
			KeyBoard.LayoutChanged += KeyBoardLayoutChanged;
			// The culture handler expects the sender to be the new CultureInfo.
			KeyBoard.CultureChanged += KeyboardCultureChanged;
		}

		private void KeyBoardLayoutChanged(object sender)
		{
			// Bindings re-read the allowed characters whenever the key layout changes.
			this.NotifyPropertyChanged("ValidCharacters");
		}

		private void KeyboardCultureChanged(object sender, EventArgs e)
		{
			UpdateListToCulture(sender as System.Globalization.CultureInfo);
		}

		private void UpdateListToCulture(System.Globalization.CultureInfo culture)
		{
			// A culture other than these three leaves the previously active list in place.
			switch (culture.Name)
			{
				case "en-US":
					autoCompletionList = EntriesEn;
					break;
				case "ru-RU":
					autoCompletionList = EntriesRu;
					break;
				case "uk-UA":
					autoCompletionList = EntriesUa;
					break;
			}

			Logger.DebugFormat("Отображение клавиатуры, культура {0}, кол-во {1}", culture.Name, autoCompletionList.SafeCount());
			// Filters the current text again against the newly chosen list.
			UpdateShownItems(this.Text);
		}
				
		/// <summary>
		/// Сообщение пользователю
		/// </summary>
		public string Message
		{
			get { return TbxMessage.Text; }
			set { TbxMessage.Text = value; }
		}

		/// <summary>
		/// Отображать как пароль
		/// </summary>
		public bool IsPassword
		{
			get { return DisplayTextBox.IsPassword; }
			set { DisplayTextBox.IsPassword = value; }
		}

		/// <summary>
		/// Текущий текст
		/// </summary>
		public string Text
		{
			get { return DisplayTextBox.Text; }
			set { DisplayTextBox.Text = value; }
		}

		/// <summary>
		/// Полная маска ввода
		/// </summary>
		public string FullMask
		{
			get { return DisplayTextBox.FullMask; }
			set { DisplayTextBox.FullMask = value ?? string.Empty; }
		}

		/// <summary>
		/// Законченная маска ввода
		/// </summary>
		public string CompleteMask
		{
			get { return DisplayTextBox.CompleteMask; }
			set { DisplayTextBox.CompleteMask = value ?? string.Empty; }
		}

		/// <summary>
		/// Текущая маска ввода
		/// </summary>
		public string ProcessMask
		{
			get { return DisplayTextBox.ProcessMask; }
			set { DisplayTextBox.ProcessMask = value ?? string.Empty; }
		}

		/// <summary>
		/// Маска отображения введенного текста
		/// </summary>
		public string DisplayPattern
		{
			get { return DisplayTextBox.DisplayPattern; }
			set { DisplayTextBox.DisplayPattern = value ?? string.Empty; }
		}

		public int? MaxChars
		{
			get { return DisplayTextBox.MaxChars; }
			set { DisplayTextBox.MaxChars = value; }
		}

		/// <summary>
		/// Элемент ввода, к которому прикреплена клавиатура
		/// </summary>
		public ITextInput AttachControl
		{
			get { return attachControl; }
			set
			{
				attachControl = value;
				Message = attachControl.Tag != null ? attachControl.Tag.ToString() : string.Empty;
				FullMask = value.FullMask;
				CompleteMask = value.CompleteMask;
				ProcessMask = value.ProcessMask;
				DisplayPattern = value.DisplayPattern;
				Text = value.Text;
				MaxChars = value.MaxChars;

				// Matches the keyboard culture to the interface language each time an input is
				// attached.
				KeyBoard.Culture = ModuleContext.LanguageContext.Culture;
			}
		}

		/// <summary>
		/// Карта возможных символов
		/// </summary>
		public System.Collections.Generic.ICollection<char> ValidCharacters
		{
			get
			{
				// For each keyword that starts with the typed text (ignoring case) and is longer,
				// adds the character right after the prefix. For example, text "ki" with keywords
				// "Kiev" and "Kit" yields 'e' and 't'. Characters keep the keyword's case. A null
				// list gives an empty set.
				var hashset = new System.Collections.Generic.HashSet<char>();

				var currentList = autoCompletionList;
				if (currentList != null)
				{
					var currentLength = DisplayTextBox.Text.Length;
					// With nothing typed, every non-empty keyword adds its first character.
					if (currentLength == 0)
					{
						foreach (var add in currentList
							.SelectMany(entry => entry.KeywordStrings.Where(word => word.Length > currentLength)))
						{
							hashset.Add(add[currentLength]);
						}
					}
					else
					{
						foreach (var add in currentList
							.SelectMany(entry => entry.KeywordStrings.Where(
								word => word.StartsWith(DisplayTextBox.Text, StringComparison.CurrentCultureIgnoreCase) && word.Length > currentLength)))
						{
							hashset.Add(add[currentLength]);
						}
					}
				}

				return hashset;
			}
		}

		/// <summary>
		/// Элементы отображения списка элементов
		/// </summary>
		public IEnumerable<AutoCompleteEntry> DisplayItems
		{
			get
			{
				// For example, with 14 items on page 2 it skips 12 and takes 2.
				return FilteredItems.Skip(CurrentPage * DisplayCount).Take(DisplayCount);
			}
		}

		public IList<AutoCompleteEntry> FilteredItems
		{
			get { return filteredItems; }
			private set
			{
				Logger.DebugFormat("Для отображения: {0}", value.SafeCount());
				filteredItems = value;
				NotifyDisplayItemsChanged();
			}
		}

		/// <summary>
		/// Текущая страница элементов
		/// </summary>
		public int CurrentPage
		{
			get { return currentPage; }
			set
			{
				if (currentPage != value)
				{
					currentPage = value;
					this.NotifyPropertyChanged("CurrentPage");
					NotifyDisplayItemsChanged();
				}
			}
		}

		/// <summary>
		/// Количество полных наборов элементов для отображения
		/// </summary>
		public int PageCount
		{
			get
			{
				// Rounds up: 13 items gives 2 + 1 = 3 pages, 12 gives 2 + 0 = 2, and 0 gives 0.
				return FilteredItems.Count / DisplayCount + Math.Min(FilteredItems.Count % DisplayCount, 1);
			}
		}

		public int LastPage
		{
			// Clamped to 0 so that page 0 stays valid when nothing matches.
			get { return Math.Max(PageCount - 1, 0); }
		}

		public bool CanGoForward
		{
			get { return CurrentPage < LastPage; }
		}

		public bool CanGoBackward
		{
			get { return CurrentPage > 0; }
		}

		public AutoCompleteEntry SelectedEntry
		{
			get { return selectedEntry; }
			set
			{
				if (selectedEntry != value)
				{
					selectedEntry = value;
					// A non-null selection replaces the typed text with its display name. A null
					// selection keeps the text.
					if (selectedEntry != null) Text = selectedEntry.DisplayName;
					this.NotifyPropertyChanged("SelectedEntry");
				}
			}
		}

		public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			// Inputs that are not text inputs are logged and ignored.
			var control = attachedControl as ITextInput;
			if (control == null)
			{
				Logger.Error("Ошибка при отображении клавиатуры AutoCompleteKeyboard");
				return;
			}

			ShowKeyboard(control, parameters);
		}

		public void ShowKeyboard(ITextInput attachedControl, Dictionary<string, object> parameters = null)
		{
			// A missing key leaves that list null. Each setter then tells the keyboard whether
			// that language has any entries.
			EntriesEn = parameters.SafeValue("EntriesEN") as IEnumerable<AutoCompleteEntry>;
			EntriesRu = parameters.SafeValue("EntriesRU") as IEnumerable<AutoCompleteEntry>;
			EntriesUa = parameters.SafeValue("EntriesUA") as IEnumerable<AutoCompleteEntry>;

			Logger.DebugFormat("EN = {0}", EntriesEn.SafeCount());
			Logger.DebugFormat("RU = {0}", EntriesRu.SafeCount());
			Logger.DebugFormat("UA = {0}", EntriesUa.SafeCount());

			// The list is chosen from the current keyboard culture before AttachControl sets the
			// culture to the interface language.
			UpdateListToCulture(KeyBoard.Culture);

			AttachControl = attachedControl;
			// Filters against the text just copied from the attached input.
			TextChanged();
			DisplayTextBox.SetCaretToEnd();
			CurrentPage = 0;
			Visibility = Visibility.Visible;
		}

		public void HideControl()
		{
			Message = string.Empty;
			Text = string.Empty;
			Visibility = Visibility.Collapsed;
		}

		#endregion

		#region Обработка событий

		private void DisplayTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextChanged();
		}

		private void TextChanged()
		{
			var text = DisplayTextBox.Text;
			Logger.Debug(text);
			UpdateShownItems(text);
			// Returning to page 0 keeps a shorter result list from leaving the page past LastPage.
			CurrentPage = 0;
		}

		/// <summary>
		/// Обновить отображаемый список элементов по значению ввода
		/// </summary>
		/// <param name="text">Текст для фильтрации</param>
		private void UpdateShownItems(string text)
		{
			lock (shownLocker)
			{
				var newItems = new List<AutoCompleteEntry>();
				// Empty text shows the whole list. Otherwise an entry is kept if any of its
				// keywords starts with the text, for example "ki" keeps an entry with keywords
				// "Kyiv" and "Kiev".
				if (autoCompletionList != null)
					newItems.AddRange(string.IsNullOrEmpty(text)
						? autoCompletionList
						: autoCompletionList.Where(o => o.KeywordStrings.Any(word => word.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))));
				// The setter logs the count and raises the display notifications.
				FilteredItems = newItems;
			}
		}

		private void GoForward(object sender, RoutedEventArgs e)
		{
			// The guard stops paging past LastPage.
			if (CanGoForward)
				CurrentPage++;
		}

		private void GoBackward(object sender, RoutedEventArgs e)
		{
			if (CanGoBackward)
				CurrentPage--;
		}
		
		#endregion

		#region IAnimatableKeyboard Members

		public IEnumerable<AutoCompleteEntry> EntriesUa
		{
			get { return entriesUa; }
			set
			{
				entriesUa = value;
				// The language is flagged as usable only when its list has entries.
				KeyBoard.UAButtonEnabled = !entriesUa.IsEmpty();
			}
		}

		public IEnumerable<AutoCompleteEntry> EntriesRu
		{
			get { return entriesRU; }
			set
			{
				entriesRU = value;
				KeyBoard.RUButtonEnabled = !entriesRU.IsEmpty();
			}
		}

		public IEnumerable<AutoCompleteEntry> EntriesEn
		{
			get { return entriesEn; }
			set
			{
				entriesEn = value;
				KeyBoard.ENButtonEnabled = !entriesEn.IsEmpty();
			}
		}
		
		#endregion

		private void AnimKeybordCombUpLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded and Unloaded subscribe and unsubscribe the layout handler as a pair.
			KeyBoard.LayoutChanged += KeyBoardLayoutChanged;
		}

		private void AnimKeybordCombUpUnloaded(object sender, RoutedEventArgs e)
		{
			KeyBoard.LayoutChanged -= KeyBoardLayoutChanged;
		}

		private void RejectButtonClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}

		private void AcceptButtonClick(object sender, RoutedEventArgs e)
		{
			// Takes the list box's selected value rather than SelectedEntry. With nothing
			// selected, it writes an empty string to the attached input.
			AttachControl.Text = FilteredItemsListBox.SelectedValue is AutoCompleteEntry ? ((AutoCompleteEntry)FilteredItemsListBox.SelectedValue).DisplayName : string.Empty;
			HideControl();
		}

		/// <summary>
		/// These four properties all depend on the filtered list or the page, so they are raised
		/// together.
		/// </summary>
		private void NotifyDisplayItemsChanged()
		{
			this.NotifyPropertyChanged("DisplayItems");
			this.NotifyPropertyChanged("ValidCharacters");
			this.NotifyPropertyChanged("CanGoBackward");
			this.NotifyPropertyChanged("CanGoForward");
		}
	}
}
