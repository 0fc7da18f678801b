/*
 * Reads the survey questions linked through SURVEY_PROFILE_QUESTIONS to the survey profile of one
 * user group profile, and yields each joined row as a SurveyQuestion built by ParseSurveyQuestion.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

using Garvifen.Common.BusinessObjects.Survey;
#endregion

namespace Garvifen.Terminal.Modules
{
	internal partial class TerminalDbLayer
	{
		#region ISurveyManager Members

		public IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId)
		{
			// The three-way join keeps only questions attached to a profile whose
			// user_group_profile_id matches; a question linked by several matching rows is
			// returned once per link.
			using (var cmd = new SQLiteCommand(@"select sq.survey_question_id,
                                                        sq.question_text,
                                                        sq.answer_type,
                                                        sq.answer_method            
                                                          from SURVEY_PROFILES as sp,
                                                               SURVEY_PROFILE_QUESTIONS as spq,
                                                               SURVEY_QUESTIONS as sq
                                                          where sp.user_group_profile_id = @user_group_profile_id AND
                                                                spq.survey_profile_id = sp.survey_profile_id AND
                                                                sq.survey_question_id = spq.survey_question_id", Connection))
			{
				cmd.Parameters.AddWithValue("user_group_profile_id", userGroupProfileId);
				// Because the method is an iterator, the query runs only when enumeration starts,
				// and the command and reader stay open until the caller finishes or disposes the
				// enumeration.
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						SurveyQuestion question = ParseSurveyQuestion(reader);
						yield return question;
					}
				}
			}
		}

		/// <summary>
		/// Количество вопросов опросов
		/// </summary>
		public int SurveyQuestionCount
		{
			get
			{
				using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM SURVEY_QUESTIONS", Connection))
				{
					return Convert.ToInt32(cmd.ExecuteScalar());
				}
			}
		}

		#endregion
	}
}
