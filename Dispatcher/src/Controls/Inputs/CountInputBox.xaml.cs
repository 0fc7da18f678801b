/*
 * A count chosen with minus and plus buttons, such as a number of tickets. It starts with no
 * count; plus makes it 1 and then adds one, minus takes one away down to 1. Every change raises
 * CountChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Inputs
{
	public partial class CountInputBox : UserControl
	{
		public static readonly DependencyProperty CountProperty =
			DependencyProperty.Register("Count", typeof(int?), typeof(CountInputBox),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CountChangedCallback));

		public event EventHandler CountChanged;

		public CountInputBox()
		{
			InitializeComponent();
		}

		public int? Count
		{
			get { return (int?)GetValue(CountProperty); }
			set { SetValue(CountProperty, value); }
		}

		private void IncreaseClick(object sender, RoutedEventArgs e)
		{
			Count = (Count ?? 0) + 1;
		}

		private void DecreaseClick(object sender, RoutedEventArgs e)
		{
			if (Count > 1)
				Count--;
		}

		private static void CountChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var handler = ((CountInputBox)dependencyObject).CountChanged;
			if (handler != null)
				handler(dependencyObject, EventArgs.Empty);
		}
	}
}
