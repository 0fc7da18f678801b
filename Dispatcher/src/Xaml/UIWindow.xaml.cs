/*
 * Main kiosk window that hosts pages loaded through UIDispatcher, starting with "UIStart". Cursor
 * visibility, topmost state and monitor position are bound to UI settings, so setting changes
 * reach the live window through the property callbacks. A main-monitor change can also move the
 * second monitor's position via the transition table. Routed events from descendant controls are
 * handled here: input starts open an on-screen keyboard, completed dialogs close and reach the
 * current page, and clicks restart the idle timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dispatcher.Annotations;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Inputs;
using Dispatcher.Extensions;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;
using Interfaces.UI.Interfaces;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Location = Utilities.Location;

namespace Dispatcher.Xaml
{
	/// <summary>
	/// UI-окно.
	/// </summary>
	public partial class UIWindow : INotifyPropertyChanged
	{
		#region Статические поля

		private static readonly SettingsManager SettingsManager = ModuleContext.SettingsManager;

		#region Зависимые свойства

		/// <summary>
		/// Defaults to true, which keeps the normal cursor; false hides it.
		/// </summary>
		public static readonly DependencyProperty CursorEnabledProperty =
			DependencyProperty.Register("CursorEnabled", typeof(bool), typeof(UIWindow),
				new PropertyMetadata(true, CursorEnabledPropertyChangedCallback));

		/// <summary>
		/// Bound two-way to MainMonitorPosition in AttachBindings, so every change repositions the
		/// window.
		/// </summary>
		public static readonly DependencyProperty PositionOfMainMonitorProperty =
			DependencyProperty.Register("PositionOfMainMonitor", typeof(Position), typeof(UIWindow),
				new PropertyMetadata(PositionOfMainMonitorPropertyChangedCallback));

		#endregion

		static UIWindow()
		{
			// Overriding the default on Timeline itself runs every animation in the process at 30
			// frames per second unless a timeline sets its own rate.
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline),
				new FrameworkPropertyMetadata { DefaultValue = 30 });
		}

		#region Событие PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		public void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#endregion

		#region Конструктор

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="UIWindow"/>.
		/// </summary>
		public UIWindow()
		{
			InitializeComponent();
			// Bindings are attached before the first page loads, so the cursor, topmost and
			// position settings apply from the start.
			AttachBindings();

			var inputStartedHandler = new RoutedEventHandler(InputStartedHandler);
			AddHandler(BasePopupBox.DialogCompletedEvent, new DialogResultEventHandler(HandleDialogResult));
			// ExtTextBox and BaseLabel raise separate input-started events; both go to the same
			// handler.
			AddHandler(ExtTextBox.InputStartedEvent, inputStartedHandler);
			AddHandler(BaseLabel.InputStartedEvent, inputStartedHandler);

			UIDispatcher.LoadPage("UIStart", false, false);
		}

		private void AttachBindings()
		{
			// Отобразить мышь: Закладка Система. Инициализация.
			var binding = new Binding
			{
				Source = SettingsManager,
				Path = new PropertyPath("Settings.UISettings.ShowMousePointer"),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(this, CursorEnabledProperty, binding);

			// Отобразить поверх других окон: Закладка Система. Инициализация.
			binding = new Binding
			{
				Source = SettingsManager,
				Path = new PropertyPath("Settings.UISettings.Topmost"),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(this, TopmostProperty, binding);

			binding = new Binding
			{
				Source = SettingsManager,
				Path = new PropertyPath("Settings.UISettings.MainMonitorPosition"),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Mode = BindingMode.TwoWay
			};

			BindingOperations.SetBinding(this, PositionOfMainMonitorProperty, binding);
		}

		private void InputStartedHandler(object sender, RoutedEventArgs mouseButtonEventArgs)
		{
			// Only sources that implement IBaseInput get a keyboard; input from any other source
			// is ignored.
			var textBox = mouseButtonEventArgs.OriginalSource as IBaseInput;
			if (textBox == null)
				return;

			textBox.ShowKeyboard();
		}

		#endregion

		#region Зависимые события

		private static void CursorEnabledPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			if (dependencyObject as UIWindow != null)
			{
				// Mouse.OverrideCursor applies to the whole application: null restores normal
				// cursors, and Cursors.None hides the pointer everywhere.
				Mouse.OverrideCursor = ((bool)dependencyPropertyChangedEventArgs.NewValue) ? null : Cursors.None;
			}
		}

		private static void PositionOfMainMonitorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var window = dependencyObject as UIWindow;
			if (window != null)
			{
				SetPositionOfMainMonitor((Position)dependencyPropertyChangedEventArgs.NewValue, window);
			}
		}

		private static void SetPositionOfMainMonitor(Position position, UIWindow window)
		{
			var transitionTable = SettingsManager.Settings.UISettings.TransitionTable;

			// When the new main position equals the second monitor's position, the second moves to
			// the TransitionPosition of the table row whose CurrentPosition matches.
			if (position == SettingsManager.Settings.UISettings.SecondMonitorPosition)
			{
				var newSecondMonitorPosition =
					transitionTable.Find(r => r.CurrentPosition == position).TransitionPosition;

				SettingsManager.Settings.UISettings.SecondMonitorPosition = newSecondMonitorPosition;
			}

			Point location;
			switch (position)
			{
				case Position.Top:
					location = Location.DockToTop(window.Width, window.Height);

					window.Left = location.X;
					window.Top = location.Y;
					break;
				case Position.Bottom:
					location = Location.DockToBottom(window.Width, window.Height);
					
					window.Left = location.X;
					window.Top = location.Y;
					break;
				// Any position other than Top or Bottom centres the window.
				default:
					location = Location.Center(window.Width, window.Height);
					
					window.Left = location.X;
					window.Top = location.Y;
					break;
			}
		}

		#endregion

		#region Методы

		public void ShowDialogMessage()
		{
			// The overlay is made hit-testable so that touches on the page underneath are blocked
			// while a popup is shown.
			PopupGrayer.Visibility = Visibility.Visible;
			PopupGrayer.IsHitTestVisible = true;
		}

		public void HideDialogMessage()
		{
			// Hiding acts only on a visible overlay, and only then is UIDispatcher.PopupContent
			// cleared.
			if (PopupGrayer.Visibility != Visibility.Visible)
				return;

			PopupGrayer.Visibility = Visibility.Hidden;
			PopupGrayer.IsHitTestVisible = false;

			UIDispatcher.PopupContent = null;
		}

		#endregion

		#region Обработчики событий

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// With several screens the window is centred on the primary screen: a 1920-pixel-wide
			// screen and a 1280-wide window give Left = 320. With one screen the configured
			// main-monitor position is applied.
			if (Screen.ScreensCount > 1)
			{
				Left = (SystemParameters.PrimaryScreenWidth - ActualWidth) / 2;
				Top = (SystemParameters.PrimaryScreenHeight - ActualHeight) / 2;
			}
			else
				SetPositionOfMainMonitor(SettingsManager.Settings.UISettings.MainMonitorPosition, this);
		}

		/// <summary>
		/// Сброс таймера 
		/// </summary>
		private void RegisterClick(object sender, MouseButtonEventArgs e)
		{
			var page = UIDispatcher.ScreenContent as IPage;
			// The idle timer restarts only when the content is an IPage whose requisites
			// validation is not running; other clicks leave the timer as it is.
			if ((page != null) && !page.RequisitesValidator.ValidationInProgress)
			{
				UIDispatcher.StartTimer();
			}
		}

		private void ShowTerminalInfo(object sender, EventArgs e)
		{
			// Only one InfoPage may be open at a time, so a second tap while it is open does
			// nothing.
			if (InfoPage.IsOpen)
				return;
			
			UIDispatcher.ShowMessageBox(new InfoPage(), 60);
		}

		/// <summary>
		/// Обрабатывает события закрытия диалогового окна
		/// </summary>
		private void HandleDialogResult(object sender, DialogEventArgs args)
		{
			// The dialog closes before the page receives the result, so the page handles it with
			// the dialog already gone.
			UIDispatcher.CloseDialogWindow();

			var page = UIDispatcher.ScreenPage;
			if (page != null)
			{
				page.HandleDialogResult(args);
			}
		}

		#endregion
	}
}
