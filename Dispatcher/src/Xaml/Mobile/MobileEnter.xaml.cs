/*
 * Phone entry page that calls RequisitesValidator.CloseKioskLock while initializing, before the
 * base initialization runs.
 */
using System;

namespace Dispatcher.Xaml.Mobile
{
	/// <summary>
	/// Interaction logic for Mobile_PhoneEnter.xaml
	/// </summary>
	public partial class MobileEnter
	{
		public MobileEnter()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			RequisitesValidator.CloseKioskLock();
			base.OnInitialized(e);
		}
	}
}
