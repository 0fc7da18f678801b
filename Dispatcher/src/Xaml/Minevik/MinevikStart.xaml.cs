/*
 * Code-behind for the start page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Minevik
{
	/// <summary>
	/// Interaction logic for MinevikStart.xaml
	/// </summary>
	public partial class MinevikStart
	{
		public MinevikStart()
		{
			InitializeComponent();
		}
	}
}
