/*
 * Survey page where choosing an answer that has a follow-up question opens that question as a
 * sub-question.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces.DB;
using Utilities;
using Dispatcher.Xaml.Survey.SurveyViewModel;

namespace Dispatcher.Xaml.Survey
{
    public partial class ImagesLayout
    {
        public ImagesLayout()
        {
            InitializeComponent();
        }

        private static IDBSurveyManager surveyManager;
        /// <summary>
        /// Resolved once on first use and cached in a static field shared by all instances.
        /// </summary>
        public static IDBSurveyManager SurveyManager => surveyManager ?? (surveyManager = DependencyManager.Resolve<IDBSurveyManager>());

        private void ListAnswers_OnSelected(object sender, RoutedEventArgs e)
        {
            if (!(sender is ListBoxItem listBoxItem)) return;
            var answer = listBoxItem.Content as AnswerViewModel;
            // Answers without NextQuestionId do nothing here.
            if (!(answer?.NextQuestionId.HasValue ?? false)) return;
            // The parent id is picked up and cleared by the next SurveyPage when it initializes.
            SurveyHelper.ParentAnswerId = answer.AnswerID;
            SurveyHelper.IsSubQuestion = true;
            SurveyHelper.LoadQuestion(SurveyManager.GetSurveyQuestion(answer.NextQuestionId.Value), true);
        }
    }
}
