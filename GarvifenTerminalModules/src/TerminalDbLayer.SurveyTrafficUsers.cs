/*
 * Stores the kiosk's survey content, survey votes, per-period traffic counters and service-menu
 * users in a local SQLite database: the survey, traffic and user parts of the layer.
 * Survey content is replaced as a whole inside one transaction and then read back one question at
 * a time. A question counts as an entry question when no answer names it as its next question, and
 * a survey session, keyed by a guid, skips questions it already has votes for. Votes and traffic
 * rows each go through the same cycle: they are written, listed while unsent, stamped as sent, and
 * deleted once sent and old enough. Methods that take the shared locker run one at a time with
 * each other, but several methods here do not take it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using System.Linq;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;
using Utilities.ExtensionHelpers;


namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Counts the question links in every survey profile of the given user group, leaving out
        /// any question that some answer names in next_question_id. Such follow-up questions are
        /// only reached by choosing an answer, so the result is the number of entry questions a
        /// session can start from.
        /// </summary>
        public int GetQuestionsCount(int? userGroup)
        {
            int result;

            using (SQLiteCommand command = new SQLiteCommand("select count(1)" +
                                                               " from SURVEY_PROFILES as sp," +
                                                               " SURVEY_PROFILE_QUESTIONS as spq" +
                                                               " where sp.user_group_profile_id = @user_group_profile_id and" +
                                                               "       spq.survey_profile_id = sp.survey_profile_id and not EXISTS(select * from survey_answers as sa where  sa.next_question_id = spq.survey_question_id)", Connection))
            {
                command.Parameters.AddWithValue("user_group_profile_id", userGroup);
                // ExecuteScalar returns the single count(1) cell. Convert.ToInt32 turns SQLite's
                // 64-bit integer into an int.
                result = Convert.ToInt32(command.ExecuteScalar());
            }

            return result;
        }
        /// <summary>
        /// Replaces the profiles, the questions with their answers, and the profile-to-question
        /// links as one unit. Each table is emptied before the new rows are inserted, so data
        /// missing from the arguments is gone afterwards.
        /// </summary>
        public void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles,
                                            IEnumerable<SurveyQuestion> questions,
                                            IEnumerable<SurveyProfileQuestion> surveyProfileQuestions)
        {
            // Holds the shared locker for the whole replacement, so other locked methods cannot
            // run between the deletes and the inserts.
            lock (locker)
            {
                // If any insert throws, the transaction is disposed without Commit and rolls back,
                // so the old survey content stays in place.
                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    UpdateSurveyProfile(surveyProfiles, transaction);
                    UpdateSurveyQuestions(questions, transaction);
                    UpdateSurveyProfileQuestion(surveyProfileQuestions, transaction);
                    // Commit runs only after all three tables have been rewritten. A reader never
                    // sees new questions next to old links.
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Returns the first entry question for the user group's profiles that has no vote yet
        /// under this survey guid. The query has no ORDER BY, so "first" is whichever matching row
        /// SQLite returns. It does not pick a row at random.
        /// </summary>
        public SurveyQuestion RandomSurveyQuestion(string surveyGuid, int? userGroupProfileId)
        {
            // When SurveyQuestionCount is 0, the method returns null without running the query.
            if (SurveyQuestionCount == 0)
            {
                return null;
            }

            int randomSurveyQuestionId;

            // There are three filters. The question is linked to one of the group's profiles. It
            // has no survey_data row for this session guid. No answer points to it as a next
            // question. So after a session votes on question 7, question 7 is never offered to
            // that session again.
            using (SQLiteCommand command = new SQLiteCommand("select spq.survey_question_id" +
                                                               " from SURVEY_PROFILES as sp," +
                                                               "      SURVEY_PROFILE_QUESTIONS as spq" +
                                                               " where sp.user_group_profile_id = @user_group_profile_id and" +
                                                               "       spq.survey_profile_id = sp.survey_profile_id and " +
                                                               "                            spq.survey_question_id not in" +
                                                               "	                    ( select survey_question_id" +
                                                               "	                      from survey_data" +
                                                               "	                      where survey_answer_guid = @survey_guid) and" +
                                                               "       not EXISTS(select * from survey_answers as sa where  sa.next_question_id = spq.survey_question_id)" +
                                                               " limit 1", Connection))
            {
                command.Parameters.AddWithValue("survey_guid", surveyGuid);
                command.Parameters.AddWithValue("user_group_profile_id", userGroupProfileId);
                // When no row matches, ExecuteScalar gives null and Convert.ToInt32(null) gives 0.
                // The lookup below then runs for id 0.
                randomSurveyQuestionId = Convert.ToInt32(command.ExecuteScalar());
            }

            // The method's result is whatever GetSurveyQuestion returns for that id. That is null
            // when no question row has the id.
            return GetSurveyQuestion(randomSurveyQuestionId);
        }
        /// <summary>
        /// Counts the votes stored under one survey session guid. After two answers in a session
        /// the result is 2, which gives the position of the next question.
        /// </summary>
        public int GetQuestionNumber(string surveyGuid)
        {
            int result;

            using (SQLiteCommand command = new SQLiteCommand("select count(1)" +
                                                               " from survey_data" +
                                                               " where survey_answer_guid = @survey_guid", Connection))
            {
                command.Parameters.AddWithValue("survey_guid", surveyGuid);
                result = Convert.ToInt32(command.ExecuteScalar());
            }

            return result;
        }

        /// <summary>
        /// Loads one question row by id and attaches its answers. Returns null when no row has that
        /// id.
        /// </summary>
        public SurveyQuestion GetSurveyQuestion(int questionID)
        {
            using (SQLiteCommand command = new SQLiteCommand("select * from SURVEY_QUESTIONS sq where sq.survey_question_id = @questionID", Connection))
            {
                command.Parameters.AddWithValue("questionID", questionID);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read. survey_question_id is treated as the question's
                    // identity.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        SurveyQuestion surveyQuestion = ParseSurveyQuestion(reader);
                        // Runs a second query on the same connection to fill Answers. The object
                        // it returns is the same one that was just parsed.
                        return GetAnswersForSurveyQuestion(surveyQuestion);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the current reader row to a SurveyQuestion. answer_type and answer_method are
        /// stored as integers and cast to their enums. A C# cast does not check that the number is
        /// a defined member.
        /// </summary>
        private SurveyQuestion ParseSurveyQuestion(SQLiteDataReader reader)
        {
            return new SurveyQuestion()
            {
                QuestionId = DBValueHelper.SafeValue<int>(reader, "survey_question_id"),
                LayoutType = (AnswerTypeEnum)DBValueHelper.SafeValue<int>(reader, "answer_type"),
                LayoutMethod = (AnswerMethodEnum)DBValueHelper.SafeValue<int>(reader, "answer_method"),
                QuestionText = DBValueHelper.SafeValue<string>(reader, "question_text")
            };
        }

        /// <summary>
        /// Replaces question.Answers with its SURVEY_ANSWERS rows, ordered by sort_order, and
        /// returns the same instance. A question with no answer rows gets an empty list, never
        /// null.
        /// </summary>
        public SurveyQuestion GetAnswersForSurveyQuestion(SurveyQuestion question)
        {
            // Rows are matched on question_id. The order of the list comes only from sort_order.
            using (SQLiteCommand command = new SQLiteCommand("select * from SURVEY_ANSWERS sa where sa.question_id = @questionID" +
                                                             " order by sa.sort_order", Connection))
            {
                command.Parameters.AddWithValue("questionID", question.QuestionId);

                using (SQLiteDataReader resultQuestionReader = command.ExecuteReader())
                {
                    var answers = new List<SurveyAnswer>();

                    while (resultQuestionReader.Read())
                    {
                        SurveyAnswer answer = new SurveyAnswer
                        {
                            AnswerID = DBValueHelper.SafeValue<int>(resultQuestionReader, "survey_answer_id"),
                            AnswerText = DBValueHelper.SafeValue<string>(resultQuestionReader, "answer_text"),
                            NextQuestionId = DBValueHelper.SafeValue<int?>(resultQuestionReader, "next_question_id"),
                            QuestionID = DBValueHelper.SafeValue<int>(resultQuestionReader, "question_id"),
                            SortOrder = DBValueHelper.SafeValue<int>(resultQuestionReader, "sort_order"),
                        };
                        answers.Add(answer);
                    }

                    // The assignment runs after the read loop, so any answers the caller had
                    // already set are overwritten rather than added to.
                    question.Answers = answers;
                }
            }

            return question;
        }

        /// <summary>
        /// Deletes every question and its answers outside any explicit transaction. Returns only
        /// the number of question rows removed.
        /// </summary>
        public int ClearSurveyQuestions()
        {
            return ClearSurveyQuestions(null);
        }
        /// <summary>
        /// Deletes every survey profile outside any explicit transaction and returns the number of
        /// rows removed.
        /// </summary>
        public int ClearSurveyProfiles()
        {
            return ClearSurveyProfiles(null);
        }

        /// <summary>
        /// A null transaction runs the delete in SQLite's own per-statement transaction. A non-null
        /// one makes the delete part of the caller's unit.
        /// </summary>
        private int ClearSurveyProfiles(SQLiteTransaction transaction)
        {
            int result;

            using (SQLiteCommand command = new SQLiteCommand("delete from SURVEY_PROFILES", Connection, transaction))
            {
                result = command.ExecuteNonQuery();
            }

            return result;
        }
        /// <summary>
        /// Empties SURVEY_ANSWERS first and SURVEY_QUESTIONS second, so no answer row is left
        /// behind for a question that is gone.
        /// </summary>
        private int ClearSurveyQuestions(SQLiteTransaction transaction)
        {
            int result;

            // The number of answers deleted is discarded. It is not part of the returned value.
            using (SQLiteCommand command = new SQLiteCommand("delete from SURVEY_ANSWERS", Connection, transaction))
            {
                command.ExecuteNonQuery();
            }

            using (SQLiteCommand command = new SQLiteCommand("delete from SURVEY_QUESTIONS", Connection, transaction))
            {
                result = command.ExecuteNonQuery();
            }

            // Only the question delete count is returned. For example, 3 questions with 12 answers
            // gives 3.
            return result;
        }

        private int ClearSurveyProfileQuestions(SQLiteTransaction transaction)
        {
            int result;

            using (SQLiteCommand command = new SQLiteCommand("delete from SURVEY_PROFILE_QUESTIONS", Connection, transaction))
            {
                result = command.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Clear-then-insert. An empty sequence leaves SURVEY_PROFILES empty. A null sequence
        /// throws in the foreach after the table has already been cleared, and the caller's
        /// transaction then undoes the delete.
        /// </summary>
        private void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, SQLiteTransaction transaction = null)
        {
            ClearSurveyProfiles(transaction);

            foreach (SurveyProfiles surveyProfile in surveyProfiles)
            {
                SaveSurveyProfile(surveyProfile, transaction);
            }
        }

        /// <summary>
        /// Same clear-then-insert as the profiles. SaveSurveyQuestion writes each question's
        /// answers as well, so answers are replaced together with their questions.
        /// </summary>
        private void UpdateSurveyQuestions(IEnumerable<SurveyQuestion> questions, SQLiteTransaction transaction = null)
        {
            ClearSurveyQuestions(transaction);

            foreach (SurveyQuestion question in questions)
            {
                SaveSurveyQuestion(question, transaction);
            }
        }

        /// <summary>
        /// Rewrites the profile-to-question link table, which the counting and selection queries
        /// join through.
        /// </summary>
        private void UpdateSurveyProfileQuestion(IEnumerable<SurveyProfileQuestion> surveyProfileQuestions, SQLiteTransaction transaction = null)
        {
            ClearSurveyProfileQuestions(transaction);

            foreach (SurveyProfileQuestion surveyProfileQuestion in surveyProfileQuestions)
            {
                SaveSurveyProfileQuestion(surveyProfileQuestion, transaction);
            }
        }

        /// <summary>
        /// Inserts one link row. A null element throws ArgumentNullException, which aborts the
        /// surrounding transaction.
        /// </summary>
        private void SaveSurveyProfileQuestion(SurveyProfileQuestion surveyProfileQuestion, SQLiteTransaction transaction)
        {
            if (surveyProfileQuestion == null) throw new ArgumentNullException("surveyProfileQuestion");
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO SURVEY_PROFILE_QUESTIONS(survey_profile_id,survey_question_id) VALUES(@survey_profile_id, @survey_question_id)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_profile_id", surveyProfileQuestion.SurveyProfileId);
                command.Parameters.AddWithValue("survey_question_id", surveyProfileQuestion.SurveyQuestionId);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts one profile with its user group and is_only_survey flag. The profile id comes
        /// from the object; it is not generated here.
        /// </summary>
        private void SaveSurveyProfile(SurveyProfiles surveyProfile, SQLiteTransaction transaction)
        {
            if (surveyProfile == null) throw new ArgumentNullException("surveyProfile");
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO SURVEY_PROFILES(survey_profile_id,user_group_profile_id,is_only_survey) VALUES(@survey_profile_id, @user_group_profile_id,@is_only_survey)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_profile_id", surveyProfile.SurveyProfileId);
                command.Parameters.AddWithValue("user_group_profile_id", surveyProfile.UserGroupProfileId);
                command.Parameters.AddWithValue("is_only_survey", surveyProfile.IsOnlySurvey);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts the question row and then one SURVEY_ANSWERS row per answer, all in the caller's
        /// transaction.
        /// </summary>
        private void SaveSurveyQuestion(SurveyQuestion question, SQLiteTransaction transaction)
        {
            if (question == null) throw new ArgumentNullException("question");
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO SURVEY_QUESTIONS(survey_question_id,question_text,answer_type,answer_method) VALUES(@survey_question_id, @question_text, @answer_type,@answer_method)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_question_id", question.QuestionId);
                command.Parameters.AddWithValue("question_text", question.QuestionText);
                command.Parameters.AddWithValue("answer_type", question.LayoutType);
                command.Parameters.AddWithValue("answer_method", question.LayoutMethod);
                command.ExecuteNonQuery();
            }

            // Answers are written only when the collection is not empty according to the IsEmpty
            // helper.
            if (!question.Answers.IsEmpty())
            {
                foreach (var answer in question.Answers)
                {
                    using (
                        SQLiteCommand command =
                            new SQLiteCommand(
                                "INSERT INTO SURVEY_ANSWERS(survey_answer_id,question_id,answer_text,normal_image_id,pressed_image_id,sort_order,next_question_id) VALUES(@survey_answer_id,@question_id,@answer_text,@normal_image_id,@pressed_image_id,@sort_order,@next_question_id)",
                                Connection, transaction))
                    {
                        command.Parameters.AddWithValue("survey_answer_id", answer.AnswerID);
                        // question_id is taken from the parent question, not from
                        // answer.QuestionID, so every answer is stored under the question it was
                        // saved with.
                        command.Parameters.AddWithValue("question_id", question.QuestionId);
                        command.Parameters.AddWithValue("answer_text", answer.AnswerText);
                        command.Parameters.AddWithValue("sort_order", answer.SortOrder);
                        command.Parameters.AddWithValue("normal_image_id", answer.NormalImage);
                        command.Parameters.AddWithValue("pressed_image_id", answer.PressedImage);
                        command.Parameters.AddWithValue("next_question_id", answer.NextQuestionId);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Stores one vote. It takes neither the locker nor a transaction.
        /// </summary>
        public void SaveSurveyVote(SurveyVoteData answer)
        {
            if (answer == null) throw new ArgumentNullException("answer");


            using (SQLiteCommand command =
                new SQLiteCommand(
                    "INSERT INTO SURVEY_DATA(survey_answer_guid, survey_question_id, survey_answer_id, answer_data,user_id,answer_guid,create_date) VALUES(@survey_answer_guid, @survey_question_id, @survey_answer_id, @answer_data,@user_id,@answer_guid,@create_date)",
                    Connection))
            {
                command.Parameters.AddWithValue("survey_answer_guid", answer.SurveyAnswerGuid);
                command.Parameters.AddWithValue("survey_question_id", answer.SurveyQuestionId);
                command.Parameters.AddWithValue("survey_answer_id", answer.SurveyAnswerId);
                command.Parameters.AddWithValue("answer_data", answer.AnswerData);
                command.Parameters.AddWithValue("user_id", answer.UserId);
                // Each stored row gets a new answer_guid. SurveyVotes hands this guid back out,
                // and MarkSurveyVotesAsSend uses it to find the row again.
                command.Parameters.AddWithValue("answer_guid", Guid.NewGuid().ToString());
                // create_date is local time as text, precise to the minute. Two votes in the same
                // minute share the same value.
                command.Parameters.AddWithValue("create_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Builds a new list of every vote whose send_date is still NULL, each time it is read. The
        /// list is empty, not null, when all votes are sent.
        /// </summary>
        public List<SurveyVoteData> SurveyVotes
        {
            get
            {
                var result = new List<SurveyVoteData>();

                // Only unsent rows are selected. After MarkSurveyVotesAsSend stamps a row, it no
                // longer appears here.
                using (SQLiteCommand command = new SQLiteCommand("select * from Survey_Data where send_date is NULL ", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var survey = new SurveyVoteData
                            {
                                AnswerGuid = DBValueHelper.SafeValue<string>(reader, "answer_guid"),
                                CreateDate = DBValueHelper.SafeValue<DateTime>(reader, "create_date"),
                                SurveyAnswerId = DBValueHelper.SafeValue<int>(reader, "survey_answer_id"),
                                SurveyQuestionId = DBValueHelper.SafeValue<int>(reader, "survey_question_id"),
                                SurveyAnswerGuid = DBValueHelper.SafeValue<string>(reader, "survey_answer_guid"),
                                AnswerData = DBValueHelper.SafeValue<string>(reader, "answer_data"),
                                UserId = DBValueHelper.SafeValue<int>(reader, "user_id"),

                            };

                            result.Add(survey);
                        }
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Stamps send_date on each listed vote, matching rows by answer_guid, under the locker. A
        /// null list is logged and nothing changes. An empty list commits a transaction that does
        /// nothing.
        /// </summary>
        public void MarkSurveyVotesAsSend(List<SurveyVoteData> surveyVoteDatas)
        {
            lock (locker)
            {
                if (surveyVoteDatas == null)
                {
                    Logger.Error("received surveyVotes are null");
                    return;
                }


                // The SQL text is built once. Each vote gets its own command with its own
                // parameters.
                var sqlCommandText = new System.Text.StringBuilder();
                sqlCommandText.Append("update        SURVEY_DATA");
                sqlCommandText.Append(" set          send_date = @nowDateTime");
                sqlCommandText.Append(" where        [answer_guid] = @answer_guid");

                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    foreach (SurveyVoteData surveyVote in surveyVoteDatas)
                    {
                        using (var cmd = new SQLiteCommand(sqlCommandText.ToString(), Connection))
                        {
                            // The stamp is the current local time as text. Any non-null value is
                            // enough for SurveyVotes to stop listing the row.
                            cmd.Parameters.AddWithValue("nowDateTime", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                            // A guid that matches no row updates nothing and raises no error.
                            cmd.Parameters.AddWithValue("answer_guid", surveyVote.AnswerGuid);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                return;
            }
        }

        /// <summary>
        /// Deletes votes created at or before the given moment, but only those that already have a
        /// send_date. Unsent votes are never removed here. Returns the number of rows deleted.
        /// </summary>
        public int RemoveSurveyVotes(DateTime last)
        {
            using (var cmd = new SQLiteCommand("delete from Survey_Data where create_date <= @last and send_date not null", Connection))
            {
                cmd.Parameters.AddWithValue("last", last);
                return Convert.ToInt32(cmd.ExecuteNonQuery());
            }
        }


        #region Сбор статистики

        /// <summary>
        /// Upserts the traffic value for one period under the locker. An existing row is
        /// overwritten, not added to. Calling it with 100 and then with 150 for the same period
        /// leaves 150.
        /// </summary>
        public void UpdateTrafficByPeriod(DateTime period, long value)
        {
            lock (locker)
            {
                using (var cmd = new SQLiteCommand("SELECT kiosk_traffic_id FROM KIOSK_TRAFFIC WHERE (period = @period) LIMIT 1", Connection))
                {
                    cmd.Parameters.Add("@period", DbType.DateTime);
                    cmd.Parameters["@period"].Value = period;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // A row for this period already exists, so its id is read and that row is
                        // updated instead of adding a second row for the same period.
                        if (reader.HasRows)
                        {
                            reader.Read();

                            int kioskTrafficId = DBValueHelper.SafeValue<int>(reader, "kiosk_traffic_id");

                            // Resetting time_sent to NULL makes an already-sent period eligible
                            // for GetTrafficToSend again, so the changed value gets sent once
                            // more.
                            using (var sendCmd = new SQLiteCommand("UPDATE KIOSK_TRAFFIC SET value = @value, time_sent = NULL WHERE (kiosk_traffic_id = @kiosk_traffic_id)", Connection))
                            {
                                sendCmd.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                                sendCmd.Parameters["@kiosk_traffic_id"].Value = kioskTrafficId;

                                sendCmd.Parameters.Add("@value", DbType.Int64);
                                sendCmd.Parameters["@value"].Value = value;

                                sendCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // No row exists for this period. A new one is inserted with time_sent
                            // left unset, which marks it as not yet sent.
                            using (var addCmd = new SQLiteCommand("INSERT INTO KIOSK_TRAFFIC (period, value) VALUES (@period, @value)", Connection))
                            {
                                addCmd.Parameters.Add("@period", DbType.DateTime);
                                addCmd.Parameters["@period"].Value = period;

                                addCmd.Parameters.Add("@value", DbType.Int64);
                                addCmd.Parameters["@value"].Value = value;

                                addCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored value for a period, or 0 when the period has no row. A missing period
        /// and a stored 0 look the same to the caller.
        /// </summary>
        public int GetTrafficByPeriod(DateTime period)
        {
            lock (locker)
            {
                int result = 0;

                using (var cmd = new SQLiteCommand("SELECT value FROM KIOSK_TRAFFIC WHERE period = @period", Connection))
                {
                    cmd.Parameters.Add("@period", DbType.DateTime);
                    cmd.Parameters["@period"].Value = period;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = DBValueHelper.SafeValue<int>(reader, "value");
                        }
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Returns the lowest-id unsent row whose period is strictly earlier than the argument, or
        /// null when there is none. A row for exactly the given period is never returned.
        /// </summary>
        public KioskTraffic GetTrafficToSend(DateTime period)
        {
            lock (locker)
            {
                KioskTraffic kioskTraffic = null;

                // Only one row is returned per call. After it is passed to MarkTrafficAsSent, the
                // next call returns the next unsent row, so repeated call-and-mark pairs drain the
                // backlog in id order.
                using (var cmd = new SQLiteCommand("SELECT * FROM KIOSK_TRAFFIC WHERE period < @period AND time_sent IS NULL ORDER BY kiosk_traffic_id ASC LIMIT 1", Connection))
                {
                    cmd.Parameters.Add("@period", DbType.DateTime);
                    cmd.Parameters["@period"].Value = period;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();

                            kioskTraffic = new KioskTraffic
                            {
                                KioskTrafficID = DBValueHelper.SafeValue<int>(reader, "kiosk_traffic_id"),
                                Period = reader.GetDateTime(reader.GetOrdinal("period")),
                                Value = DBValueHelper.SafeValue<int>(reader, "value")
                            };
                        }
                    }
                }

                return kioskTraffic;
            }
        }

        /// <summary>
        /// Stamps a traffic row as sent, using SQLite's CURRENT_TIMESTAMP, which is UTC. The row
        /// then stops appearing in GetTrafficToSend until UpdateTrafficByPeriod clears the stamp.
        /// </summary>
        public void MarkTrafficAsSent(int kioskTrafficId)
        {
            lock (locker)
            {
                using (var cmd = new SQLiteCommand("UPDATE KIOSK_TRAFFIC SET time_sent = CURRENT_TIMESTAMP WHERE (kiosk_traffic_id = @kiosk_traffic_id)", Connection))
                {
                    cmd.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                    cmd.Parameters["@kiosk_traffic_id"].Value = kioskTrafficId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes one traffic row by id, whether or not it has been sent.
        /// </summary>
        public void DeleteTraffic(int kioskTrafficId)
        {
            lock (locker)
            {
                using (var cmd = new SQLiteCommand("DELETE FROM KIOSK_TRAFFIC WHERE (kiosk_traffic_id = @kiosk_traffic_id)", Connection))
                {
                    cmd.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                    cmd.Parameters["@kiosk_traffic_id"].Value = kioskTrafficId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Prunes rows whose period is strictly before the given moment and that have been sent.
        /// Unsent rows are kept, however old they are.
        /// </summary>
        public void DeleteTraffic(DateTime dateTime)
        {
            lock (locker)
            {
                using (var cmd = new SQLiteCommand("DELETE FROM KIOSK_TRAFFIC WHERE (period < @period) AND (time_sent IS NOT NULL)", Connection))
                {
                    cmd.Parameters.Add("@period", DbType.DateTime);
                    cmd.Parameters["@period"].Value = dateTime;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion


        /// <summary>
        /// Получить пользователя по логину
        /// </summary>
        /// <param name="login">Логин</param>
        /// <param name="passwordMD5">пароль</param>
        /// <returns>Пользователь</returns>
        public User GetUser(string login, string passwordMD5)
        {
            lock (locker)
            {
                User result = null;

                // A null or empty login or hash returns null without touching the database.
                if (!String.IsNullOrEmpty(login) && !String.IsNullOrEmpty(passwordMD5))
                {
                    using (
                        var cmd = new SQLiteCommand(
                            "SELECT * " +
                            "FROM USERS " +
                            "WHERE user_login = @user_login " +
                            "AND upper(user_pass_servicemenu) = @user_pass_servicemenu", Connection))
                    {
                        cmd.Parameters.Add("@user_login", DbType.String);
                        cmd.Parameters["@user_login"].Value = login;

                        cmd.Parameters.Add("@user_pass_servicemenu", DbType.String);
                        // Both sides are upper-cased before comparing, so a hex hash passed as
                        // "ab12" matches one stored as "AB12".
                        cmd.Parameters["@user_pass_servicemenu"].Value = passwordMD5.ToUpper();

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first matching row is used. When nothing matches, result
                            // stays null.
                            if (reader.Read())
                            {
                                // UserPassword holds the stored column value as written, not the
                                // upper-cased form used in the comparison.
                                result = new User
                                {
                                    UserID = DBValueHelper.SafeValue<int>(reader, "user_id"),
                                    UserName = DBValueHelper.SafeValue<String>(reader, "user_name"),
                                    UserLogin = reader.GetString(reader.GetOrdinal("user_login")),
                                    UserPassword = reader.GetString(reader.GetOrdinal("user_pass_servicemenu")),
                                    UserMail = DBValueHelper.SafeValue<String>(reader, "user_mail"),
                                    UserGroupProfileId = DBValueHelper.SafeValue<int?>(reader, "user_group_profile_id")

                                };
                            }
                        }
                    }
                }

                return result;
            }
        }
    }
}
