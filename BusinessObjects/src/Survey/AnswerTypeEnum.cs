/*
 * How a survey question lays out its answers and how free answers are typed.
 */
namespace Garvifen.Common.BusinessObjects.Survey
{
    public enum AnswerTypeEnum
    {
        RadioList,
        CheckList,
        Keyboard,
        NumPad,
        MultiInput,
        AddNumber
    }

    public enum AnswerMethodEnum
    {
        Keyboard,
        Numpad
    }
}
