/*
 * Code-behind for the credentials page. After initialization it calls CloseKioskLock and then
 * binds the page to the CredentialsEnterVM returned by ModelFor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Login
{
/// <summary>
	/// Interaction logic for CredentialsEnter.xaml
	/// </summary>
	public partial class CredentialsEnterClass
	{
		public CredentialsEnterClass()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			RequisitesValidator.CloseKioskLock();
            DataContext = Controls.VariableCachedData.ModelFor<CredentialsEnterVM>();
		}
	}
}
