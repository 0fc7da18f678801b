/*
 * Manages the MULTIMEDIA records and the integrity_data flag of the services that use them.
 * Services reach media in two ways: SERVICE_PARAMS rows with page_param_type 3 hold a multimedia
 * id in number_value, and SERVICES_BUTTONS columns hold image ids. The read methods map rows to
 * Multimedia objects. DeleteMultimedia drops media with no references.
 * UpdateServicesIntegrityByMultimedias first marks every service usable, then marks unusable the
 * services tied to the given media.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region Implementation of IDBMultimediaManager

        /// <summary>
        /// Loads the whole table into a list, unfiltered and in no defined order. An empty table
        /// gives an empty list.
        /// </summary>
        public List<Multimedia> GetMultimedias()
        {
            var multimediaItems = new List<Multimedia>();
            const string sql = "select m.* from multimedia as m";
            using (var command = new SQLiteCommand(sql, Connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var multimedia = new Multimedia
                        {
                            MultimediaId = reader.SafeValue<decimal>("multimedia_id"),
                            MultimediaTypeId = reader.SafeValue<decimal>("multimedia_type_id"),
                            MultimediaCatalog = reader.SafeValue<string>("multimedia_catalog"),
                            MultimediaName = reader.SafeValue<string>("multimedia_name"),
                            MultimediaMd5 = reader.SafeValue<string>("multimedia_md5"),
                        };

                    multimediaItems.Add(multimedia);
                }
            }
            return multimediaItems;
        }

        public Multimedia GetMultimedia(decimal id)
        {
            // The explicit decimal-to-int cast drops any fraction, so 12.7 becomes 12. Values
            // outside the int range throw OverflowException.
            return GetMultimedia((int)id);
        }

        /// <summary>
        /// Удаление всех мультимедиа, а которых нет никаких привязок
        /// </summary>
        public void DeleteMultimedia()
        {
            // Runs under the locker in its own transaction. It keeps media referenced by a type 3
            // service parameter or used as a button's univarsal_image, and deletes every other
            // row.
            lock(locker)
            {
                // The IS NOT NULL filter is needed because NOT IN against a list that contains
                // NULL is never true. A single NULL parameter value would then stop every
                // deletion.
                using(var transaction = Connection.BeginTransaction())
                using(var command = new SQLiteCommand(@"delete FROM MULTIMEDIA WHERE multimedia_id not in (SELECT s.number_value FROM SERVICE_PARAMS S 
                             WHERE s.page_param_type = 3 AND s.number_value IS NOT NULL) 
                             and multimedia_id not in (select univarsal_image from serVICES_BUTTONS WHERE univarsal_image IS NOT NULL)", Connection, transaction))
                {
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns null when no row has that id. multimedia_id and multimedia_type_id are read by
        /// ordinal with GetInt32 and GetDecimal, while the text columns go through SafeValue.
        /// </summary>
        public Multimedia GetMultimedia(int id)
        {
            const string sql =
                "SELECT  m.[multimedia_id], m.[multimedia_type_id], m.[multimedia_catalog], m.[multimedia_md5], m.[multimedia_name] "
                + " FROM    MULTIMEDIA AS m "
                + " WHERE   m.multimedia_id=@multimedia_id";

            using (var command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.Add("@multimedia_id", DbType.Int32);
                command.Parameters["@multimedia_id"].Value = id;
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    reader.Read();

                    return new Multimedia
                               {
                                   MultimediaId = reader.GetInt32(reader.GetOrdinal("multimedia_id")),
                                   MultimediaTypeId = reader.GetDecimal(reader.GetOrdinal("multimedia_type_id")),
                                   MultimediaCatalog = reader.SafeValue<string>("multimedia_catalog"),
                                   MultimediaMd5 = reader.SafeValue<string>("multimedia_md5"),
                                   MultimediaName = reader.SafeValue<string>("multimedia_name"),
                               };
                }
            }
        }

        /// <summary>
        /// Sets integrity_data to 0 on the services the subquery selects. It binds no parameters
        /// and does not report how many rows changed.
        /// </summary>
        public void DisableServicesWithBrokenMultimedia()
        {
            const string sql = @"  UPDATE SERVICES SET integrity_data = 0 
                    WHERE serv_id in
                    (   SELECT  sp.serv_id FROM SERVICE_PARAMS sp, MULTIMEDIA m 
                        WHERE   m.multimedia_id = sp.number_value 
                        AND     sp.page_param_type = 3 
                        AND     sp.number_value is NULL
                    )";
            using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public Dictionary<int, Multimedia> GetMultimedias(int[] multIds)
        {
            var dictionary = new Dictionary<int, Multimedia>();
            // Null or empty input returns an empty dictionary without touching the database.
            if (multIds == null || !multIds.Any())
            {
                return dictionary;
            }

            // The ids are written into the SQL text as a comma list, so {3, 7, 12} becomes
            // "3,7,12" inside IN (...).
            var ids = multIds.AggregatedStringWithSeparator(",");
            var sql = string.Format(@"SELECT  m.[multimedia_id], m.[multimedia_type_id], m.[multimedia_catalog], m.[multimedia_md5], m.[multimedia_name] 
                  FROM    MULTIMEDIA AS m
                  WHERE   m.multimedia_id in ({0})", ids);
            using (var command = new SQLiteCommand(sql, Connection))
            using (var reader = command.ExecuteReader())
            {
                if (!reader.HasRows)
                {
                    return dictionary;
                }

                while (reader.Read())
                {
                    // Ids that were asked for but are absent from the table are simply missing
                    // from the result. Duplicate ids in multIds still yield one row each, because
                    // IN matches each row once.
                    var key = reader.SafeValue<int>("multimedia_id");
                    var multimedia = new Multimedia
                    {
                        MultimediaId = key,
                        MultimediaTypeId = reader.SafeValue<decimal>("multimedia_type_id"),
                        MultimediaCatalog = reader.SafeValue<string>("multimedia_catalog"),
                        MultimediaMd5 = reader.SafeValue<string>("multimedia_md5"),
                        MultimediaName = reader.SafeValue<string>("multimedia_name"),
                    };
                    dictionary.Add(key, multimedia);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Statement used by UpdateMultimedia. In SQLite, REPLACE INTO deletes a row that conflicts
        /// on a unique key before it inserts.
        /// </summary>
        private const string _UpdateMultimedia =
            "REPLACE INTO MULTIMEDIA "
            + "(multimedia_id, multimedia_type_id, multimedia_catalog, multimedia_md5, multimedia_name) "
            + "VALUES (@multimedia_id, @multimedia_type_id, @multimedia_catalog, @multimedia_md5, @multimedia_name)";

        /// <summary>
        /// Writes one media row inside the caller's transaction, which the caller commits or rolls
        /// back. It returns false for null without touching the database and true otherwise.
        /// Database errors propagate as exceptions.
        /// </summary>
        private bool UpdateMultimedia(
            Multimedia mItem, SQLiteTransaction transaction)
        {
            if (mItem == null)
            {
                return false;
            }

            // The row with this id is deleted first, so after the REPLACE below the stored row
            // holds exactly the five supplied values.
            const string sql = "delete FROM multimedia WHERE [multimedia_id] = @multimedia_id";
            using (SQLiteCommand command = new SQLiteCommand(sql, Connection, transaction))
            {
                command.Parameters.Add("@multimedia_id", DbType.Int32);
                command.Parameters["@multimedia_id"].Value = mItem.MultimediaId;
                command.ExecuteNonQuery();
            }

            using (SQLiteCommand command = new SQLiteCommand(_UpdateMultimedia, Connection, transaction))
            {
                command.Parameters.AddWithValue("@multimedia_id", mItem.MultimediaId);
                command.Parameters.AddWithValue("@multimedia_type_id", mItem.MultimediaTypeId);
                command.Parameters.AddWithValue("@multimedia_catalog", mItem.MultimediaCatalog);
                command.Parameters.AddWithValue("@multimedia_md5", mItem.MultimediaMd5);
                command.Parameters.AddWithValue("@multimedia_name", mItem.MultimediaName);
                command.ExecuteNonQuery();
            }

            return true;
        }


        public List<Multimedia> MultimediasForService(int servId)
        {
            // Holds the locker for both the query and ButtonInfoToShow. It collects media linked
            // through type 3 service parameters, then appends the button's UniversalImage when
            // there is one. MultimediaTypeId is not read here, so it is left unset on these items.
            // The same media can appear twice if it is both a parameter and the universal image.
            lock (locker)
            {
                var mulItems = new List<Multimedia>();

                #region запрашиваем мулитимедиа

                String sql = @"SELECT m.multimedia_id,
                                                    m.multimedia_catalog, 
                                                    m.multimedia_name,
	                                                m.multimedia_md5
                                             FROM   SERVICE_PARAMS sp
                                             JOIN   MULTIMEDIA m on m.multimedia_id = sp.number_value
                                             WHERE  sp.page_param_type = 3
                                             and    sp.serv_id = @service_id";

                using (SQLiteCommand command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.AddWithValue("@service_id", servId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var mulItem = new Multimedia
                                {
                                    MultimediaId = reader.SafeValue<int>("multimedia_id"),
                                    MultimediaCatalog = reader.SafeValue<String>("multimedia_catalog"),
                                    MultimediaName = reader.SafeValue<string>("multimedia_name"),
                                    MultimediaMd5 = reader.SafeValue<String>("multimedia_md5")
                                };
                                mulItems.Add(mulItem);
                            }
                        }
                    }
                }
                #endregion

                #region запрашиваем картинку из кнопки

                var btnInfo = ButtonInfoToShow(servId);
                // With no button info, only the parameter media are returned.
                if (btnInfo == null)
                {
                    return mulItems;
                }

                if (btnInfo.UniversalImage != null)
                {
                    mulItems.Add(btnInfo.UniversalImage);
                }

                #endregion

                return mulItems;
            }
        }
        /// <summary>
        /// Обновляет статусы сервисов по доступности картинок
        /// </summary>
        public int UpdateServicesIntegrityByMultimedias(IEnumerable<Multimedia> multimedias)
        {
            // Returns the number of services the second update set to 0. It returns 0 when
            // anything fails, because exceptions are logged here and not rethrown.
            var rowsEffected = 0;
            SQLiteTransaction transaction = null;
            try
            {
                // The media ids become the comma list used in every IN clause, so ids 5 and 9 give
                // "5,9". A null argument throws here, before any transaction exists, so the catch
                // only logs it.
                var mulString = multimedias.Select(o => o.MultimediaId).AggregatedStringWithSeparator(",");
                using (transaction = Connection.BeginTransaction())
                {
                    var updateQuery = string.Format(@"
                        update 	services 
                        set 	integrity_data = 0 
                        where 	services.[serv_id] in (
                        			select 	sp.[serv_id] 
                        			from 	service_params as sp 
                        			where 	sp.[page_param_type] = 3 
                        			and 	sp.[number_value] in ({0})
                        		)
                        or		services.[button_id] in (
                        			select 	sb.[button_id] 
                        			from 	SERVICES_BUTTONS as sb 
                        			where 	sb.logo_image in ({0}) 
                        			OR 		sb.normal_image in ({0})
                        			OR 		sb.hot_image in ({0})
                        			OR 		sb.univarsal_image in ({0})
                        		);", mulString);
                    // Every service is reset to 1 first, so a service whose media are no longer in
                    // the given set does not stay at 0. Both updates commit together.
                    using (var command = new SQLiteCommand(@"
                        update 	services 
                        set 	integrity_data = 1", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Marks a service 0 when a type 3 parameter or any of its button's logo,
                    // normal, hot or universal images is one of the given ids.
                    using (var command = new SQLiteCommand(updateQuery, Connection, transaction))
                    {
                        // A service matched by both conditions is counted once, since each row is
                        // updated once.
                        rowsEffected = command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                Logger.Error(ex.Message, ex);
            }
            return rowsEffected;
        }

        #endregion
    }
}
