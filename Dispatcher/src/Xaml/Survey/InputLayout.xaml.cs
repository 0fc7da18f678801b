/*
 * Survey page for typed answers whose Next button depends on filled-in answer text rather than on
 * the mere presence of a selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.Common.BusinessObjects.Enums;

namespace Dispatcher.Xaml.Survey
{
    /// <summary>
    /// Interaction logic for InputLayout.xaml
    /// </summary>
    public partial class InputLayout
    {
        public InputLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With NumPad, one answer with non-empty AnswerData is enough. With MultiInput, every
        /// answer of the question must be filled: if there are 3 answers and 2 have text, the count
        /// is 2, which is not 3, so the result is false. Any other layout returns true.
        /// </summary>
        public override bool SurveyNextButtonEnabled(IEnumerable<AnswerViewModel> surveyAnswers)
        {
            switch (Question.LayoutType)
            {
                case Garvifen.Common.BusinessObjects.Survey.AnswerTypeEnum.Keyboard:
                case Garvifen.Common.BusinessObjects.Survey.AnswerTypeEnum.NumPad:
                    return surveyAnswers.Any(r => !string.IsNullOrEmpty(r.AnswerData));

                case Garvifen.Common.BusinessObjects.Survey.AnswerTypeEnum.MultiInput:
                    return surveyAnswers.Count(r => !string.IsNullOrEmpty(r.AnswerData)) == Question.Answers.Count;

                default: return true;
            }
        }
    }
}
