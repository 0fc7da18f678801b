/*
 * Storage contract for kiosk surveys: reading questions and their answers, optionally filtered by
 * a nullable user group profile id, saving votes, marking a batch of votes as sent, replacing
 * profile data and removing votes up to a date. Votes go in through SaveSurveyVote, are read as a
 * list through SurveyVotes and go back through MarkSurveyVotesAsSend.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;

namespace Interfaces.DB
{
    public interface IDBSurveyManager
    {
        int SurveyQuestionCount { get; }

        IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId);
        SurveyQuestion GetAnswersForSurveyQuestion(SurveyQuestion question);

        List<SurveyVoteData> SurveyVotes { get; }
        int GetQuestionNumber(string guid);
        void MarkSurveyVotesAsSend(List<SurveyVoteData> surveyVoteDatas);

        SurveyQuestion RandomSurveyQuestion(string surveyGuid, int? userGroupProfileId);
        int GetQuestionsCount(int? userGroup);
        SurveyQuestion GetSurveyQuestion(int questionID);
        int ClearSurveyQuestions();
        int ClearSurveyProfiles();
        /// <summary>
        /// Replaces survey profile data from three sequences given together: profiles, questions
        /// and the links between them.
        /// </summary>
        void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfilequestions, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions);

        void SaveSurveyVote(SurveyVoteData answer);
        int RemoveSurveyVotes(DateTime last);
    }
}
