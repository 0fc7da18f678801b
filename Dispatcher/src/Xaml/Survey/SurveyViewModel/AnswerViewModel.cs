/*
 * View model around one survey answer.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dispatcher.Annotations;
using Garvifen.Common.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey.SurveyViewModel
{
	/// <summary>
	/// Класс отстаения для вьюмодели ответа в опросе
	/// </summary>
	public class AnswerViewModel:INotifyPropertyChanged
	{

		/// <summary>
		/// Most properties read and write straight through to this wrapped object, so edits change
		/// it directly. Only AnswerData and ParentAnswerId are stored in the view model itself.
		/// </summary>
		private SurveyAnswer surveyAnswer;

		public int AnswerID
		{
			get { return surveyAnswer.AnswerID; }
			set
			{
				// Every setter raises PropertyChanged, even when the value is unchanged.
				surveyAnswer.AnswerID = value;
				OnPropertyChanged("AnswerID");
			}
		}

		public int QuestionID
		{
			get { return surveyAnswer.QuestionID; }
			set
			{
				surveyAnswer.QuestionID = value;
				OnPropertyChanged("QuestionID");
			}
		}

		public string AnswerText
		{
			get { return surveyAnswer.AnswerText; }
			set
			{
				surveyAnswer.AnswerText = value;
				OnPropertyChanged("AnswerText");
			}
		}

		public int? SortOrder
		{
			get { return surveyAnswer.SortOrder; }
			set
			{
				surveyAnswer.SortOrder = value;
				OnPropertyChanged("SortOrder");
			}
		}
		public int? NextQuestionId
		{
			get { return surveyAnswer.NextQuestionId; }
			set
			{
				surveyAnswer.NextQuestionId = value;
				OnPropertyChanged("NextQuestionId");
			}
		}

		private string answerData;
		public string AnswerData
		{
			get { return answerData; }
			set
			{
				answerData = value;
				OnPropertyChanged("AnswerData");
			}
		}
		/// <summary>
		/// Raises no change notification, so bindings to it only see the value present when they
		/// first read it.
		/// </summary>
		public int? ParentAnswerId { get; set; }

		#region implemented interfaces
		public AnswerViewModel(SurveyAnswer surveyAnswer)
		{
			this.surveyAnswer = surveyAnswer;
		}

		/// <summary>
		/// Leaves surveyAnswer unset, so the pass-through properties need the wrapping constructor.
		/// </summary>
		public AnswerViewModel()
		{

		}
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
