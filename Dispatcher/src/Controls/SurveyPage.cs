/*
 * Base class for survey pages. On initialization it binds NextButtonEnabled to IsNextButtonEnable,
 * reads the current question from the page variables and wraps its answers in view models. List
 * selection changes replace SelectedAnswers and recompute the Next state through the virtual
 * SurveyNextButtonEnabled, which layouts override. SurveyHelper is the shared state between pages:
 * it carries the parent answer id, the question numbering and the sub-answer cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.Controls;
using Dispatcher.ServiceMenu;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.Common.BusinessObjects.Survey;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Базовый класс для страниц опроса
    /// </summary>
    public class SurveyPage : Page
    {
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // The binding is set before the question loads, so later IsNextButtonEnable changes
            // reach NextButtonEnabled.
            SetBinding();
            if (Variables != null)
            {
                Question = Variables.ValueFor<SurveyQuestion>("SurveyQuestion");
                // Every answer on this page is tagged with the parent answer id left by the page
                // that opened this sub-question.
                AnswerList = Question.Answers
                    .Select(item => new AnswerViewModel(item)
                    {
                        ParentAnswerId = SurveyHelper.ParentAnswerId
                    })
                    .ToList();
                // The id is cleared immediately so that a later page does not inherit it.
                SurveyHelper.ParentAnswerId = null;
                CountQuestions = SurveyHelper.CountQuestions;
                NumberQuestion = SurveyHelper.QuestionNumber;
                // Keeps the shown total from dropping below the current position: question 5 with
                // a stored count of 4 displays as 5 of 5.
                if (NumberQuestion > CountQuestions)
                    CountQuestions = NumberQuestion;
            }
        }

        private void SetBinding()
        {
            var relativeIsNextButtonEnableBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath("IsNextButtonEnable"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // TwoWay means a change to NextButtonEnabled also flows back into IsNextButtonEnable.
            BindingOperations.SetBinding(this, NextButtonEnabledProperty, relativeIsNextButtonEnableBinding);
        }

        public List<AnswerViewModel> SelectedAnswers
        {
            get { return (List<AnswerViewModel>)GetValue(SelectedAnswersProperty); }
            set { SetValue(SelectedAnswersProperty, value); }
        }

        /// <summary>
        /// Changes to SelectedAnswers go to BaseContentControl.PropertyChangedCallback only when
        /// the list reference is replaced, not when the list is edited in place.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedAnswersProperty =
            DependencyProperty.Register("SelectedAnswers", typeof(List<AnswerViewModel>), typeof(SurveyPage),
            new PropertyMetadata(new PropertyChangedCallback(BaseContentControl.PropertyChangedCallback)));

        /// <summary>
        /// Closing the survey returns to the default page when the service menu is in survey-only
        /// mode; otherwise it returns to the service menu.
        /// </summary>
        protected override void DialogOK(object sender)
        {
            if (ServiceMenuContext.Instance.IsOnlySurvey == true)
                UIDispatcher.LoadDefaultPage();
            else
                UIDispatcher.LoadPage(new ServiceMenu.ServiceMenuBase());
        }

        private List<AnswerViewModel> answerViewModels;
        public List<AnswerViewModel> AnswerList
        {
            get { return answerViewModels; }
            set
            {
                answerViewModels = value;
                NotifyPropertyChanged("AnswerList");
            }
        }

        private SurveyQuestion question;
        public SurveyQuestion Question
        {
            get { return question; }
            set
            {
                if (Equals(value, question)) return;
                question = value;
                NotifyPropertyChanged("Question");
            }
        }

        private bool isNextButtonEnable;
        public bool IsNextButtonEnable
        {
            get { return isNextButtonEnable; }
            set
            {
                if (Equals(value, isNextButtonEnable)) return;
                isNextButtonEnable = value;
                NotifyPropertyChanged("IsNextButtonEnable");
            }
        }

        private int numberQuestions;
        /// <summary>
        /// Unlike Question and IsNextButtonEnable, this setter always raises a change notification,
        /// even when the value is unchanged; CountQuestions does the same.
        /// </summary>
        public int NumberQuestion
        {
            get { return numberQuestions; }
            set
            {
                if (!Equals(value, numberQuestions))
                {
                    numberQuestions = value;
                }
                NotifyPropertyChanged("NumberQuestion");
            }
        }

        private int countQuestions;
        public int CountQuestions
        {
            get { return countQuestions; }
            set
            {
                if (!Equals(value, countQuestions))
                {
                    countQuestions = value;
                }
                NotifyPropertyChanged("CountQuestions");
            }
        }

        /// <summary>
        /// Убирает подтвержденный ответ из списка
        /// </summary>
        /// <param name="sender">ListboxItem</param>
        public void UnSelectedAnswer_OnHandler(object sender, RoutedEventArgs e)
        {
            // Ignores senders that are not list items or whose content is not an answer view
            // model.
            if (!(sender is ListBoxItem item)) return;
            var listBoxItemContent = item.Content;
            if (!(listBoxItemContent is AnswerViewModel answer)) return;
            // The existing list is edited in place, so the SelectedAnswers change callback does
            // not fire here, and the Next state is not recomputed by this handler.
            SelectedAnswers.RemoveWhere(r => r.AnswerID == answer.AnswerID);
            SurveyHelper.DeleteSubAnswers(answer);
        }

        /// <summary>
        /// проверяем надо ли включить кнопку или нет, добавляем элементы в список
        /// </summary>
        public void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!(sender is ListBox listBox)) return;
            // The selection is copied into a new list, so SelectedAnswers is a snapshot of the
            // selection rather than a live view of the ListBox selection.
            var selectedAnswers = listBox.SelectedItems?.OfType<AnswerViewModel>().ToList();
            if (selectedAnswers == null) return;
            SelectedAnswers = selectedAnswers;
            IsNextButtonEnable = SurveyNextButtonEnabled(selectedAnswers);
        }

        /// <summary>
        /// This default checks only how many answers are selected. Keyboard and NumPad need at
        /// least one, MultiInput needs as many as the question has answers, and every other layout
        /// is always allowed.
        /// </summary>
        public virtual bool SurveyNextButtonEnabled(IEnumerable<AnswerViewModel> surveyAnswers)
        {
            switch (Question.LayoutType)
            {
                case AnswerTypeEnum.Keyboard:
                case AnswerTypeEnum.NumPad:
                    return surveyAnswers.Any();

                case AnswerTypeEnum.MultiInput:
                    return surveyAnswers.Count() == Question.Answers.Count;

                default:
                    return true;
            }
        }
    }
}
