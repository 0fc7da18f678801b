/*
 * Replaces the kiosk's locally cached payment catalogue with a new list in one SQLite transaction.
 * UpdateServicesInfo first empties the services, commission, currency, provider and group tables.
 * Then, for each ServiceInfo, it writes the service row, that service's group, provider and
 * currency rows, and each of its commission rules. It commits only after every row has been
 * written. The work runs under locker on the shared Connection, so other members that take locker
 * never run while the tables are half-replaced, and a failure before Commit leaves the previous
 * catalogue in place.
 */
using Interfaces.DB;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using log4net;
using Garvifen.Common.BusinessObjects;
using Interfaces;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// The call is a full replacement, not a merge: any service, group, provider, currency or
        /// commission absent from info is gone afterwards. Each ServiceInfo needs non-null Service,
        /// Currency, ServicesGroup, Provider and PayCommissions, because all of them are
        /// dereferenced without a check. An exception from any step propagates to the caller.
        /// </summary>
        public void UpdateServicesInfo(List<ServiceInfo> info)
        {
            // Other members of this class share the same Connection, so holding locker keeps their
            // statements from interleaving with this transaction's deletes and inserts.
            lock (locker)
            {
                // A null list returns before any transaction starts, so the cached catalogue stays
                // as it was. An empty list, by contrast, goes on to the deletes and commits five
                // empty tables.
                if (info == null)
                    return;

                // Every delete and insert below is enlisted in this transaction. If anything
                // throws before Commit, disposing the uncommitted transaction rolls it back, so
                // the kiosk keeps the old catalogue rather than a partial one.
                using (var transaction = Connection.BeginTransaction())
                {
                    // All five tables are emptied before any row is written, so no later delete
                    // can remove a freshly written row, and ids from the previous catalogue never
                    // survive.
                    using (var command = new SQLiteCommand("DELETE FROM SERVICES ", Connection, transaction))
                        command.ExecuteNonQuery();

                    using (var command = new SQLiteCommand("DELETE FROM COMMISSIONS_EX", Connection, transaction))
                        command.ExecuteNonQuery();

                    using (var command = new SQLiteCommand("DELETE FROM CURRENCIES", Connection, transaction))
                        command.ExecuteNonQuery();

                    using (var command = new SQLiteCommand("DELETE FROM PROVIDERS", Connection, transaction))
                        command.ExecuteNonQuery();

                    using (var command = new SQLiteCommand("DELETE FROM SERVICE_GROUPS", Connection, transaction))
                        command.ExecuteNonQuery();

                    // Groups, providers and currencies have no list of their own and are taken
                    // from each service. A group, provider or currency is therefore stored only if
                    // at least one service in info refers to it.
                    foreach (var serviceInfo in info)
                    {
                        // REPLACE rather than INSERT: if info holds the same serv_id twice and
                        // serv_id is unique in the table, the later entry overwrites the earlier
                        // one instead of failing the whole transaction.
                        using (var command = new SQLiteCommand(@"REPLACE INTO SERVICES (serv_id, currency_id, group_id, prov_id, serv_name, serv_descr, pay_min, pay_max, check_template, online_validation, first_bill, activated, group_priority, button_id, problem_check_template) 
                                                                VALUES (@serv_id, @currency_id, @group_id, @prov_id, @serv_name, @serv_descr, @pay_min, @pay_max, @check_template, @online_validation, @first_bill, @activated, @group_priority, @button_id, @problem_check_template)", Connection, transaction))
                        {
                            command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                            command.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;

                            command.Parameters.Add("@currency_id", System.Data.DbType.Int32);
                            // The service row keeps only the ids of its currency, group and
                            // provider; their names are written to their own tables below under
                            // the same ids.
                            command.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;

                            command.Parameters.Add("@group_id", System.Data.DbType.Int32);
                            command.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;

                            command.Parameters.Add("@prov_id", System.Data.DbType.Int32);
                            command.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;

                            command.Parameters.Add("@serv_name", System.Data.DbType.String);
                            command.Parameters["@serv_name"].Value = serviceInfo.Service.ServiceName;

                            command.Parameters.Add("@serv_descr", System.Data.DbType.String);
                            // An empty description is treated like a missing one, since both are
                            // bound as NULL, so a reader cannot tell "" from absent.
                            command.Parameters["@serv_descr"].Value = string.IsNullOrEmpty(serviceInfo.Service.ServiceDescription) ? (object)DBNull.Value : serviceInfo.Service.ServiceDescription;

                            command.Parameters.Add("@pay_min", System.Data.DbType.Decimal);
                            // Unset optional numbers are bound as NULL: a service whose PayMin has
                            // no value leaves pay_min NULL rather than 0.
                            command.Parameters["@pay_min"].Value = serviceInfo.Service.PayMin != null ? (object)serviceInfo.Service.PayMin : DBNull.Value;

                            command.Parameters.Add("@pay_max", System.Data.DbType.Decimal);
                            command.Parameters["@pay_max"].Value = serviceInfo.Service.PayMax != null ? (object)serviceInfo.Service.PayMax : DBNull.Value;

                            command.Parameters.Add("@check_template", System.Data.DbType.String);
                            command.Parameters["@check_template"].Value = string.IsNullOrEmpty(serviceInfo.Service.CheckTemplate) ? (object)DBNull.Value : serviceInfo.Service.CheckTemplate;

                            command.Parameters.Add("@problem_check_template", System.Data.DbType.String);
                            command.Parameters["@problem_check_template"].Value = string.IsNullOrEmpty(serviceInfo.Service.ProblemCheckTepmlate) ? (object)DBNull.Value : serviceInfo.Service.ProblemCheckTepmlate;

                            command.Parameters.Add("@online_validation", System.Data.DbType.Boolean);
                            // OnlineValidation and Activated are bound directly with no NULL
                            // fallback, unlike the optional fields around them.
                            command.Parameters["@online_validation"].Value = serviceInfo.Service.OnlineValidation;

                            command.Parameters.Add("@first_bill", System.Data.DbType.Int32);
                            command.Parameters["@first_bill"].Value = serviceInfo.Service.FirstBill != null ? (object)serviceInfo.Service.FirstBill : DBNull.Value;

                            command.Parameters.Add("@activated", System.Data.DbType.Boolean);
                            command.Parameters["@activated"].Value = serviceInfo.Service.Activated;

                            command.Parameters.Add("@group_priority", System.Data.DbType.Int32);
                            // GroupPriority and ParentButtonId follow the same rule, so an unset
                            // value leaves group_priority or button_id NULL.
                            command.Parameters["@group_priority"].Value = serviceInfo.Service.GroupPriority != null ? (object)serviceInfo.Service.GroupPriority : DBNull.Value;

                            command.Parameters.Add("@button_id", System.Data.DbType.Int32);
                            command.Parameters["@button_id"].Value = serviceInfo.Service.ParentButtonId != null ? (object)serviceInfo.Service.ParentButtonId : DBNull.Value;

                            command.ExecuteNonQuery();
                        };

                        // This row is written once per service, so a group shared by several
                        // services is written repeatedly. For example, if services 10 and 11 are
                        // both in group 7 and group_id is unique, group 7 is written twice and
                        // service 11's name and description are what remain.
                        using (var command = new SQLiteCommand("REPLACE INTO SERVICE_GROUPS (group_id, group_name, group_descr) VALUES (@group_id, @group_name, @group_descr)", Connection, transaction))
                        {
                            command.Parameters.Add("@group_id", System.Data.DbType.Int32);
                            command.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;

                            command.Parameters.Add("@group_name", System.Data.DbType.String);
                            // GroupName is bound as given, with no NULL fallback for an empty
                            // string; only the description gets one.
                            command.Parameters["@group_name"].Value = serviceInfo.Service.ServicesGroup.GroupName;

                            command.Parameters.Add("@group_descr", System.Data.DbType.String);
                            command.Parameters["@group_descr"].Value = string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.GroupDescription) ? (object)DBNull.Value : serviceInfo.Service.ServicesGroup.GroupDescription;

                            command.ExecuteNonQuery();
                        };

                        // Providers follow the same pattern as groups: the row is rewritten for
                        // each service that names the provider, and the last such service's name
                        // and description stand.
                        using (var command = new SQLiteCommand("REPLACE INTO PROVIDERS (prov_id, prov_name, prov_descr) VALUES (@prov_id, @prov_name, @prov_descr)", Connection, transaction))
                        {
                            command.Parameters.Add("@prov_id", System.Data.DbType.Int32);
                            command.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;

                            command.Parameters.Add("@prov_name", System.Data.DbType.String);
                            command.Parameters["@prov_name"].Value = serviceInfo.Service.Provider.ProviderName;

                            command.Parameters.Add("@prov_descr", System.Data.DbType.String);
                            command.Parameters["@prov_descr"].Value = string.IsNullOrEmpty(serviceInfo.Service.Provider.ProviderDescription) ? (object)DBNull.Value : serviceInfo.Service.Provider.ProviderDescription;

                            command.ExecuteNonQuery();
                        };

                        // Unlike group and provider names, an empty currency name or short name
                        // falls back to NULL here.
                        using (var command = new SQLiteCommand("REPLACE INTO CURRENCIES (currency_id, currency_name, currency_short_name) VALUES (@currency_id, @currency_name, @currency_short_name)", Connection, transaction))
                        {
                            command.Parameters.Add("@currency_id", System.Data.DbType.Int32);
                            command.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;

                            command.Parameters.Add("@currency_name", System.Data.DbType.String);
                            command.Parameters["@currency_name"].Value = string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyName) ? (object)DBNull.Value : serviceInfo.Service.Currency.CurrencyName;

                            command.Parameters.Add("@currency_short_name", System.Data.DbType.String);
                            command.Parameters["@currency_short_name"].Value = string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyShortName) ? (object)DBNull.Value : serviceInfo.Service.Currency.CurrencyShortName;

                            command.ExecuteNonQuery();
                        };

                        // Each rule is written with its own comm.ServiceID rather than
                        // serviceInfo.Service.ServiceID, so it is stored under whatever service
                        // the commission itself names. A service with no rules writes no
                        // commission rows.
                        foreach (var comm in serviceInfo.PayCommissions)
                        {
                            // Every field except serv_id and pay_method_id is optional and bound
                            // as NULL when unset. For instance, a rule with only CommissionRate
                            // set gets NULL dates, times, amount bounds, fixed sum, limits and
                            // rounding values.
                            using (var command = new SQLiteCommand(@"REPLACE INTO COMMISSIONS_EX (serv_id, date_from, date_to, time_from, time_to, amount_from, amount_to, comm_rate, comm_sum, comm_min, comm_max, round_left, round_right, round_grain, pay_method_id) 
                                                                    VALUES (@serv_id, @date_from, @date_to, @time_from, @time_to, @amount_from, @amount_to, @comm_rate, @comm_sum, @comm_min, @comm_max, @round_left, @round_right, @round_grain, @pay_method_id)", Connection, transaction))
                            {
                                command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                                command.Parameters["@serv_id"].Value = comm.ServiceID;

                                command.Parameters.Add("@date_from", System.Data.DbType.DateTime);
                                command.Parameters["@date_from"].Value = comm.DateFrom != null ? (object)comm.DateFrom : DBNull.Value;

                                command.Parameters.Add("@date_to", System.Data.DbType.DateTime);
                                command.Parameters["@date_to"].Value = comm.DateTo != null ? (object)comm.DateTo : DBNull.Value;

                                // Time-of-day bounds are bound with DbType.Time, separately from
                                // the DateTime date bounds above, so a rule can limit both the day
                                // range and the hours.
                                command.Parameters.Add("@time_from", System.Data.DbType.Time);
                                command.Parameters["@time_from"].Value = comm.TimeFrom != null ? (object)comm.TimeFrom : DBNull.Value;

                                command.Parameters.Add("@time_to", System.Data.DbType.Time);
                                command.Parameters["@time_to"].Value = comm.TimeTo != null ? (object)comm.TimeTo : DBNull.Value;

                                command.Parameters.Add("@amount_from", System.Data.DbType.Decimal);
                                command.Parameters["@amount_from"].Value = comm.AmountFrom != null ? (object)comm.AmountFrom : DBNull.Value;

                                command.Parameters.Add("@amount_to", System.Data.DbType.Decimal);
                                command.Parameters["@amount_to"].Value = comm.AmountTo != null ? (object)comm.AmountTo : DBNull.Value;

                                command.Parameters.Add("@comm_rate", System.Data.DbType.Decimal);
                                command.Parameters["@comm_rate"].Value = comm.CommissionRate != null ? (object)comm.CommissionRate : DBNull.Value;

                                command.Parameters.Add("@comm_sum", System.Data.DbType.Decimal);
                                command.Parameters["@comm_sum"].Value = comm.CommissionSum != null ? (object)comm.CommissionSum : DBNull.Value;

                                command.Parameters.Add("@comm_min", System.Data.DbType.Decimal);
                                command.Parameters["@comm_min"].Value = comm.CommissionMin != null ? (object)comm.CommissionMin : DBNull.Value;

                                command.Parameters.Add("@comm_max", System.Data.DbType.Decimal);
                                command.Parameters["@comm_max"].Value = comm.CommissionMax != null ? (object)comm.CommissionMax : DBNull.Value;

                                command.Parameters.Add("@round_left", System.Data.DbType.Boolean);
                                // The rounding flags are nullable booleans, and an unset flag is
                                // stored as NULL rather than false.
                                command.Parameters["@round_left"].Value = comm.RoundLeft != null ? (object)comm.RoundLeft : DBNull.Value;

                                command.Parameters.Add("@round_right", System.Data.DbType.Boolean);
                                command.Parameters["@round_right"].Value = comm.RoundRight != null ? (object)comm.RoundRight : DBNull.Value;

                                command.Parameters.Add("@round_grain", System.Data.DbType.Decimal);
                                command.Parameters["@round_grain"].Value = comm.RoundGrain != null ? (object)comm.RoundGrain : DBNull.Value;

                                // Unlike every other parameter, this one is added with
                                // AddWithValue. Its DbType is inferred from the runtime value of
                                // PaymentMethod, and no NULL substitution is applied.
                                command.Parameters.AddWithValue("@pay_method_id", comm.PaymentMethod);

                                command.ExecuteNonQuery();
                            };
                        }
                    }

                    // Commit runs only after every service, group, provider, currency and
                    // commission row has been written without error. It is the single point at
                    // which the new catalogue replaces the old one.
                    transaction.Commit();
                }
            }
        }
    }
}
