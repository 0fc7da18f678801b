/*
 * Grouped input in groups of three digits, as a confirmation code "123 456".
 */
namespace Dispatcher.Controls.Inputs
{
	public class TreepleGroupedInput : GroupedInput
	{
		protected override int GroupLength
		{
			get { return 3; }
		}
	}
}
