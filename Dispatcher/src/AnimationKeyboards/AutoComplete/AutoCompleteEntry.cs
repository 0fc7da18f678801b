/*
 * One suggestion of the autocomplete keyboard: an id, the name shown and the keywords whose
 * beginning the typed text is matched against.
 */
namespace Dispatcher.AnimationKeyboards.AutoComplete
{
	public class AutoCompleteEntry
	{
		public AutoCompleteEntry(string id, string displayName, params string[] keywordStrings)
		{
			ID = id;
			DisplayName = displayName;
			KeywordStrings = keywordStrings;
		}

		public string ID { get; private set; }

		public string DisplayName { get; private set; }

		public string[] KeywordStrings { get; private set; }
	}
}
