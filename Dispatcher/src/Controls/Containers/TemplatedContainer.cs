/*
 * A container whose content scrolls; Scroller is the scroll viewer of its template, so a page can
 * scroll it from code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Containers
{
	[TemplatePart(Name = "PART_Scroller", Type = typeof(ScrollViewer))]
	public class TemplatedContainer : ContentControl
	{
		static TemplatedContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplatedContainer), new FrameworkPropertyMetadata(typeof(TemplatedContainer)));
		}

		public ScrollViewer Scroller { get; private set; }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Scroller = GetTemplateChild("PART_Scroller") as ScrollViewer;
		}
	}
}
