/*
 * A label that takes its text from an on-screen keyboard, the base of the kiosk's phone, money,
 * card and account inputs. A press on it raises the bubbling InputStarted event, and the main
 * window then asks it to show its keyboard. Each text change is reported and shown through
 * FormatText, which subclasses override to group or mark the digits.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Enums;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Base
{
	public class BaseLabel : BaseContentControl, ITextInput
	{
		public static readonly RoutedEvent InputStartedEvent =
			EventManager.RegisterRoutedEvent("InputStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseLabel));

		public static readonly DependencyProperty IsCompleteProperty =
			DependencyProperty.Register("IsComplete", typeof(bool), typeof(BaseLabel));

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(BaseLabel),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextChangedCallback));

		static BaseLabel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseLabel), new FrameworkPropertyMetadata(typeof(BaseLabel)));
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public int? MaxChars { get; set; }

		public KeyboardType InputType { get; set; }

		public string FullMask { get; set; }

		public string CompleteMask { get; set; }

		public string ProcessMask { get; set; }

		public string DisplayPattern { get; set; }

		public bool AutoShift { get; set; }

		public string UnmaskedText
		{
			get { return Text; }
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

		/// <summary>
		/// Whether the text matches CompleteMask, set on every text change, so a view model can
		/// bind it one way to source.
		/// </summary>
		public bool IsComplete
		{
			get { return (bool)GetValue(IsCompleteProperty); }
			set { SetValue(IsCompleteProperty, value); }
		}

		/// <summary>
		/// Marks the input when it is not complete, and tells whether it is.
		/// </summary>
		public bool CheckIsComplete()
		{
			var isComplete = IsComplete;
			SetHighlight(!isComplete);
			return isComplete;
		}

		public void Add(string value)
		{
			Text = InputRules.Append(Text, value, MaxChars, ProcessMask);
		}

		public void ClearLast()
		{
			Text = InputRules.RemoveLast(Text);
		}

		public void ClearAll()
		{
			Text = string.Empty;
		}

		public void SetHighlight(bool value)
		{
			if (value)
				BorderBrush = System.Windows.Media.Brushes.Red;
			else
				ClearValue(BorderBrushProperty);
		}

		/// <summary>
		/// A phone input gets the phone keyboard, every other input the keyboard its service names
		/// for it.
		/// </summary>
		public void ShowKeyboard()
		{
			var phoneInput = this as IPhoneInput;
			if (phoneInput != null)
				UIDispatcher.ShowPhoneNumberKeyboard(phoneInput);
			else
				UIDispatcher.ShowKeyboard(this);
		}

		protected virtual string FormatText(string text)
		{
			return text;
		}

		protected virtual void OnTextChanged()
		{
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			RaiseEvent(new RoutedEventArgs(InputStartedEvent, this));
		}

		private static void TextChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var label = (BaseLabel)dependencyObject;
			label.Content = label.FormatText((string)args.NewValue);
			label.SetCurrentValue(IsCompleteProperty, InputRules.IsComplete(label.Text, label.CompleteMask));
			label.NotifyPropertyChanged("Text");
			label.NotifyPropertyChanged("IsEmpty");
			label.NotifyPropertyChanged("IsComplete");
			label.OnTextChanged();
		}
	}
}
