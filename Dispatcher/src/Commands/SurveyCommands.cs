/*
 * Drives a survey run: StartTestCommand starts a run with a fresh GUID, LoadQuestionCommand shows
 * a question, and SaveSurveyVote collects the chosen answers and saves them. Answers build up in
 * SurveyHelper.SelectedAnswersData across a sub-question and its parent. They are saved together
 * and cleared before the next random question loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.ServiceMenu;
using Dispatcher.Xaml.Survey;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Команды для работы опроса.
    /// </summary>
    public class SurveyCommands
    {
        public static readonly ICommand LoadQuestionCommand = new RelayCommand(o =>
            {
                ModuleContext.ClientServiceContext.Clear();

                var question = o as SurveyQuestion;
                if (question != null)
                    SurveyHelper.LoadAnswesrForQuestion(question);
                else
                    SurveyHelper.LoadRandomQuestion();
            }, 
            o => { return false; });

        public static readonly ICommand SaveSurveyVote = new RelayCommand(selectedAnswers =>
                {
                    // Only AnswerViewModel items from a list parameter are kept; a parameter that
                    // is not an IList returns without changes.
                    var answers = (selectedAnswers as IList)?.OfType<Xaml.Survey.SurveyViewModel.AnswerViewModel>().ToList();
                    if (answers == null)
                        return;

                    SurveyHelper.SelectedAnswersData.AddRange(answers);
                    
                    // A sub-question closes its dialog and leaves its answers in
                    // SelectedAnswersData, so they are saved along with the next answers that are
                    // not from a sub-question. For example, 1 sub-question answer plus 2 parent
                    // answers give one save of 3 records.
                    if (SurveyHelper.IsSubQuestion)
                    {
                        SurveyHelper.IsSubQuestion = false;
                        UIDispatcher.CloseDialogWindow();
                        return;
                    }

                    List<SurveyVoteData> answersz = SurveyHelper.SelectedAnswersData.Select(o => new SurveyVoteData()
                        {
                            AnswerData = o.AnswerData, 
                            SurveyAnswerGuid = SurveyHelper.CurrentSurveyGuid, 
                            SurveyAnswerId = o.AnswerID, 
                            SurveyQuestionId = o.QuestionID, 
                            UserId = ServiceMenuContext.Instance.UserID
                        }).ToList();

                    SurveyHelper.SaveSurveyVote(answersz);

                    SurveyHelper.SelectedAnswersData.Clear();

                    SurveyHelper.QuestionNumber++;
                    
                    SurveyHelper.LoadRandomQuestion();
                });

        public static readonly ICommand StartTestCommand = new RelayCommand(o =>
            {
                SurveyHelper.SelectedAnswersData.Clear();
                // A new GUID per run ties every vote saved during it to the same run.
                SurveyHelper.CurrentSurveyGuid = Guid.NewGuid().ToString();
                SurveyHelper.SetQuestionsCount();
                // The count is taken first, so a survey with no configured questions stops with a
                // message instead of loading one.
                if (SurveyHelper.CountQuestions == 0)
                {
                    UIDispatcher.ShowTextMessageBox("Для прохождения теста не настроены вопросы", 20, true, false);
                    return;
                }
                SurveyHelper.QuestionNumber = 1;
                LoadQuestionCommand.Execute(null);
            },
                o =>
                    {
                        return ServiceMenuContext.Instance.UserGroupProfileId != null;
                    });

        public static readonly ICommand LoadQuestionSelectorCommand = new RelayCommand(o =>
            {
                UIDispatcher.LoadPage("Survey/QuestionSelect");
            });

        public static readonly ICommand LoadServiceMenu = new RelayCommand(o => { UIDispatcher.LoadPage(new ServiceMenuBase()); },
                                                                            r => { return false; });
    }
}
