/*
 * The on-screen keyboard an input asks for.
 */
namespace Garvifen.Common.BusinessObjects.Enums
{
    public enum KeyboardType
    {
        Input,
        SurveyKeyboard,
        SurveyNumpad
    }
}
