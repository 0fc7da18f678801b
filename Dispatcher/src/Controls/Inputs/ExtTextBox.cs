/*
 * The kiosk's text box, filled by on-screen keyboards through Add, ClearLast and ClearAll. A press
 * on it raises the bubbling InputStarted event, and the main window then asks it to show its
 * keyboard. MaxChars is the box's MaxLength, and the masks follow InputRules. Text changes are
 * also reported as PropertyChanged, so bindings to Text, IsEmpty and IsComplete follow typing. A
 * tap reaches the MouseUp handlers the pages attach, and a password box shows a dot for each
 * character typed, keeping the characters in UnmaskedText.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Enums;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Inputs
{
	public class ExtTextBox : TextBox, ITextInput
	{
		public static readonly RoutedEvent InputStartedEvent =
			EventManager.RegisterRoutedEvent("InputStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtTextBox));

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// What the customer typed into a password box
		/// </summary>
		private string password = string.Empty;

		public ExtTextBox()
		{
			// TextBox's own handler marks the mouse up handled while it holds the capture; the
			// pages open their keyboards, pickers and lists from MouseUp, so the tap goes on to them.
			AddHandler(MouseUpEvent, new MouseButtonEventHandler((sender, e) => e.Handled = false), true);
		}

		public int? MaxChars
		{
			get { return MaxLength == 0 ? (int?)null : MaxLength; }
			set { MaxLength = value ?? 0; }
		}

		public KeyboardType InputType { get; set; }

		/// <summary>
		/// Text a page puts in when the customer leaves the box empty.
		/// </summary>
		public string DefaultValue { get; set; }

		public bool IsPassword { get; set; }

		public string FullMask { get; set; }

		public string CompleteMask { get; set; }

		public string ProcessMask { get; set; }

		public string DisplayPattern { get; set; }

		public bool AutoShift { get; set; }

		public string UnmaskedText
		{
			get { return IsPassword ? password : Text; }
		}

		public string PublicKeyToCrypt
		{
			get { return null; }
		}

		public CultureInfo Culture
		{
			get { return CultureInfo.CurrentCulture; }
		}

		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(Text); }
		}

		public bool IsComplete
		{
			get { return InputRules.IsComplete(Text, CompleteMask); }
		}

		/// <summary>
		/// Marks the box when it is not complete, and tells whether it is.
		/// </summary>
		public bool CheckIsComplete()
		{
			var isComplete = IsComplete;
			SetHighlight(!isComplete);
			return isComplete;
		}

		public void Add(string value)
		{
			SetInput(InputRules.Append(UnmaskedText, value, MaxChars, ProcessMask));
			SetCaretToEnd();
		}

		public void ClearLast()
		{
			SetInput(InputRules.RemoveLast(UnmaskedText));
			SetCaretToEnd();
		}

		public void ClearAll()
		{
			SetInput(string.Empty);
		}

		private void SetInput(string value)
		{
			password = value;
			Text = IsPassword ? new string('●', value.Length) : value;
		}

		public void SetCaretToEnd()
		{
			CaretIndex = Text.Length;
		}

		public void SetHighlight(bool value)
		{
			if (value)
				BorderBrush = System.Windows.Media.Brushes.Red;
			else
				ClearValue(BorderBrushProperty);
		}

		public void ShowKeyboard()
		{
			UIDispatcher.ShowKeyboard(this);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			RaiseEvent(new RoutedEventArgs(InputStartedEvent, this));
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			var handler = PropertyChanged;
			if (handler == null)
				return;
			handler(this, new PropertyChangedEventArgs("Text"));
			handler(this, new PropertyChangedEventArgs("IsEmpty"));
			handler(this, new PropertyChangedEventArgs("IsComplete"));
		}
	}
}
