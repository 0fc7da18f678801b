/*
 * Draws an on-screen keyboard whose key labels are rebuilt from each button's Key tag, the current
 * culture and the shift and caps state. Typed characters go to the attached input through its Add
 * and ClearLast methods. Buttons tagged with a culture name switch the layout instead. Changing
 * the culture, the disabled characters or the shift state all funnel into MarkButtons, which
 * relabels the keys, re-applies DisabledChars and raises LayoutChanged. The three language flags
 * keep the culture on an allowed layout, falling back in the order uk-UA, ru-RU, en-US.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.Keyboards
{
	/// <summary>
	/// Interaction logic for Keyboard.xaml
	/// </summary>
	public partial class Keyboard : INotifyPropertyChanged
    {
        /// <summary>
        /// Culture has no default, so the Culture getter's fallback applies until it is set. Its
        /// callback relabels the keys only for the three supported culture names.
        /// </summary>
        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register("Culture", typeof (CultureInfo), typeof (Keyboard), new PropertyMetadata(CultureChangeCallback));
        /// <summary>
        /// Characters whose keys are greyed out; the default empty string leaves every key enabled.
        /// </summary>
        public static readonly DependencyProperty DisabledCharsProperty = DependencyProperty.Register("DisabledChars", typeof(string), typeof(Keyboard), new PropertyMetadata(string.Empty, DisabledCharsChangeCallback));
        public static readonly DependencyProperty UAButtonEnabledProperty = DependencyProperty.Register("UAButtonEnabled", typeof(bool), typeof(Keyboard), new PropertyMetadata(true, UAButtonEnabledChangedCallback));
        public static readonly DependencyProperty RUButtonEnabledProperty = DependencyProperty.Register("RUButtonEnabled", typeof(bool), typeof(Keyboard), new PropertyMetadata(true, RUButtonEnabledChangedCallback));
        public static readonly DependencyProperty ENButtonEnabledProperty = DependencyProperty.Register("ENButtonEnabled", typeof(bool), typeof(Keyboard), new PropertyMetadata(true, ENButtonEnabledChangedCallback));
        public static readonly DependencyProperty AutoShiftProperty = DependencyProperty.Register("AutoShift", typeof(bool), typeof(Keyboard), new PropertyMetadata(false));
        /// <summary>
        /// The callback recomputes the shift from AutoShift, so input that becomes empty starts
        /// with a capital letter.
        /// </summary>
        public static readonly DependencyProperty TargetIsEmptyProperty = DependencyProperty.Register("TargetIsEmpty", typeof(bool), typeof(Keyboard), new PropertyMetadata(false, TargetIsEmptyPropertyChangedCallback));
        /// <summary>
        /// Receives the characters and deletions; while it is null, key presses still change the
        /// shift state but produce no text.
        /// </summary>
        public static readonly DependencyProperty AttachedControlProperty = DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(Keyboard), new PropertyMetadata(null));

        public delegate void KeyboardLayoutChangedDelegate(object sender);
        /// <summary>
        /// Raised at the end of every MarkButtons pass, after labels and enabled states are final.
        /// </summary>
        public event KeyboardLayoutChangedDelegate LayoutChanged;
        /// <summary>
        /// The sender is the new CultureInfo and the arguments are null.
        /// </summary>
        public event EventHandler CultureChanged;

	    public bool TargetIsEmpty
	    {
	        get { return (bool)GetValue(TargetIsEmptyProperty); }
	        set { SetValue(TargetIsEmptyProperty, value); }
	    }

	    public bool AutoShift
	    {
	        get { return (bool)GetValue(AutoShiftProperty); }
	        set { SetValue(AutoShiftProperty, value); }
	    }

        public bool ENButtonEnabled
        {
            get { return (bool)GetValue(ENButtonEnabledProperty); }
            set
            {
                SetValue(ENButtonEnabledProperty, value);
                NotifyPropertyChanged("ENButtonEnabled");
            }
        }

        public bool RUButtonEnabled
        {
            get { return (bool)GetValue(RUButtonEnabledProperty); }
            set
            {
                SetValue(RUButtonEnabledProperty, value);
                NotifyPropertyChanged("RUButtonEnabled");
            }
        }

        public bool UAButtonEnabled
        {
            get { return (bool)GetValue(UAButtonEnabledProperty); }
            set
            {
                SetValue(UAButtonEnabledProperty, value);
                NotifyPropertyChanged("UAButtonEnabled");
            }
        }

        private readonly Button[] cachedKeyboardKeys;

        /// <summary>
        /// The key cache must be built after InitializeComponent has created the grids, and before
        /// the first labelling pass.
        /// </summary>
        public Keyboard()
        {
			InitializeComponent();
            cachedKeyboardKeys = CacheKeys();
            MarkButtons();
        }

        /// <summary>
        /// Collects only Button elements that sit directly in grids that are direct children of the
        /// root grid. The CapsButton and ShiftButton are ToggleButtons, not Buttons, so they are
        /// never relabelled or disabled.
        /// </summary>
        private Button[] CacheKeys()
        {
            return keyboard.Children.OfType<Grid>().Aggregate(new List<Button>(), (current, grid) => current.Concat(grid.Children.OfType<Button>()).ToList()).ToArray();
        }

        /// <summary>
        /// Number keys take their shifted symbol only from IsShifted, so Caps Lock leaves digits as
        /// digits. Letters follow UpperCase, which is shift or caps. Backspace is never relabelled.
        /// Buttons with no tag, or with a culture-name string as their tag, fail the unboxing cast
        /// and are skipped by the empty catch blocks.
        /// </summary>
        private void MarkButtons()
        {
            var currentCulture = Culture;

            foreach (var keyboardKey in cachedKeyboardKeys)
            {
                try
                {
                    var key = (Key)keyboardKey.Tag;

                    if (protectedKeys.Contains(key))
                        continue;

                    var value = capsUnsensetive.Contains(key) ? isShifted : UpperCase;

                    if (!tagUnsensetive.Contains(key))
                    {
                        keyboardKey.Content = key.ToUnicodeSafe(value, currentCulture.LCID);
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
            // Disabling must run after relabelling, because it compares the new labels with
            // DisabledChars.
            DisableChars();
            OnLayoutChanged();
        }

        /// <summary>
        /// Joins the single-character labels, so multi-character captions are left out. With a
        /// Ukrainian layout and no shift, this is the lowercase letters and digits the user can
        /// type.
        /// </summary>
        public string AllVisibleChars
        {
            get
            {
                return cachedKeyboardKeys.Select(button => button.Content.ToString()).Where(content => content.Length == 1).Aggregate(string.Empty, (current, content) => current + content);
            }
        }

        /// <summary>
        /// A null or empty DisabledChars enables every key. Otherwise a key is disabled when its
        /// label occurs in DisabledChars, compared ordinally, unless it is Backspace. For example,
        /// with DisabledChars "abc" the "a" key is greyed out, while "A" stays enabled after Shift,
        /// because the comparison is case-sensitive.
        /// </summary>
        private void DisableChars()
        {
            var disableAll = string.IsNullOrEmpty(DisabledChars);
            foreach (var keyboardKey in cachedKeyboardKeys)
            {
                try
                {
                    var key = (Key)keyboardKey.Tag;

                    if (disableAll)
                    {
                        keyboardKey.IsEnabled = true;
                        continue;
                    }

                    var content = keyboardKey.Content.ToString();

                    var isEnabled = DisabledChars != null && (DisabledChars.IndexOf(content, StringComparison.Ordinal) == -1 || protectedKeys.Contains(key));

                    keyboardKey.IsEnabled = isEnabled;
                }
                catch (NullReferenceException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
        }

        public void OnLayoutChanged()
        {
            var handler = LayoutChanged;
            if (handler != null) handler(this);
        }

        private static void TargetIsEmptyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
                keyboard.ResetShift();
        }

	    /// <summary>
	    /// Shift turns on only when the target is empty and AutoShift is set; in every other case
	    /// it turns off.
	    /// </summary>
	    public void ResetShift()
	    {
	        IsShifted = TargetIsEmpty && AutoShift;
	    }

	    private static void RUButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
                keyboard.RestrictCultureInfo("ru-RU");
        }

        private static void ENButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
                keyboard.RestrictCultureInfo("en-US");
        }

        private static void UAButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
                keyboard.RestrictCultureInfo("uk-UA");
        }

        /// <summary>
        ///     Selects a different authorized value when a culture must be unavailable.
        /// </summary>
        /// <param name="restrictedCulture"></param>
        private void RestrictCultureInfo(string restrictedCulture)
        {
            if (Culture.Name != restrictedCulture)
                return;

            var authorizedContainer = AllowedCultures.FirstOrDefault(o => o.CultureName != restrictedCulture && o.Allowed);
            Culture = authorizedContainer != null ? new CultureInfo(authorizedContainer.CultureName) : CultureInfo.InvariantCulture;
        }
        
        /// <summary>
        /// The new value is always stored, but keys are relabelled only for en-US, ru-RU or uk-UA
        /// while that language's flag is true. Any other culture leaves the previous labels on the
        /// keys.
        /// </summary>
        private static void CultureChangeCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var keyboard = sender as Keyboard;
            var culture = eventArgs.NewValue as CultureInfo;

            if (culture != null && keyboard != null)
            {
                var valid = false;
                switch (culture.Name)
                {
                    case "en-US":
                        valid = keyboard.ENButtonEnabled;
                        break;
                    case "ru-RU":
                        valid = keyboard.RUButtonEnabled;
                        break;
                    case "uk-UA":
                        valid = keyboard.UAButtonEnabled;
                        break;
                }
                
                if (valid)
                    keyboard.MarkButtons();
            }
        }

        private static void DisabledCharsChangeCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var keyboard = sender as Keyboard;
            if (keyboard == null) return;
            keyboard.MarkButtons();
        }

	    /// <summary>
	    /// Gets or sets the current culture.
	    /// </summary>
	    public CultureInfo Culture
		{
			// Both an unset value and InvariantCulture fall back to the module's language culture.
			// So callers always receive a concrete culture, though not always the stored one.
			get
			{
				var c = GetValue(CultureProperty) as CultureInfo;

				if (c == null || c.Equals(CultureInfo.InvariantCulture))
				{
					return Context.ModuleContext.LanguageContext.Culture;
				}

				return c;
			}
			set
			{
                SetValue(CultureProperty, value);
                NotifyPropertyChanged("Culture");
			}
		}

		public IBaseInput AttachedControl
		{
			get { return (IBaseInput)GetValue(AttachedControlProperty); }
			set { SetValue(AttachedControlProperty, value); }
		}

	    public string DisabledChars
	    {
	        get { return (string)GetValue(DisabledCharsProperty); }
	        set
	        {
	            // Setting through the CLR property disables keys twice: once here and once inside
	            // MarkButtons, run by the change callback. Setting the dependency property
	            // directly reaches only the callback path.
	            SetValue(DisabledCharsProperty, value);
                DisableChars();
	        }
	    }

        private void OnCultureChanged(CultureInfo culture)
        {
            if (CultureChanged != null)
                CultureChanged(culture, null);
        }

		/// <summary>
		/// Handles the bubbling Click from every button in the root grid; e.Source is the button
		/// that was pressed. Tags of type Key produce input, and string tags are culture names.
		/// </summary>
		public void KeyPressed(object sender, RoutedEventArgs e)
		{
            var content = e.Source as ContentControl;

            if (content == null)
                return;

            if (content.Tag is Key)
            {
                var key = (Key)content.Tag;

                switch (key)
                {
                    case Key.Back:
                        // Backspace clears the one-shot shift before deleting, so the next
                        // character comes out in lower case.
                        IsShifted = false;
                        ClearLast();
                        break;
                    // Caps and Shift keys produce no text here; IsCapsed and IsShifted are changed
                    // only through their own properties.
                    case Key.Capital:
                        break;
                    case Key.LeftShift:
                        break;
                    case Key.RightShift:
                        break;
                    case Key.Space:
                        Add(content.Content as string);
                        
                        // With AutoShift, the key after a space starts in upper case.
                        if (AutoShift)
                            IsShifted = true;
                        break;
                    default:
                        Add(content.Content as string);
                        // Shift lasts for one character: any ordinary key turns it off after its
                        // character is added.
                        IsShifted = false;
                        break;
                }
            }
            else if (content.Tag is string)
            {
                if (!string.IsNullOrEmpty(content.Tag.ToString()))
                {
                    try
                    {
                        // An unknown culture name throws CultureNotFoundException, which derives
                        // from ArgumentException. The catch below swallows it, so the layout stays
                        // unchanged and no event is raised.
                        var c = CultureInfo.GetCultureInfo(content.Tag.ToString());
                        Culture = c;
                        OnCultureChanged(c);
                    }
                    catch (ArgumentException) { }
                }
            }
        }

        private void ClearLast()
		{
			if (AttachedControl != null)
			{
				AttachedControl.ClearLast();
			}
		}

		private void Add(string content)
		{
			if (AttachedControl != null)
			{
				AttachedControl.Add(content);
			}
		}

        private bool isShifted;
		/// <summary>
		/// Setting the same value does nothing. Each real change relabels every key and then raises
		/// PropertyChanged.
		/// </summary>
		public bool IsShifted
		{
			get { return isShifted; }
			set
			{
			    if (isShifted == value) return;
			    isShifted = value;

			    MarkButtons();
			    NotifyPropertyChanged("IsShifted");
			}
		}

        private bool isCapsed;
		public bool IsCapsed
		{
			get { return isCapsed; }
			set
			{
			    if (isCapsed == value) return;
			    
                isCapsed = value;
                MarkButtons();
                NotifyPropertyChanged("IsCapsed");
			}
		}

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String name)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

		/// <summary>
		/// Reads the field directly, so it reflects IsShifted even while that setter is still
		/// running MarkButtons.
		/// </summary>
		private bool UpperCase
		{
			get
			{
				return isShifted || IsCapsed;
			}
		}

        #region Culture Restrictors
        class AllowedCultureContainer
        {
            public readonly string CultureName;
            public readonly bool Allowed;

            public AllowedCultureContainer(string val, bool enabled)
            {
                CultureName = val;
                Allowed = enabled;
            }
        }

        /// <summary>
        /// A new snapshot is built on every read, so it always reflects the current flags. Its
        /// order, Ukrainian then Russian then English, sets the fallback priority in
        /// RestrictCultureInfo.
        /// </summary>
        IEnumerable<AllowedCultureContainer> AllowedCultures { get { return new List<AllowedCultureContainer>(3) { new AllowedCultureContainer("uk-UA", UAButtonEnabled), new AllowedCultureContainer("ru-RU", RUButtonEnabled), new AllowedCultureContainer("en-US", ENButtonEnabled) }.ToArray(); }}
        #endregion
        #region Key Collections
        /// <summary>
        /// Digit keys: their label follows only the shift state, never caps.
        /// </summary>
        readonly Key[] capsUnsensetive = { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9 };
        /// <summary>
        /// Keys that MarkButtons never relabels and DisableChars never disables.
        /// </summary>
        readonly Key[] protectedKeys = { Key.Back };
		
        /// <summary>
        /// Keys listed here keep their label, but DisableChars still applies to them.
        /// </summary>
        readonly Key[] tagUnsensetive = new Key[1];
        #endregion
    }
}
