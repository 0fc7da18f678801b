/*
 * Account or contract number input whose masks come from the service.
 */
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Inputs
{
	public class RegexMaskedLabel : BaseLabel
	{
	}
}
