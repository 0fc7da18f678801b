/*
 * Input kinds for utility bill parameters; Default is the zero value.
 */
namespace Garvifen.Common.BusinessObjects.Utilities
{
	public enum UtilityParameterTypes
	{
		Default,
		Text,
		Number
	}
}
