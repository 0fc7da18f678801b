/*
 * Page that lists the survey questions available to the current service-menu user group profile.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.ServiceMenu;
using Garvifen.Common.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey
{
	/// <summary>
	/// Interaction logic for QuestionSelect.xaml
	/// </summary>
	public partial class QuestionSelect
    {
		public QuestionSelect()
		{
			InitializeComponent();
		}
		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			// The list is loaded once, on initialization, for the profile in use at that moment.
			SurveyQuestionsSelector.ItemsSource = SurveyHelper.SurveyManager.GetSurveyQuestions(ServiceMenuContext.Instance.UserGroupProfileId);
		}
	}
}
