/*
 * A service tile: it shows ServiceInfo's name, and a press raises Clicked, which the page turns
 * into opening that service or its group.
 */
using System.Windows;
using Dispatcher.Controls.Base;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Controls.Buttons
{
	public class ServiceButton : BaseControl
	{
		public static readonly DependencyProperty ServiceInfoProperty =
			DependencyProperty.Register("ServiceInfo", typeof(ServiceInfo), typeof(ServiceButton), new PropertyMetadata(null, PropertyChangedCallback));

		static ServiceButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceButton), new FrameworkPropertyMetadata(typeof(ServiceButton)));
		}

		public ServiceInfo ServiceInfo
		{
			get { return (ServiceInfo)GetValue(ServiceInfoProperty); }
			set { SetValue(ServiceInfoProperty, value); }
		}
	}
}
