/*
 * Texts of the language dictionary that the pages name instead of numbering: the value of a member
 * is the UID of its text.
 */
namespace Garvifen.Common.Language
{
    public enum LanguageUid
    {
        InformationMessage,
        VoucherDescr,
        PayInformationProcessing,
        ErrorPayMaxMessage,
        ErrorPayMinMessage
    }
}
