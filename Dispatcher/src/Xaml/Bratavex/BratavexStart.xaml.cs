/*
 * Code-behind for a start page whose only work is loading its markup; the page adds no behaviour
 * of its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Enums;
using Utilities;

namespace Dispatcher.Xaml.Bratavex
{
	/// <summary>
	/// Interaction logic for BratavexStart.xaml
	/// </summary>
	public partial class BratavexStart
	{
		public BratavexStart()
		{
			InitializeComponent();
		}
	}
}
