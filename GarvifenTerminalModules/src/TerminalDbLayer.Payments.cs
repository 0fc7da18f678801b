/*
 * Keeps the kiosk's payment records in SQLite. Each payment is a PAYMENTS row, each accepted
 * banknote a BILLS row, and extra name/value data sits in PAYMENTS_PARAMS, while customer
 * notifications are PAYMENT_NOTIFICATION rows. A payment is opened with its amounts and the
 * cassette from LastOpenCassetteId, grows through AddPaymentBill as notes arrive, may be changed
 * while open, and is closed by setting time_closed. PaymentToSend then assembles the lowest-id
 * closed row whose time_sent is still NULL, with its bills, cassette and parameters, and
 * MarkPaymentAsSent stamps time_sent so the row is not offered again. Writing methods take the
 * shared locker, and several accept or return an SQLiteTransaction that the caller must commit.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        ///     Вытащить первый закрытый, но не отправленный платеж
        /// </summary>
        /// <returns>Первый закрытый неотправленный платеж для отсылки</returns>
        public Payment PaymentToSend(string failedPaymentsId)
        {
            // Builds the outgoing payment in four reads over the same connection: the PAYMENTS
            // row, its BILLS, the CASSETTES row and its PAYMENTS_PARAMS. The last three run only
            // when the first found a row, and null is returned otherwise.
            Payment payment = null;
            // failedPaymentsId is a comma-separated list of ids to skip. Each piece is trimmed of
            // spaces and single quotes, so "12, '15',x" yields 12 and 15 and the unparsable "x" is
            // dropped. A null argument becomes an empty string and so an empty list.
            var failedIds = new List<long>();
            foreach (var id in (failedPaymentsId ?? string.Empty).Split(','))
            {
                long value;
                if (long.TryParse(id.Trim().Trim('\''), out value))
                    failedIds.Add(value);
            }
            // Only numbers that parsed are joined into the IN list, so no text from the argument
            // reaches the SQL. With no ids the list is empty, which SQLite accepts and which
            // excludes nothing. Ordering by pay_id with LIMIT 1 returns the lowest eligible id, so
            // payments go out in id order.
            string cmdTxt =
                string.Format(@"SELECT * FROM PAYMENTS WHERE (time_sent IS NULL AND time_closed IS NOT NULL AND pay_id not in ({0})) ORDER BY pay_id ASC LIMIT 1", string.Join(",", failedIds));
            // The cassette id comes from the payment row first. 0 means "not known yet" and lets
            // the bill loop below supply one.
            long cass_id = 0;
            using (SQLiteCommand command = new SQLiteCommand(cmdTxt, Connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    payment = new Payment
                    {
                        PayID = reader.SafeValue<long>("pay_id"),
                        ParentPayID = reader.SafeValue<long?>("parent_pay_id")
                    };
                    // A NULL cass_id in PAYMENTS becomes 0, so the fallback to the bills' cassette
                    // applies.
                    cass_id = reader.SafeValue<long?>("cass_id") ?? 0;
                    payment.PayMethodID = reader.SafeValue<int>("pay_method_id");
                    payment.ServiceID = reader.SafeValue<int>("serv_id");
                    payment.Properties = reader.SafeValue<string>("properties");
                    payment.CashAmount = reader.SafeValue<decimal>("cash_amount");
                    payment.PayAmount = reader.SafeValue<decimal>("pay_amount");
                    payment.CommAmount = reader.SafeValue<decimal>("comm_amount");
                    payment.TimeOpened = reader.SafeValue<DateTime>("time_opened");
                    payment.TimeClosed = reader.SafeValue<DateTime>("time_closed");
                    payment.StatusCodeId = reader.SafeValue<int?>("status_code_id");
                    payment.PayDesc = reader.SafeValue<string>("pay_desc");
                    payment.NcpId = reader.SafeValue<int?>("ncp_id");
                    payment.CommId = reader.SafeValue<int?>("comm_id");
                    // source_type holds the payment source as an integer and is read back as the
                    // PaymentSource enum.
                    payment.PaymentSource = reader.SafeValue<PaymentSource>("source_type");
                    payment.UtmTags = reader.SafeValue<string>("utm_tags");
                }
            }

            if (payment != null)
                using (
                    SQLiteCommand command =
                        new SQLiteCommand(
                            "SELECT cass_id, denomination,unsuccessful_tries,fake  FROM BILLS WHERE pay_id = @pay_id",
                            Connection))
                {
                    // Bills are looked up by this payment's own pay_id. OpenPayment and
                    // AddPaymentBill file a note under parentPayId when one is given, so notes of
                    // a child payment are found when the parent row is read here.
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                    command.Parameters["@pay_id"].Value = payment.PayID;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                            while (reader.Read())
                            {
                                // Each BILLS row becomes its own entry with BillsCount 1, so two
                                // 500 notes give two entries rather than one entry with a count of
                                // 2.
                                var billsInfo = new BillsInfo();
                                // Only the first bill can supply the cassette when the payment row
                                // had none. Later bills never override it, even if they name a
                                // different cassette.
                                if (cass_id == 0)
                                    cass_id = reader.SafeValue<long>("cass_id");
                                billsInfo.Denomination = reader.SafeValue<int>("denomination");
                                billsInfo.BillsCount = 1;
                                billsInfo.UnsuccessfulTries = reader.SafeValue<int?>("unsuccessful_tries");
                                billsInfo.Fake = reader.SafeValue<bool>("fake");
                                payment.Bills.Add(billsInfo);
                            }
                    }
                }

            if (payment != null)
                using (
                    SQLiteCommand command = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (cass_id = @cass_id)", Connection)
                    )
                {
                    // When neither the payment nor any bill gave a cassette, the query runs with
                    // 0. Cassette is then set only if a row with that id exists.
                    command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    command.Parameters["@cass_id"].Value = cass_id;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();

                            payment.Cassette = new Cassette
                            {
                                CassetteID = reader.SafeValue<long>("cass_id"),
                                TimeInstalled = reader.SafeValue<DateTime>("time_installed"),
                                TimeRemoved = reader.SafeValue<DateTime?>("time_removed"),
                                Capacity = reader.SafeValue<int>("capacity"),
                                RemovedBy = reader.SafeValue<int?>("removed_by")
                            };
                        }
                    }
                }

            if (payment != null)
            {
                using (
                    SQLiteCommand command =
                        new SQLiteCommand("SELECT * FROM PAYMENTS_PARAMS WHERE (pay_id = @pay_id)", Connection))
                {
                    // Every parameter stored for the payment is copied, including the PaymentCheck
                    // row that GetPaymentCheck reads on its own. A NULL param_value is kept as
                    // null.
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                    command.Parameters["@pay_id"].Value = payment.PayID;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            payment.Params.Add(new PaymentParam(reader.GetInt64(reader.GetOrdinal("pay_id")),
                                reader.GetString(reader.GetOrdinal("param_name")),
                                reader.IsDBNull(reader.GetOrdinal("param_value"))
                                    ? null
                                    : reader.GetString(reader.GetOrdinal("param_value"))));
                        }
                    }
                }
            }

            return payment;
        }
        /// <summary>
        /// Возвращает запись с платеже поля PaymentCheck
        /// </summary>
        public string GetPaymentCheck(long payId)
        {
            // Returns null both when no PaymentCheck row exists and when its value is NULL, so
            // callers cannot tell the two apart. If several rows share the name, LIMIT 1 takes
            // whichever SQLite returns first.
            var commandText = @"SELECT * FROM PAYMENTS_PARAMS WHERE (pay_id = @pay_id) AND (param_name = 'PaymentCheck') LIMIT 1";
            using (SQLiteCommand command = new SQLiteCommand(commandText, Connection))
            {
                command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                command.Parameters["@pay_id"].Value = payId;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.IsDBNull(reader.GetOrdinal("param_value")) ? null : reader.GetString(reader.GetOrdinal("param_value"));
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Открыть платеж
        /// </summary>
        /// <param name="payId">ID платежа</param>
        /// <param name="payMethodId">Способ оплаты</param>
        /// <param name="parentPayId">ID родительского платежа</param>
        /// <param name="serviceId">ID сервиса</param>
        /// <param name="denomination">Достоинство конечной купюры</param>
        /// <param name="cashAmount">Сумма зачисленных средств</param>
        /// <param name="payAmount">Сумма к списанию</param>
        /// <param name="commAmount">Сумма комиссии</param>
        /// <param name="properties">Свойства для обработки провайдером</param>
        public void OpenPayment(long payId, int payMethodId, long? parentPayId, int serviceId, int denomination,
            decimal cashAmount, decimal payAmount, decimal commAmount, string properties, IList<Variable> vars = null)
        {
            // Inserts the payment row, an optional first bill and the History variables in one
            // transaction that this method commits itself. If any insert throws, disposing the
            // uncommitted transaction rolls all of them back.
            lock (this.locker)
            {
                using (SQLiteTransaction transaction = this.Connection.BeginTransaction())
                {
                    // SQLite sets time_opened to the current UTC time with milliseconds.
                    // time_closed and time_sent stay NULL, which marks the payment as open and
                    // unsent.
                    var cmdTxt =
                        @"INSERT INTO PAYMENTS (pay_id, parent_pay_id, cass_id, pay_method_id, serv_id, properties, cash_amount, pay_amount, comm_amount, time_opened) VALUES (@pay_id, @parent_pay_id, @cass_id, @pay_method_id, @serv_id, @properties, @cash_amount, @pay_amount, @comm_amount, strftime('%Y-%m-%d %H:%M:%f', 'now'))";
                    Logger.InfoFormat("PAY_ID = {0}", payId);
                    // The cassette id is read once, before either insert, so the payment and its
                    // first bill are tied to the same cassette.
                    var cassId = LastOpenCassetteId;
                    using (SQLiteCommand command = new SQLiteCommand(cmdTxt, Connection, transaction))
                    {
                        command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                        command.Parameters["@pay_id"].Value = payId;
                        command.Parameters.Add("@pay_method_id", System.Data.DbType.Int32);
                        command.Parameters["@pay_method_id"].Value = payMethodId;
                        command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                        command.Parameters["@serv_id"].Value = serviceId;
                        command.Parameters.Add("@cash_amount", System.Data.DbType.Currency);
                        command.Parameters["@cash_amount"].Value = cashAmount;
                        command.Parameters.Add("@pay_amount", System.Data.DbType.Currency);
                        command.Parameters["@pay_amount"].Value = payAmount;
                        command.Parameters.Add("@comm_amount", System.Data.DbType.Currency);
                        command.Parameters["@comm_amount"].Value = commAmount;
                        command.Parameters.Add("@properties", System.Data.DbType.String);
                        command.Parameters["@properties"].Value = properties;
                        command.Parameters.Add("@parent_pay_id", System.Data.DbType.Int64);
                        command.Parameters["@parent_pay_id"].Value = parentPayId;
                        command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                        command.Parameters["@cass_id"].Value = cassId;
                        command.ExecuteNonQuery();
                    }

                    // A denomination of 0 means no note came with the opening, so no BILLS row is
                    // written.
                    if (denomination != 0)
                    {
                        using (SQLiteCommand command = new SQLiteCommand(
                            @"INSERT INTO BILLS (pay_id, cass_id, denomination) VALUES (@pay_id, @cass_id, @denomination)",
                            Connection, transaction))
                        {
                            command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                            // The note is filed under the parent payment when there is one. With
                            // payId 8 and parentPayId 5, the bill row gets pay_id 5.
                            command.Parameters["@pay_id"].Value = parentPayId ?? payId;
                            command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                            command.Parameters["@cass_id"].Value = cassId;
                            command.Parameters.Add("@denomination", System.Data.DbType.Int32);
                            command.Parameters["@denomination"].Value = denomination;
                            command.ExecuteNonQuery();
                        }
                    }

                    // Only variables of type History are saved as PAYMENTS_PARAMS rows, and a null
                    // list saves none.
                    if (vars != null)
                    {
                        // запишем в историю параметры платежа
                        if (vars.Any(v => v.VarType == VariableType.History))
                            foreach (Variable var in vars.Where(v => v.VarType == VariableType.History))
                            {
                                // Passing the open transaction puts the parameter inserts in the
                                // same commit as the payment row.
                                InsertPaymentParam(payId, var.Name, var.Value.SafeString(), transaction);
                            }
                    }

                    transaction.Commit();
                }
            }
        }

        public SQLiteTransaction OpenPayment(IClientService service, long? parentPayId = null, SQLiteTransaction transaction = null)
        {
            // Unlike the overload above, this one never commits. It opens a transaction only when
            // none is passed, writes through it, and returns it so the caller can add bills or
            // close the payment in the same unit of work and then commit. The lock covers only the
            // writes, not the later commit.
            lock (this.locker)
            {
                if (transaction == null)
                {
                    transaction = this.Connection.BeginTransaction();
                }

                // Besides the amounts, this insert records the NCP id from NcpContext, the
                // commission the service used, the payment source and the UTM tags.
                var cmdTxt =
                    @"INSERT INTO PAYMENTS (pay_id, parent_pay_id, cass_id, pay_method_id, serv_id, properties, cash_amount, pay_amount, comm_amount, time_opened, ncp_id, comm_id, source_type, utm_tags) VALUES (@pay_id, @parent_pay_id, @cass_id, @pay_method_id, @serv_id, @properties, @cash_amount, @pay_amount, @comm_amount, strftime('%Y-%m-%d %H:%M:%f', 'now'), @ncp_id, @comm_id, @source_type, @utm_tags)";
                Logger.InfoFormat("PAY_ID = {0}", service.PayId);
                var cassId = LastOpenCassetteId;
                using (SQLiteCommand command = new SQLiteCommand(cmdTxt, Connection, transaction))
                {
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                    command.Parameters["@pay_id"].Value = service.PayId;
                    command.Parameters.Add("@pay_method_id", System.Data.DbType.Int32);
                    command.Parameters["@pay_method_id"].Value = service.PaymentMethod;
                    command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                    command.Parameters["@serv_id"].Value = service.ServiceId;
                    command.Parameters.Add("@cash_amount", System.Data.DbType.Currency);
                    command.Parameters["@cash_amount"].Value = service.TotalCashSum;
                    command.Parameters.Add("@pay_amount", System.Data.DbType.Currency);
                    command.Parameters["@pay_amount"].Value = service.TotalPaySum;
                    command.Parameters.Add("@comm_amount", System.Data.DbType.Currency);
                    command.Parameters["@comm_amount"].Value = service.TotalCommSum;
                    command.Parameters.Add("@properties", System.Data.DbType.String);
                    command.Parameters["@properties"].Value = service.PropsStr;
                    command.Parameters.Add("@parent_pay_id", System.Data.DbType.Int64);
                    command.Parameters["@parent_pay_id"].Value = parentPayId;
                    command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassId;
                    // When the service has no commission, commId is null and comm_id gets no
                    // value.
                    var commId = service.UsedCommission?.CommissionID;

                    command.Parameters.AddWithValue("@ncp_id", this.NcpContext.NCPId);
                    command.Parameters.AddWithValue("@comm_id", commId);
                    command.Parameters.Add("@source_type", System.Data.DbType.Int32);
                    command.Parameters["@source_type"].Value = service.PaymentSource;
                    command.Parameters.Add("@utm_tags", System.Data.DbType.String);
                    command.Parameters["@utm_tags"].Value = service.UtmTags;
                    command.ExecuteNonQuery();
                }

                // запишем в историю параметры платежа
                foreach (Variable var in service.Variables.Where(v => v.VarType == VariableType.History))
                {
                    this.InsertPaymentParam(service.PayId, var.Name, var.Value.SafeString(), transaction);
                }
            }

            // The transaction returned is either the one passed in or the one opened above, still
            // uncommitted.
            return transaction;
        }
        /// <summary>
        /// Public form for callers outside a transaction; passing null makes the insert run on its
        /// own.
        /// </summary>
        public void InsertPaymentParam(long payId, string paramName, string paramValue)
        {
            InsertPaymentParam(payId, paramName, paramValue, null);
        }
        /// <summary>
        /// Inserts one name/value row. Nothing here stops a second row with the same name for the
        /// same payment, and GetPaymentCheck reads only one of them.
        /// </summary>
        private void InsertPaymentParam(long payId, string paramName, string paramValue, SQLiteTransaction transaction)
        {
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO PAYMENTS_PARAMS (pay_id, param_name, param_value) VALUES (@pay_id, @param_name, @param_value)", Connection, transaction))
            {
                command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                command.Parameters["@pay_id"].Value = payId;
                command.Parameters.Add("@param_name", System.Data.DbType.String);
                command.Parameters["@param_name"].Value = paramName;
                command.Parameters.Add("@param_value", System.Data.DbType.String);
                command.Parameters["@param_value"].Value = paramValue;
                command.ExecuteNonQuery();
            }
        }
        public void ClosePayment(long payId, int? statusCodeId = null, string payDesc = null, SQLiteTransaction transaction = null)
        {
            // Stamps time_closed with the current UTC time in milliseconds, which makes the
            // payment visible to PaymentToSend and NotSendPaymentsCount.
            lock (this.locker)
            {
                // The time_closed IS NULL condition makes a repeat call change nothing, so the
                // first close time, status and description are kept.
                var cmdTxt =
                @"UPDATE PAYMENTS SET 
                                                           time_closed = strftime('%Y-%m-%d %H:%M:%f', 'now'), 
                                                           status_code_id = @status_code_id,  
                                                           pay_desc = @pay_desc 
                                             WHERE (pay_id = @pay_id AND time_closed IS NULL)";
                using (SQLiteCommand command = new SQLiteCommand(cmdTxt, Connection, transaction))
                {
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64).Value = payId;
                    // A missing status code is stored as NULL rather than a default number.
                    command.Parameters.Add("@status_code_id", System.Data.DbType.Int32).Value = statusCodeId.HasValue ? statusCodeId.Value : (object)DBNull.Value;
                    command.Parameters.Add("@pay_desc", System.Data.DbType.String).Value = payDesc;
                    command.ExecuteScalar();
                }
            }
        }
        /// <summary>
        /// Closes without a status code or description, inside the caller's transaction, such as
        /// the one returned by OpenPayment(IClientService...).
        /// </summary>
        public void ClosePayment(IClientService service, System.Data.SQLite.SQLiteTransaction transaction)
        {
            this.ClosePayment(service.PayId, null, null, transaction);
        }
        /// <summary>
        /// Moves an open payment to another service with new properties, payment amount and
        /// commission, leaving cash_amount untouched. A closed payment is not affected because of
        /// the time_closed IS NULL condition, and the update runs outside any transaction.
        /// </summary>
        public void ChangePayment(long paiId, int newServiceId, string properties, decimal payment, decimal commision)
        {
            lock (this.locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(@"UPDATE PAYMENTS SET serv_id = @serv_id, properties = @properties, pay_amount = @pay_amount, comm_amount = @comm_amount WHERE (pay_id = @pay_id AND time_closed IS NULL)", Connection))
                {
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64).Value = paiId;
                    command.Parameters.Add("@serv_id", System.Data.DbType.Int32).Value = newServiceId;
                    command.Parameters.Add("@properties", System.Data.DbType.String).Value = properties;
                    command.Parameters.Add("@pay_amount", System.Data.DbType.Currency).Value = payment;
                    command.Parameters.Add("@comm_amount", System.Data.DbType.Currency).Value = commision;
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Counts the rows PaymentToSend chooses from, closed and not yet sent, but excludes no
        /// failed ids. The count can therefore be larger than what PaymentToSend will hand out.
        /// </summary>
        public int NotSendPaymentsCount
        {
            get
            {
                int retVal = 0;
                var cmdTxt =
                @"SELECT COUNT(1) as count FROM PAYMENTS WHERE time_sent IS NULL AND time_closed IS NOT NULL";
                using (SQLiteCommand command = new SQLiteCommand(cmdTxt, Connection))
                {
                    // COUNT always yields one row, so res holds the number and the null check only
                    // guards the conversion.
                    var res = command.ExecuteScalar();
                    if (res != null)
                    {
                        retVal = Convert.ToInt32(res);
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Stamping time_sent removes the payment from PaymentToSend and NotSendPaymentsCount. A
        /// repeated call rewrites the time, and the update does not check that the payment was
        /// closed.
        /// </summary>
        public void MarkPaymentAsSent(long payId)
        {
            lock (this.locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(
                    @"UPDATE PAYMENTS SET time_sent = strftime('%Y-%m-%d %H:%M:%f', 'now') WHERE (pay_id = @pay_id)",
                    Connection))
                {
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                    command.Parameters["@pay_id"].Value = payId;
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Closes every open payment at once and returns how many rows changed. CURRENT_TIMESTAMP
        /// writes UTC time to the whole second, without the milliseconds the other updates use.
        /// </summary>
        public int CloseAllPayments()
        {
            lock (this.locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(
                    "UPDATE PAYMENTS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL",
                    Connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Moves every bill whose cass_id is 0 to the given cassette and returns how many bills
        /// moved; PAYMENTS rows are not changed. cassId is a long, so the text placed into the SQL
        /// is always a number.
        /// </summary>
        public int BindAllNullCassettePaymentsToLastCassette(long cassId)
        {
            lock (this.locker)
            {
                using (
                    SQLiteCommand command =
                        new SQLiteCommand(
                            $"UPDATE BILLS SET cass_id = {cassId} WHERE cass_id = 0",
                            Connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Records one accepted note and, in the same transaction, overwrites the payment's totals
        /// with the values given. The amounts are totals after this note, not increments. A
        /// transaction is opened when none is passed and is returned uncommitted for the caller to
        /// commit.
        /// </summary>
        public SQLiteTransaction AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId, int denomination, decimal cashAmount, decimal payAmount,
            decimal commAmount, int? unsuccessfulTries = null, bool fake = false)
        {
            lock (this.locker)
            {
                Logger.DebugFormat("Добавляем купюру в БД (payid={0}, denom={1}", payId, denomination);
                if (transaction == null)
                    transaction = this.Connection.BeginTransaction();
                var cassId = LastOpenCassetteId;
                using (SQLiteCommand command = new SQLiteCommand(
                                    @"INSERT INTO BILLS (pay_id, cass_id, denomination,unsuccessful_tries,fake) VALUES (@pay_id, @cass_id, @denomination, @unsuccessful_tries,@fake)",
                                    Connection, transaction))
                {
                    command.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                    // As in OpenPayment, the note is filed under the parent payment when one
                    // exists, otherwise under the payment itself.
                    command.Parameters["@pay_id"].Value = parentPayId ?? payId;
                    command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassId;
                    command.Parameters.Add("@denomination", System.Data.DbType.Int32);
                    command.Parameters["@denomination"].Value = denomination;
                    command.Parameters.Add("@unsuccessful_tries", System.Data.DbType.Int32);
                    // A null unsuccessfulTries leaves the column without a value, and
                    // PaymentToSend reads it back as null.
                    command.Parameters["@unsuccessful_tries"].Value = unsuccessfulTries;
                    command.Parameters.Add("@fake", System.Data.DbType.Boolean);
                    command.Parameters["@fake"].Value = fake;
                    command.ExecuteNonQuery();
                    using (SQLiteCommand command2 = new SQLiteCommand(
                        @"UPDATE PAYMENTS SET parent_pay_id = @parent_pay_id, cash_amount = @cash_amount, pay_amount = @pay_amount, comm_amount = @comm_amount WHERE (pay_id = @pay_id)",
                        Connection, transaction))
                    {
                        command2.Parameters.Add("@parent_pay_id", System.Data.DbType.Int64);
                        // A payment named as its own parent is stored with no parent. payId 7 with
                        // parentPayId 7 stores NULL, while payId 8 with parentPayId 5 stores 5.
                        // This UPDATE has no time_closed condition, so it applies to the row
                        // whatever its state.
                        command2.Parameters["@parent_pay_id"].Value = (payId == parentPayId) ? null : parentPayId;
                        command2.Parameters.Add("@cash_amount", System.Data.DbType.Currency);
                        command2.Parameters["@cash_amount"].Value = cashAmount;
                        command2.Parameters.Add("@pay_amount", System.Data.DbType.Currency);
                        command2.Parameters["@pay_amount"].Value = payAmount;
                        command2.Parameters.Add("@comm_amount", System.Data.DbType.Currency);
                        command2.Parameters["@comm_amount"].Value = commAmount;
                        command2.Parameters.Add("@pay_id", System.Data.DbType.Int64);
                        command2.Parameters["@pay_id"].Value = payId;
                        command2.ExecuteNonQuery();
                    }
                }
                Logger.DebugFormat("Купюра в БД добавлена (payid={0}, denom={1}", payId, denomination);
                return transaction;
            }
        }
        /// <summary>
        ///     Добавить купюру принятую в платеже
        /// </summary>
        /// <param name="service">Сервис, в рамках которого вносится наличность</param>
        /// <param name="parentPayId">ID родительского платежа</param>
        /// <param name="denomination">Достоинство конечной купюры</param>
        public void AddPaymentBill(SQLiteTransaction transaction, IClientService service, long? parentPayId, int denomination)
        {
            // Takes the totals from the service and calls the full overload with no retry count
            // and fake set to false. When no transaction was passed, the one that overload opens is
            // committed here.
            var result = this.AddPaymentBill(transaction, service.PayId, parentPayId, denomination, service.TotalCashSum, service.TotalPaySum, service.TotalCommSum);
            if (transaction == null)
            {
                using (result)
                {
                    result.Commit();
                }
            }
        }

        public void CreatePaymentNotification(PaymentNotification notification)
        {
            // Adds a pending notification outside any lock or transaction. time_sent is written as
            // NULL, so NotificationToSend will pick the row up.
            using (var command = new SQLiteCommand(
                @"INSERT INTO [PAYMENT_NOTIFICATION] (pay_id, notification_type, recipient, time_sent)"
                + "VALUES (@pay_id, @notification_type, @recipient, null);", this.Connection))
            {
                command.Parameters.AddWithValue("@pay_id", notification.PayId);
                // NotifyBy is stored as a byte and read back as NotificationType by
                // NotificationToSend.
                command.Parameters.AddWithValue("@notification_type", (byte)notification.NotifyBy);
                command.Parameters.AddWithValue("@recipient", notification.Recipient);
                command.ExecuteNonQuery();
            }
        }

        public PaymentNotification NotificationToSend()
        {
            // Returns one pending notification, or null when none is pending. With no ORDER BY,
            // SQLite decides which pending row comes first.
            PaymentNotification paymentNotification = null;
            string cmdTxt =
                @"SELECT * FROM PAYMENT_NOTIFICATION WHERE (time_sent IS NULL)";
            using (SQLiteCommand command = new SQLiteCommand(cmdTxt, this.Connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    paymentNotification = new PaymentNotification
                    {
                        PayId = reader.SafeValue<long>("pay_id"),
                        NotifyBy = reader.SafeValue<NotificationType>("notification_type"),
                        Recipient = reader.SafeValue<string>("recipient")
                    };
                }
            }

            return paymentNotification;
        }
    }
}
