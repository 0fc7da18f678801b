/*
 * Code-behind for a start page whose only work is loading its markup; the page adds no behaviour
 * of its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Positions.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Keyboard;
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
