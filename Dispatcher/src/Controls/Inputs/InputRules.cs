/*
 * The rules all on-screen inputs follow. A piece is added only while the text stays within
 * MaxChars and matches ProcessMask. An input is complete when its text matches CompleteMask, or,
 * with no CompleteMask, when it is not empty. An empty mask imposes nothing.
 */
using System.Text.RegularExpressions;

namespace Dispatcher.Controls.Inputs
{
	internal static class InputRules
	{
		public static string Append(string text, string value, int? maxChars, string processMask)
		{
			var result = (text ?? string.Empty) + value;
			if (maxChars.HasValue && result.Length > maxChars.Value)
				return text;
			if (!string.IsNullOrEmpty(processMask) && !Regex.IsMatch(result, processMask))
				return text;
			return result;
		}

		public static string RemoveLast(string text)
		{
			return string.IsNullOrEmpty(text) ? string.Empty : text.Substring(0, text.Length - 1);
		}

		public static bool IsComplete(string text, string completeMask)
		{
			return string.IsNullOrEmpty(completeMask)
				? !string.IsNullOrEmpty(text)
				: Regex.IsMatch(text ?? string.Empty, completeMask);
		}
	}
}
