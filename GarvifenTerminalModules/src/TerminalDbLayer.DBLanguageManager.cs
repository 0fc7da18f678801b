/*
 * Reads and rewrites the kiosk's screen texts stored in LANGUAGES_DICTONARY.
 * FillLanguageDictionary splits each stored value for one language into plain text plus optional
 * tag and content markers. It keys them by dictionary entry, marker kind and service id.
 * UpdateLanguages swaps out the standard entries, the rows whose lang_serv_id is null, in one
 * transaction under the shared locker. LanguagesCount counts exactly those rows, and GetLanguageId
 * maps a language name to the id that FillLanguageDictionary takes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region Implementation of IDBLanguageManager

        //метод подготавливает словарь для облегчения динамического управления интерфейсом
        public Dictionary<int, Dictionary<string, Dictionary<int, String>>> FillLanguageDictionary(int langId)
        {
            // The result is shaped as result[langDictId]["Text" | "Tag" | "Content"][serviceId] =
            // string. "Text" exists for every entry, but "Tag" and "Content" appear only when some
            // row carried that marker, so callers must check the key first. A later row with the
            // same entry and service id overwrites an earlier one.
            var temp = new Dictionary<int, Dictionary<string, Dictionary<int, String>>>();
            String sql = "SELECT  lang.[lang_dict_id], lang.[lang_serv_id], lang.[value] " +
                         " FROM    LANGUAGES_DICTONARY AS lang " +
                         " WHERE   lang.[lang_id] = @lang_id" +
                         " ORDER BY lang.[lang_dict_id]";
            using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.Add("@lang_id", DbType.Int32);
                command.Parameters["@lang_id"].Value = langId;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // A language with no rows yields null, not an empty dictionary.
                    if (!reader.HasRows)
                        return null;

                    while (reader.Read())
                    {
                        int langDictId = reader.SafeValue<int>("lang_dict_id");
                        int? langServId = reader.SafeValue<int?>("lang_serv_id");
                        String langValue = reader.SafeValue<String>("value");
                        String langTag=null;
                        String langContent = null;

                        #region Тэги
                        // Markers are parsed in the order Tag, Content, Text. The first two cut
                        // their marker out of langValue, so the Text slice never contains them.
                        if (langValue.Contains("[Tag")) // присутствие тэга
                        {
                            int tagBegin = langValue.IndexOf("[Tag", StringComparison.Ordinal);

                            // Skips the four characters of "[Tag" plus the one separator character
                            // after it. A value that ends right at "[Tag" makes Substring throw.
                            String tagTemp = langValue.Substring(tagBegin + 5);//длина тэга
                            // A missing "]" is clamped to 0, which gives an empty tag.
                            int tagSize = Math.Max(0, tagTemp.IndexOf("]", StringComparison.Ordinal));

                            langTag = tagTemp.Substring(0, Math.Max(0, tagSize));
                            // Removes 4 + 1 + tagSize + 1 characters: the marker, the separator,
                            // the tag and the "]". For example, "[Tag:btn1]Hello" gives tagSize 4
                            // and langTag "btn1", then removes 10 characters and leaves "Hello".
                            langValue = langValue.Remove(tagBegin, tagSize + 6);

                        }
                        #endregion

                        #region Переменные
                        if (langValue.Contains("[Content")) // присутствие тэга
                        {
                            int tagBegin = langValue.IndexOf("[Content", StringComparison.Ordinal);
                            // "[Content" is eight characters, and the ninth, the separator, is
                            // skipped as well.
                            String tagTemp = langValue.Substring(tagBegin + 9);//длина переменной
                            int tagSize = Math.Max(0, tagTemp.IndexOf("]", StringComparison.Ordinal));

                            langContent = tagTemp.Substring(0, tagSize);
                            // Removes 8 + 1 + tagSize + 1 characters, so "[Content:sum]Pay" yields
                            // content "sum" and leaves "Pay".
                            langValue = langValue.Remove(tagBegin, tagSize + 10);
                        }
                        #endregion

                        #region Значения
                        String langText;
                        if (langValue.Contains("[Text"))
                        {
                            int tagBegin = langValue.IndexOf("[Text", StringComparison.Ordinal);
                            // Keeps only what follows "[Text" and its separator, so anything
                            // before the marker is dropped.
                            langValue = langValue.Substring(tagBegin + 6);
                            int tagSize = Math.Max(0, langValue.IndexOf("]", StringComparison.Ordinal));
                            // The text ends at the first "]", so "[Text:Pay] later" gives "Pay".
                            // Without a closing bracket the text is empty.
                            langText = langValue.Substring(0, tagSize);
                        }
                        else
                        {
                            // With no "[Text" marker, whatever remains after the Tag and Content
                            // cuts is the text.
                            langText = langValue;
                        }
                        #endregion

                        // Rows with no lang_serv_id go under service id 0. These are the standard
                        // texts that UpdateLanguages replaces.
                        int servId = langServId ?? 0;
                        if (!temp.ContainsKey(langDictId))
                        {
                            //создаем
                            temp[langDictId] = new Dictionary<string, Dictionary<int, string>>();
                        }
                        if (!temp[langDictId].ContainsKey("Text"))
                        {
                            temp[langDictId]["Text"] = new Dictionary<int, string>();
                        }
                        temp[langDictId]["Text"][servId] = langText;

                        if (langTag != null)
                        {
                            if (!temp[langDictId].ContainsKey("Tag"))
                            {
                                temp[langDictId]["Tag"] = new Dictionary<int, string>();
                            }
                            temp[langDictId]["Tag"][servId] = langTag;
                        }

                        if (langContent != null)
                        {
                            if (!temp[langDictId].ContainsKey("Content"))
                            {
                                temp[langDictId]["Content"] = new Dictionary<int, string>();
                            }
                            temp[langDictId]["Content"][servId] = langContent;
                        }
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// Replaces every standard text (lang_serv_id null) with the supplied list, and rows bound
        /// to a service are left alone. An empty list deletes all standard texts and still commits.
        /// A null list throws from the foreach, which is not a SQLiteException, so only the finally
        /// block runs.
        /// </summary>
        public void UpdateLanguages(List<Common.BusinessObjects.ServicePageLangParam> languages)
        {
            lock(locker)
            {

                SQLiteTransaction transaction = null;
                try
                {
                    transaction = Connection.BeginTransaction();

                    //перед началом обновления удаляем те стандартные параметры, которые к нам привело ncp
                    String sql = "DELETE FROM LANGUAGES_DICTONARY WHERE languages_dictonary.[lang_serv_id] is NULL";
                    // The delete runs first so that the new standard set does not sit beside the
                    // old one.
                    using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
                    {
                        command.ExecuteNonQuery();
                    }


                    // The insert leaves lang_serv_id out, so the new rows take that column's
                    // default.
                    sql =
                        "INSERT INTO LANGUAGES_DICTONARY (lang_id, lang_dict_id, value) " +
                        "VALUES(@lang_id, @lang_dict_id, @value)";
                    foreach (var language in languages)
                    {
                        // Each entry gets a new command, all inside the one transaction, so a
                        // failure on any entry also undoes the delete.
                        using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
                        {
                            command.Parameters.Add("@lang_id", DbType.Int32);
                            command.Parameters["@lang_id"].Value = language.LangID;
                            command.Parameters.Add("@lang_dict_id", DbType.Int32);
                            command.Parameters["@lang_dict_id"].Value = language.LangDictID;
                            command.Parameters.Add("@value", DbType.String);
                            command.Parameters["@value"].Value = language.Value;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (SQLiteException ex)
                {
                    // Rolls back, logs at fatal level and rethrows. The caller still sees the
                    // SQLiteException and the previous standard texts stay in place.
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }

                    Logger.FatalFormat("ошибка при обновлении стандартных языков. {0}", ex.Message);
                    throw;
                }
                finally
                {
                    // Disposal runs on every path, including after a commit.
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lang_id of the first row whose language equals name, or 0 when no row
        /// matches.
        /// </summary>
        public int GetLanguageId(string name)
        {
            int langId = 0;
            String sql = "SELECT  lang.[lang_id] " +
                         "FROM    LANGUAGES AS lang " +
                         "WHERE   lang.[language] = @language";

            using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.Add("@language", DbType.String);
                command.Parameters["@language"].Value = name;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        langId = reader.SafeValue<int>("lang_id");
                    }
                }
            }
            return langId;
        }

        public int LanguagesCount
        {
            get
            {
                int count = 0;

                // Counts standard text rows (lang_serv_id null) across all languages, not distinct
                // languages. For example, 3 languages with 50 standard texts each give 150, and an
                // empty table gives 0.
                String sql = "SELECT COUNT(*) as count FROM LANGUAGES_DICTONARY WHERE lang_serv_id is null";
                using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.SafeValue<int>("count");
                        }
                    }
                }

                return count;
            }
        }

        #endregion
    }
}
