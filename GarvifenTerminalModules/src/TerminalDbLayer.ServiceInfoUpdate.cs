/*
 * Keeps the kiosk's local SQLite catalogue of payable services in step with the data received for
 * each service, and removes services together with the rows that only they used.
 * UpdateServicesInfo writes one service and its related rows in a single transaction and stores
 * the status hash last. After committing, it marks the service complete only if no page
 * parameter's UpdateMultimedia call returned true. NotValidServicesList reads that integrity_data
 * flag back, and the flag can also be set for one service or for all of them.
 * DeleteServiceInfoById removes the given service plus every service flagged incomplete, then
 * sweeps orphaned media, dictionary, parameter, commission, currency, provider and group rows.
 * Every method, including the NotValidServicesList getter, serializes on the shared locker object
 * and uses the shared Connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Interfaces;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Update service latest info
        /// </summary>
        /// <param name="serviceInfo">service info</param>
        /// <param name="serviceHash">service status hash</param>
        public void UpdateServicesInfo(ServiceInfo serviceInfo, string serviceHash)
        {
            // Monitor locks are re-entrant, so UpdateServiceIntegrity, which takes the same lock,
            // can be called at the end of this method on the same thread without blocking.
            lock (locker)
            {
                // A null argument writes nothing and leaves the integrity flag untouched. Service,
                // its Currency, ServicesGroup and Provider, and PayCommissions are dereferenced
                // without checks and must be non-null.
                if (serviceInfo == null)
                    return;

                // Counts the page parameters whose UpdateMultimedia call returned true. Only a
                // final count of zero lets this method mark the service complete after the commit.
                var multimediaCount = 0;
                // All writes below share this transaction. If any statement or dereference throws
                // before Commit, disposing the transaction rolls everything back, including the
                // service row itself.
                using (var transaction = Connection.BeginTransaction())
                {
                    #region service

                    // REPLACE deletes any existing row that conflicts on a unique key and inserts
                    // a new one. Columns not listed here, such as integrity_data, are therefore
                    // not carried over from the old row and take the table default until
                    // UpdateServiceIntegrity sets them.
                    var query = @"REPLACE INTO SERVICES 
                                (serv_id, 
                                currency_id, 
                                group_id, 
                                prov_id, 
                                serv_name, 
                                serv_descr, 
                                pay_min,
                                pay_max,
                                check_template,
                                online_validation,
                                first_bill,
                                activated,
                                group_priority,
                                button_id,
                                service_hash,
                                search_keys,
                                problem_check_template,
                                importance)
                                VALUES
                                (@serv_id, 
                                @currency_id, 
                                @group_id, 
                                @prov_id, 
                                @serv_name, 
                                @serv_descr, 
                                @pay_min,
                                @pay_max,
                                @check_template,
                                @online_validation,
                                @first_bill,
                                @activated,
                                @group_priority,
                                @button_id,
                                @service_hash,
                                @search_keys,
                                @problem_check_template,
                                @importance)";


                    using (var servicesAdd = new SQLiteCommand(query, Connection, transaction))
                    {
                        servicesAdd.Parameters.Add("@serv_id", DbType.Int32).Value =
                            serviceInfo.Service.ServiceID;
                        servicesAdd.Parameters.Add("@currency_id", DbType.Int32).Value =
                            serviceInfo.Service.Currency.CurrencyID;
                        servicesAdd.Parameters.Add("@group_id", DbType.Int32).Value =
                            serviceInfo.Service.ServicesGroup.GroupID;
                        servicesAdd.Parameters.Add("@prov_id", DbType.Int32).Value =
                            serviceInfo.Service.Provider.ProviderID;
                        servicesAdd.Parameters.Add("@serv_name", DbType.String).Value =
                            serviceInfo.Service.ServiceName;
                        // An empty or null description is stored as NULL rather than as an empty
                        // string; both check templates below follow the same rule.
                        servicesAdd.Parameters.Add("@serv_descr", DbType.String).Value =
                            !string.IsNullOrEmpty(serviceInfo.Service.ServiceDescription)
                                ? serviceInfo.Service.ServiceDescription
                                : (object)DBNull.Value;
                        // Nullable numbers fall through the ?? to a boxed DBNull when they have no
                        // value. For example, PayMin null gives a NULL pay_min, while PayMin 50
                        // stores 50; first_bill, group_priority, button_id and importance work the
                        // same way.
                        servicesAdd.Parameters.Add("@pay_min", DbType.Decimal).Value = serviceInfo.Service.PayMin ??
                                                                                       (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@pay_max", DbType.Decimal).Value = serviceInfo.Service.PayMax ??
                                                                                       (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@check_template", DbType.String).Value = !string.IsNullOrEmpty(
                                                                                                 serviceInfo.Service
                                                                                                     .CheckTemplate)
                                                                                                 ? serviceInfo.Service
                                                                                                     .CheckTemplate
                                                                                                 : (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@problem_check_template", DbType.String).Value =
                            !string.IsNullOrEmpty(
                                serviceInfo.Service
                                    .ProblemCheckTepmlate)
                                ? serviceInfo.Service
                                    .ProblemCheckTepmlate
                                : (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@online_validation", DbType.Boolean).Value =
                            serviceInfo.Service.OnlineValidation;
                        servicesAdd.Parameters.Add("@first_bill", DbType.Int32).Value = serviceInfo.Service.FirstBill ??
                                                                                        (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@activated", DbType.Boolean).Value = serviceInfo.Service.Activated;
                        servicesAdd.Parameters.Add("@group_priority", DbType.Int32).Value =
                            serviceInfo.Service.GroupPriority ??
                            (object)DBNull.Value;
                        servicesAdd.Parameters.Add("@button_id", DbType.Int32).Value =
                            serviceInfo.Service.ParentButtonId ??
                            (object)DBNull.Value;
                        // The hash is written empty here and replaced only by the UPDATE just
                        // before Commit, inside the same transaction. A committed row therefore
                        // carries the new hash only when all related rows were written too.
                        servicesAdd.Parameters.Add("@service_hash", DbType.String).Value =
                            string.Empty;
                        servicesAdd.Parameters.Add("@search_keys", DbType.String).Value =
                            serviceInfo.Service.SearchKeys;
                        servicesAdd.Parameters.Add("@importance", DbType.Int32).Value =
                            serviceInfo.Service.Importance ??
                            (object)DBNull.Value;
                        servicesAdd.ExecuteNonQuery();
                    }

                    #endregion

                    #region service group

                    // count is reused by the group, provider and currency existence checks; each
                    // check overwrites it before it is tested.
                    int count;
                    using (var servicesAdd = new SQLiteCommand("select count(group_id) from SERVICE_GROUPS where group_id = @group_id", Connection, transaction))
                    {
                        servicesAdd.Parameters.Add("@group_id", DbType.Int32).Value = serviceInfo.Service.ServicesGroup.GroupID;
                        count = Convert.ToInt32(servicesAdd.ExecuteScalar());
                    }

                    // An existing group is left as it is, so a changed group name or description
                    // in serviceInfo is not written. Only a group id not yet stored gets a row.
                    if (count == 0)
                    {
                        query = @"REPLACE INTO SERVICE_GROUPS (group_id, group_name, group_descr) VALUES (@group_id, @group_name, @group_descr)";

                        using (var serviceGroupsAdd = new SQLiteCommand(query, Connection, transaction))
                        {
                            serviceGroupsAdd.Parameters.Add("@group_id", DbType.Int32);
                            serviceGroupsAdd.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;
                            serviceGroupsAdd.Parameters.Add("@group_name", DbType.String);
                            serviceGroupsAdd.Parameters["@group_name"].Value =
                                serviceInfo.Service.ServicesGroup.GroupName;
                            serviceGroupsAdd.Parameters.Add("@group_descr", DbType.String);
                            serviceGroupsAdd.Parameters["@group_descr"].Value =
                                !string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.GroupDescription)
                                    ? serviceInfo.Service.ServicesGroup.GroupDescription
                                    : (object)DBNull.Value;
                            serviceGroupsAdd.ExecuteNonQuery();
                        }
                    }

                    #endregion

                    #region provider

                    // Same pattern as for groups: a count of 0 means the provider id is new, and
                    // only then are its name and description stored.
                    using (var servicesAdd = new SQLiteCommand("select count(prov_id) from PROVIDERS where prov_id = @prov_id", Connection, transaction))
                    {
                        servicesAdd.Parameters.Add("@prov_id", DbType.Int32).Value = serviceInfo.Service.Provider.ProviderID;
                        count = Convert.ToInt32(servicesAdd.ExecuteScalar());
                    }

                    if (count == 0)
                    {
                        query = @"REPLACE INTO PROVIDERS (prov_id, prov_name, prov_descr) VALUES (@prov_id, @prov_name, @prov_descr)";

                        using (var providesAdd = new SQLiteCommand(query, Connection, transaction))
                        {
                            providesAdd.Parameters.Add("@prov_id", DbType.Int32);
                            providesAdd.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;
                            providesAdd.Parameters.Add("@prov_name", DbType.String);
                            providesAdd.Parameters["@prov_name"].Value = serviceInfo.Service.Provider.ProviderName;
                            providesAdd.Parameters.Add("@prov_descr", DbType.String);
                            providesAdd.Parameters["@prov_descr"].Value =
                                !string.IsNullOrEmpty(serviceInfo.Service.Provider.ProviderDescription)
                                    ? serviceInfo.Service.Provider.ProviderDescription
                                    : (object)DBNull.Value;
                            providesAdd.ExecuteNonQuery();
                        }
                    }

                    #endregion

                    #region currencies

                    using (var servicesAdd = new SQLiteCommand("select count(currency_id) from CURRENCIES where currency_id = @currency_id", Connection, transaction))
                    {
                        servicesAdd.Parameters.Add("@currency_id", DbType.Int32).Value = serviceInfo.Service.Currency.CurrencyID;
                        count = Convert.ToInt32(servicesAdd.ExecuteScalar());
                    }

                    // Currency names are stored only for a currency id not yet present; empty
                    // names become NULL.
                    if (count == 0)
                    {
                        query = @"REPLACE INTO CURRENCIES (currency_id, currency_name, currency_short_name) VALUES (@currency_id, @currency_name, @currency_short_name)";

                        using (var currenciesAdd = new SQLiteCommand(query, Connection, transaction))
                        {
                            currenciesAdd.Parameters.Add("@currency_id", DbType.Int32);
                            currenciesAdd.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;
                            currenciesAdd.Parameters.Add("@currency_name", DbType.String);
                            currenciesAdd.Parameters["@currency_name"].Value =
                                !string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyName)
                                    ? serviceInfo.Service.Currency.CurrencyName
                                    : (object)DBNull.Value;
                            currenciesAdd.Parameters.Add("@currency_short_name", DbType.String);
                            currenciesAdd.Parameters["@currency_short_name"].Value =
                                !string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyShortName)
                                    ? serviceInfo.Service.Currency.CurrencyShortName
                                    : (object)DBNull.Value;
                            currenciesAdd.ExecuteNonQuery();
                        }
                    }

                    #endregion

                    #region commissions

                    // The service's earlier commission rows are deleted first, as the page
                    // parameters below are, so that an update replaces them instead of adding
                    // to them. The service id of each new row comes from the item, not from
                    // serviceInfo.Service.
                    using (var commissionsDel = new SQLiteCommand("DELETE FROM COMMISSIONS_EX WHERE serv_id = @serv_id", Connection, transaction))
                    {
                        commissionsDel.Parameters.Add("@serv_id", DbType.Int32).Value = serviceInfo.Service.ServiceID;
                        commissionsDel.ExecuteNonQuery();
                    }
                    foreach (var item in serviceInfo.PayCommissions)
                    {
                        query = @"REPLACE INTO COMMISSIONS_EX (serv_id, date_from, date_to, time_from, time_to, amount_from, amount_to, comm_rate, comm_sum, comm_min, comm_max, round_left, round_right, round_grain, pay_method_id) 
                                 VALUES (@serv_id, @date_from, @date_to, @time_from, @time_to, @amount_from, @amount_to, @comm_rate, @comm_sum, @comm_min, @comm_max, @round_left, @round_right, @round_grain, @pay_method_id)";
                        using (var commissionsAdd = new SQLiteCommand(query, Connection, transaction))
                        {
                            commissionsAdd.Parameters.Add("@serv_id", DbType.Int32);
                            commissionsAdd.Parameters["@serv_id"].Value = item.ServiceID;

                            commissionsAdd.Parameters.Add("@date_from", DbType.DateTime);
                            commissionsAdd.Parameters["@date_from"].Value = item.DateFrom ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@date_to", DbType.DateTime);
                            commissionsAdd.Parameters["@date_to"].Value = item.DateTo ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@time_from", DbType.Time);
                            commissionsAdd.Parameters["@time_from"].Value = item.TimeFrom ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@time_to", DbType.Time);
                            commissionsAdd.Parameters["@time_to"].Value = item.TimeTo ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@amount_from", DbType.Decimal);
                            commissionsAdd.Parameters["@amount_from"].Value = item.AmountFrom ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@amount_to", DbType.Decimal);
                            commissionsAdd.Parameters["@amount_to"].Value = item.AmountTo ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@comm_rate", DbType.Decimal);
                            commissionsAdd.Parameters["@comm_rate"].Value = item.CommissionRate ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@comm_sum", DbType.Decimal);
                            commissionsAdd.Parameters["@comm_sum"].Value = item.CommissionSum ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@comm_min", DbType.Decimal);
                            commissionsAdd.Parameters["@comm_min"].Value = item.CommissionMin ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@comm_max", DbType.Decimal);
                            commissionsAdd.Parameters["@comm_max"].Value = item.CommissionMax ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@round_left", DbType.Boolean);
                            commissionsAdd.Parameters["@round_left"].Value = item.RoundLeft ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@round_right", DbType.Boolean);
                            commissionsAdd.Parameters["@round_right"].Value = item.RoundRight ?? (object)DBNull.Value;
                            commissionsAdd.Parameters.Add("@round_grain", DbType.Decimal);
                            commissionsAdd.Parameters["@round_grain"].Value = item.RoundGrain ?? (object)DBNull.Value;
                            // AddWithValue lets the provider infer the parameter type from the
                            // PaymentMethod value, unlike the explicitly typed parameters around
                            // it.
                            commissionsAdd.Parameters.AddWithValue("@pay_method_id", item.PaymentMethod);
                            commissionsAdd.ExecuteNonQuery();
                        }
                    }

                    #endregion

                    #region language
                    // A null Language list skips this section and keeps the existing dictionary
                    // rows. Entries are upserted here and none are removed.
                    if (serviceInfo.Service.Language != null)
                    {
                        // The query text is built once, outside the loop, and a new command is
                        // created for each entry.
                        query = @"REPLACE INTO LANGUAGES_DICTONARY (lang_id, lang_dict_id, lang_serv_id, sub_item, value) VALUES (@lang_id, @lang_dict_id, @lang_serv_id, @sub_item, @value)";

                        foreach (var item in serviceInfo.Service.Language)
                        {
                            using (var servicesAdd = new SQLiteCommand(query, Connection, transaction))
                            {
                                servicesAdd.Parameters.Add("@lang_id", DbType.Int32);
                                servicesAdd.Parameters["@lang_id"].Value = item.LangID;
                                servicesAdd.Parameters.Add("@lang_dict_id", DbType.Int32);
                                servicesAdd.Parameters["@lang_dict_id"].Value = item.LangDictID;
                                servicesAdd.Parameters.Add("@lang_serv_id", DbType.Int32);
                                servicesAdd.Parameters["@lang_serv_id"].Value = item.LangServID;
                                servicesAdd.Parameters.Add("@sub_item", DbType.String);
                                servicesAdd.Parameters["@sub_item"].Value = item.SubItem;
                                servicesAdd.Parameters.Add("@value", DbType.String);
                                servicesAdd.Parameters["@value"].Value = item.Value;
                                servicesAdd.ExecuteNonQuery();
                            }
                        }
                    }
                    #endregion

                    #region serv_params
                    // A null ServiceParams leaves the stored parameters untouched, whereas an
                    // empty list deletes them all and inserts none.
                    if (serviceInfo.Service.ServiceParams != null)
                    {
                        query = @"INSERT INTO SERVICE_PARAMS 
                                (serv_id, 
                                page_param_id, 
                                param_subitem, 
                                parent_page_param_id, 
                                page_param_type, 
                                page_param_name, 
                                varchar_value,
                                number_value) VALUES
                                (@serv_id, 
                                @page_param_id, 
                                @param_subitem, 
                                @parent_page_param_id, 
                                @page_param_type, 
                                @page_param_name,
                                @varchar_value,                                
                                @number_value)";
                        // Parameters are replaced wholesale: all rows for the service are deleted
                        // first, so the plain INSERT below never meets rows from the previous set.
                        using (var servParamsDel = new SQLiteCommand("DELETE FROM SERVICE_PARAMS WHERE serv_id=@serv_id", Connection, transaction))
                        {
                            servParamsDel.Parameters.Add("@serv_id", DbType.Int32);
                            servParamsDel.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;
                            servParamsDel.ExecuteNonQuery();
                        }

                        foreach (var item in serviceInfo.Service.ServiceParams)
                        {
                            using (var servicesAdd = new SQLiteCommand(query, Connection, transaction))
                            {
                                servicesAdd.Parameters.Add("@serv_id", DbType.Int32);
                                // serv_id comes from the service, not from the parameter item.
                                servicesAdd.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;
                                servicesAdd.Parameters.Add("@page_param_id", DbType.Int32);
                                servicesAdd.Parameters["@page_param_id"].Value = item.PageParamId;
                                servicesAdd.Parameters.Add("@param_subitem", DbType.String);
                                servicesAdd.Parameters["@param_subitem"].Value = item.ParamSubitem;
                                servicesAdd.Parameters.Add("@parent_page_param_id", DbType.Int32);
                                servicesAdd.Parameters["@parent_page_param_id"].Value = item.ParentPageParamId;
                                servicesAdd.Parameters.Add("@page_param_type", DbType.Int32);
                                servicesAdd.Parameters["@page_param_type"].Value = item.PageParamType;
                                servicesAdd.Parameters.Add("@page_param_name", DbType.String);
                                servicesAdd.Parameters["@page_param_name"].Value = item.PageParamName;
                                servicesAdd.Parameters.Add("@varchar_value", DbType.String);
                                servicesAdd.Parameters["@varchar_value"].Value = item.VarcharValue;
                                servicesAdd.Parameters.Add("@number_value", DbType.Decimal);
                                servicesAdd.Parameters["@number_value"].Value = item.NumberValue;
                                servicesAdd.ExecuteNonQuery();
                            }

							// Runs for every parameter inside the same transaction. A true result
							// for any of them keeps multimediaCount above zero, so the service is
							// not marked complete here. For example, three parameters returning
							// false, true and false give multimediaCount 1.
							if (UpdateMultimedia(item.Multimedia, transaction))
								multimediaCount++;
                        }
                    }

                    #endregion

                    // This is the last write before Commit, so the stored hash matches the rows
                    // written above.
                    query = "UPDATE SERVICES SET service_hash = @service_hash WHERE (serv_id = @serv_id)";

                    using (var servicesUpdate = new SQLiteCommand(query, Connection, transaction))
                    {
                        servicesUpdate.Parameters.Add("@serv_id", DbType.Int32).Value = serviceInfo.Service.ServiceID;
                        servicesUpdate.Parameters.Add("@service_hash", DbType.String).Value = serviceHash;
                        servicesUpdate.ExecuteNonQuery();
                    }
                    // Commit happens before the integrity update, so the flag below is written in
                    // its own statement outside this transaction.
                    transaction.Commit();

                    // With zero true results the service is marked complete. Otherwise
                    // integrity_data keeps whatever the REPLACE left until UpdateServiceIntegrity
                    // is called elsewhere.
                    if (multimediaCount == 0)
                        UpdateServiceIntegrity(serviceInfo.Service.ServiceID, true);
                }                
            }
        }

        /// <summary>
        /// Is provider service has to be online validated
        /// </summary>
        /// <param name="serviceId">Service ID</param>
        /// <returns>true, if service validation is online</returns>
        public bool IsOnlineValidated(int serviceId)
        {
            // ExecuteScalar returns null when no row matches, and the unboxing cast to bool then
            // throws. A NULL column would come back as DBNull and also fail the cast, so the
            // service must exist and have a stored value.
            lock (locker)
            {
                using (var checkServiceCmd = new SQLiteCommand("SELECT online_validation FROM SERVICES WHERE serv_id = @serv_id", Connection))
                {
                    checkServiceCmd.Parameters.AddWithValue("@serv_id", serviceId);
                    return (bool)checkServiceCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Returns the ids of services whose integrity_data converts to integer 0. A NULL
        /// integrity_data makes the comparison NULL, so that row is not listed. For example, rows
        /// holding 0, 1 and NULL yield only the first.
        /// </summary>
        public List<int> NotValidServicesList
        {
            get
            {
                var notValidServices = new List<int>();
                // The cast to integer makes text '0' and integer 0 compare the same way.
                lock (locker)
                using (var integrityDataCmd = new SQLiteCommand("SELECT s.serv_id FROM   SERVICES s WHERE  cast(integrity_data as integer) = 0", Connection))
                using (var integrityDataReader = integrityDataCmd.ExecuteReader())
                {
                    if (integrityDataReader.HasRows)
                    {
                        // Reads until the reader is exhausted; with no matching rows the returned
                        // list is empty, never null.
                        while (integrityDataReader.Read())                        
                            notValidServices.Add(integrityDataReader.SafeValue<int>("serv_id"));
                    }
                }
                return notValidServices;
            }
        }

        /// <summary>
        /// Sets the flag for one service; an id with no row updates nothing and raises no error.
        /// The bool goes through AddWithValue, so the provider decides how it is stored.
        /// </summary>
        public void UpdateServiceIntegrity(int servId, bool integrity)
        {
            lock (locker)
            {
                using (var dataIntegrityDataCmd = new SQLiteCommand("UPDATE SERVICES SET integrity_data = @integrity_data WHERE serv_id = @serv_id", Connection))
                {
                    dataIntegrityDataCmd.Parameters.AddWithValue("@serv_id", servId);
                    dataIntegrityDataCmd.Parameters.AddWithValue("@integrity_data", integrity);
                    dataIntegrityDataCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// There is no WHERE clause, so every service row gets the same flag value in one
        /// statement.
        /// </summary>
        public void UpdateServicesIntegrity(bool integrity)
        {
            lock (locker)
            {
                using (var dataIntegrityDataCmd = new SQLiteCommand("UPDATE SERVICES SET integrity_data = @integrity_data", Connection))
                {
                    dataIntegrityDataCmd.Parameters.AddWithValue("@integrity_data", integrity);
                    dataIntegrityDataCmd.ExecuteNonQuery();
                }
            }
        }

        public void DeleteServiceInfoById(int serviceId)
        {
            lock (locker)
            {
                // Wraps the whole cascade so the service and its dependent rows disappear together
                // or not at all.
                using (var transaction = Connection.BeginTransaction())
                {
                    // Must run first because it finds the service's media through SERVICES and
                    // SERVICE_PARAMS, which are cleared below. It deletes the multimedia ids
                    // referenced through number_value by this service's type 3 parameters, minus
                    // any id still referenced that way by another service. If service 5 uses media
                    // 10 and 11 and service 7 uses 11, only 10 is deleted.
                    using (var cmd = new SQLiteCommand(@"DELETE FROM MULTIMEDIA WHERE multimedia_id in
	                                                                    (SELECT sp.number_value 
	                                                                     FROM SERVICES S 
	                                                                     JOIN   SERVICE_PARAMS AS sp on s.serv_id = sp.serv_id 
	 	                                                                    WHERE  (s.serv_id = @serv_id)
             	                                                            AND    sp.page_param_type = 3 AND sp.number_value IS NOT NULL)
	                                                                  and multimedia_id not in
	                                                                    (SELECT sp.number_value 
	                                                                     FROM SERVICES S 
	                                                                     JOIN   SERVICE_PARAMS AS sp on s.serv_id = sp.serv_id 
	 	                                                                 WHERE  (s.serv_id <> @serv_id)
             	                                                         AND    sp.page_param_type = 3 AND sp.number_value IS NOT NULL)", Connection, transaction))
                    {
                        cmd.Parameters.Add("@serv_id", DbType.Int32).Value = serviceId;
                        cmd.ExecuteNonQuery();
                    }

                    // Removes the requested service and, in the same statement, every service
                    // flagged incomplete with integrity_data '0'. The media sweep above looked
                    // only at serviceId, so media of those other services are not deleted by it.
                    using (var cmd = new SQLiteCommand("DELETE FROM SERVICES WHERE integrity_data = '0' or serv_id = @serv_id", Connection, transaction))
                    {
                        cmd.Parameters.Add("@serv_id", DbType.Int32).Value = serviceId;
                        cmd.ExecuteNonQuery();
                    }

                    // From here on, each statement deletes rows whose service no longer exists,
                    // which covers both the requested service and the incomplete ones removed
                    // above. Dictionary rows with a NULL lang_serv_id are kept.
                    using (var cmd = new SQLiteCommand("DELETE FROM LANGUAGES_DICTONARY WHERE lang_serv_id is NOT NULL AND lang_serv_id not in (SELECT serv_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Parameter rows can go only now, after the media sweep has used them to find
                    // media ids.
                    using (var cmd = new SQLiteCommand("DELETE FROM SERVICE_PARAMS WHERE serv_id not in (SELECT serv_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("DELETE FROM COMMISSIONS_EX WHERE serv_id not in (SELECT serv_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Currencies, providers and groups are removed when no remaining service
                    // refers to them. With currencies 1 and 2 and remaining services using only 1,
                    // currency 2 is deleted. This must follow the SERVICES delete, or the removed
                    // services would still count as references.
                    using (var cmd = new SQLiteCommand("DELETE FROM CURRENCIES where currency_id not in (SELECT currency_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("DELETE FROM PROVIDERS where prov_id not in (SELECT prov_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("DELETE FROM SERVICE_GROUPS where group_id not in (SELECT group_id FROM SERVICES)", Connection, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // Nothing is committed until every delete has succeeded; an exception leaves
                    // the catalogue as it was once the transaction is disposed.
                    transaction.Commit();
                }
            }
        }
    }
}
