/*
 * A suggestion in three languages, as the server sends it in JSON; each language's name becomes
 * an autocomplete entry of that language.
 */
namespace Dispatcher.AnimationKeyboards.AutoComplete
{
	public class AutoCompleteValues
	{
		public string Id { get; set; }

		public string NameUa { get; set; }

		public string NameRu { get; set; }

		public string NameEn { get; set; }
	}
}
