/*
 * Texts of the language dictionary that the program names instead of numbering: the value of a
 * member is the UID of its text.
 */
namespace Interfaces.DB.Enums
{
    public enum LanguageKeys
    {
        Info,
        TerminalNumberLabel
    }
}
