/*
 * State of the running survey shared by its pages and commands: the run's GUID, the question
 * numbering, the answers collected for a question and its sub-questions, and the parent answer a
 * sub-question page picks up. A question is handed to its page in the "SurveyQuestion" variable;
 * the page is chosen by the question's layout type, a sub-question opens in the dialog window.
 * Votes go to the kiosk database, from where the events sender delivers them.
 */
using System.Collections.Generic;
using Dispatcher.Context;
using Dispatcher.ServiceMenu;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;
using Interfaces.DB;
using Utilities;

namespace Dispatcher.Helpers
{
    public static class SurveyHelper
    {
        private static IDBSurveyManager surveyManager;

        public static IDBSurveyManager SurveyManager
        {
            get { return surveyManager ?? (surveyManager = DependencyManager.Resolve<IDBSurveyManager>()); }
        }

        public static string CurrentSurveyGuid { get; set; }

        public static int CountQuestions { get; set; }

        public static int QuestionNumber { get; set; }

        public static int? ParentAnswerId { get; set; }

        public static bool IsSubQuestion { get; set; }

        /// <summary>
        ///     Ответы, собранные для текущего вопроса и его подвопросов
        /// </summary>
        public static readonly List<AnswerViewModel> SelectedAnswersData = new List<AnswerViewModel>();

        public static void SetQuestionsCount()
        {
            CountQuestions = SurveyManager.GetQuestionsCount(ServiceMenuContext.Instance.UserGroupProfileId);
        }

        /// <summary>
        ///     Загрузка следующего вопроса, на который в этом опросе еще не отвечали
        /// </summary>
        public static void LoadRandomQuestion()
        {
            var question = SurveyManager.RandomSurveyQuestion(CurrentSurveyGuid, ServiceMenuContext.Instance.UserGroupProfileId);
            if (question == null)
            {
                // Its OK button closes the survey through the page's DialogOK.
                UIDispatcher.ShowTextMessageBox("Опитування завершено", 30);
                return;
            }
            LoadQuestion(question, false);
        }

        public static void LoadAnswesrForQuestion(SurveyQuestion question)
        {
            LoadQuestion(SurveyManager.GetAnswersForSurveyQuestion(question), false);
        }

        /// <summary>
        ///     Показ вопроса на странице его раскладки
        /// </summary>
        /// <param name="question">Вопрос</param>
        /// <param name="isSubQuestion">Подвопрос открывается в диалоговом окне</param>
        public static void LoadQuestion(SurveyQuestion question, bool isSubQuestion)
        {
            ModuleContext.AllVariables["SurveyQuestion"] = question;

            string page;
            switch (question.LayoutType)
            {
                case AnswerTypeEnum.Keyboard:
                case AnswerTypeEnum.NumPad:
                case AnswerTypeEnum.MultiInput:
                    page = "Survey/InputLayout";
                    break;
                case AnswerTypeEnum.CheckList:
                    page = "Survey/MultiButtonsLayout";
                    break;
                case AnswerTypeEnum.AddNumber:
                    page = "Survey/CheckLayout";
                    break;
                default:
                    page = "Survey/ButtonsLayout";
                    break;
            }

            if (isSubQuestion)
                UIDispatcher.ShowDialogWindow(page);
            else
                UIDispatcher.LoadPage(page, false, true);
        }

        /// <summary>
        ///     Сохранение голосов опроса
        /// </summary>
        public static void SaveSurveyVote(List<SurveyVoteData> votes)
        {
            foreach (var vote in votes)
            {
                SurveyManager.SaveSurveyVote(vote);
            }
        }

        /// <summary>
        ///     Убирает ответы подвопроса, открытого ответом, с которого сняли выбор
        /// </summary>
        public static void DeleteSubAnswers(AnswerViewModel answer)
        {
            SelectedAnswersData.RemoveAll(o => o.ParentAnswerId == answer.AnswerID);
        }
    }
}
