/*
 * The customer's consent to the terms: a check box beside the panel's content. IsAgreed is the
 * box's state and can be set or bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Panels
{
	public class AgreementPanel : ContentControl
	{
		public static readonly DependencyProperty IsAgreedProperty =
			DependencyProperty.Register("IsAgreed", typeof(bool), typeof(AgreementPanel),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		static AgreementPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AgreementPanel), new FrameworkPropertyMetadata(typeof(AgreementPanel)));
		}

		public bool IsAgreed
		{
			get { return (bool)GetValue(IsAgreedProperty); }
			set { SetValue(IsAgreedProperty, value); }
		}
	}
}
