/*
 * Reads service and menu-button data from the kiosk's SQLite database and turns it into
 * ServiceInfo, ButtonInfo and ServicesGroup objects. The menu path runs through
 * GetServicesForButton and GetBriefServicesList: each reads rows into ServiceDefinition records,
 * collecting image ids along the way, and hands them to ServiceDefinitionsToServicesList. That
 * method loads every image in one GetMultimedias call and wraps each record as either a button or
 * a service. GetServiceInfo builds the full service with its provider, group, currency and fee
 * rules, and the identity lookups resolve to it. All methods share the one Connection, and only
 * GetButtonInfos and Groups lock on locker.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Interfaces.ClientService.Data;
using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules.SealedData;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Returns the button a service sits on, but only if that button holds at least two
        /// services whose group_priority is not -2, and otherwise returns null. For example, if
        /// service 7 shares button 3 with services 8 and 9, the count is 3 and the result is
        /// GetButtonInfo(3). The requested service is counted too when its own group_priority is
        /// not -2.
        /// </summary>
        public ButtonInfo ButtonInfoToShow(int servId)
        {
            try
            {
                // Self-join of SERVICES on button_id, with count(*) and no GROUP BY, so the query
                // yields exactly one aggregate row. If the service is missing or has a NULL
                // button_id, the join matches nothing, count is 0 and button_id is NULL.
                var query = @"SELECT 	s2.[button_id], 
                                count(*) count
                      FROM	    SERVICES s1,
                      		    SERVICES s2
                      WHERE 	s1.button_id = s2.button_id
                      AND		s1.serv_id = @serv_id 
                      AND		s2.group_priority != -2";

                using (SQLiteCommand command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.AddWithValue("@serv_id", servId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();

                            var count = DBValueHelper.SafeValue<int>(reader, "count");
                            // A count of 1 or 0 means the service is alone on its button or has
                            // none, so no button is returned.
                            if (count > 1)
                            {
                                var buttonId = DBValueHelper.SafeValue<int>(reader, "button_id");
                                return GetButtonInfo(buttonId);
                            }

                        }
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                // The error is logged here and then rethrown, so callers still see the original
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Loads the given buttons in one query and then fills in their images with a single
        /// GetMultimedias call. An empty array returns null rather than an empty list. Ids with no
        /// matching row are simply left out. The result follows the database row order, not the
        /// order of the input array.
        /// </summary>
        public List<ButtonInfo> GetButtonInfos(int[] buttons)
        {
            try
            {
                lock (locker)
                {
                    // This check runs inside the lock, before any SQL is built, so an empty IN
                    // list is never sent to the database.
                    if (!buttons.Any())
                    {
                        return null;
                    }

                    // The ids are joined into text and placed straight into the IN clause rather
                    // than passed as parameters. This works because they are ints.
                    var buttonsAsCommaSeparatedString = buttons.AggregatedStringWithSeparator(",");
                    // Activated is taken from activated_count, the number of services on the
                    // button with activated = 1. The button's own activated column is selected but
                    // never read, so a button counts as active whenever any one of its services is
                    // active.
                    var storedProcedureExecutionString =
                        "SELECT " +
                        "SERVICES_BUTTONS.[button_id], " +
                        "SERVICES_BUTTONS.[group_id], " +
                        "SERVICES_BUTTONS.[name], " +
                        "SERVICES_BUTTONS.type_id, " +
                        "(SELECT count(1) FROM SERVICES s WHERE s.[button_id] = SERVICES_BUTTONS.[button_id] and  s.[activated] = 1) activated_count," +
                        "SERVICES_BUTTONS.[activated], " +
                        "SERVICES_BUTTONS.[univarsal_image]" +
                        "FROM " +
                        "  SERVICES_BUTTONS " +
                        $"WHERE " +
                        $" (SERVICES_BUTTONS.[button_id] in ({buttonsAsCommaSeparatedString})) ";

                    // The capacity is the requested count; the list can end up shorter if some ids
                    // are missing from the table.
                    var infoList = new List<ButtonInfo>(buttons.Count());
                    using (var command = new SQLiteCommand(storedProcedureExecutionString, Connection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    var multimediaId = DBValueHelper.SafeValue<int?>(reader, "univarsal_image");
                                    // UniversalImage starts as a placeholder that carries only the
                                    // id. The full Multimedia object is swapped in after the
                                    // reader has closed.
                                    var currentInfo = new ButtonInfo
                                    {
                                        ID = DBValueHelper.SafeValue<int>(reader, "button_id"),
                                        GroupId = DBValueHelper.SafeValue<int>(reader, "group_id"),
                                        Name = DBValueHelper.SafeValue<string>(reader, "name"),
                                        Activated = DBValueHelper.SafeValue<int>(reader, "activated_count") != 0,
                                        TypeID = DBValueHelper.SafeValue<int>(reader, "type_id"),
                                        UniversalImage = multimediaId != null ? new Multimedia { MultimediaId = multimediaId.Value } : null
                                    };

                                    infoList.Add(currentInfo);
                                }
                            }
                        }
                    }
                    // Collects each distinct image id once, so that buttons sharing an image cause
                    // a single load.
                    var storedBtnMm = new List<int>();
                    foreach (var btn in infoList)
                    {
                        if (btn.UniversalImage != null && !storedBtnMm.Contains((int)btn.UniversalImage.MultimediaId))
                        {
                            storedBtnMm.Add((int)btn.UniversalImage.MultimediaId);
                        }
                    }
                    // One batched load for all the buttons. It runs after the reader is disposed,
                    // so no two readers are open on the connection at once.
                    var mm = GetMultimedias(storedBtnMm.ToArray());
                    foreach (var btn in infoList)
                    {
                        if (btn.UniversalImage != null)
                        {
                            // Each placeholder is replaced with whatever SafeValue returns for its
                            // id from the loaded set.
                            btn.UniversalImage = mm.SafeValue((int)btn.UniversalImage.MultimediaId);
                        }
                    }
                    return infoList;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Finds the service whose SERVICE_PARAMS row has page_param_name 'ServiceIdentity' and a
        /// varchar_value equal to identityValue, then loads it in full through GetServiceInfo. It
        /// returns null when no row matches or its serv_id is NULL. When several rows match, only
        /// the first one read is used. Exceptions are not caught or logged here.
        /// </summary>
        public ServiceInfo ServiceByIdentity(string identityValue)
        {
            var query = "SELECT serv_id FROM SERVICE_PARAMS WHERE page_param_name = 'ServiceIdentity' and varchar_value = @identity_value";
            int? serviceId = null;
            using (var connection = new SQLiteCommand(query, Connection))
            {
                connection.Parameters.AddWithValue("@identity_value", identityValue);
                using (var reader = connection.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // Only the first matching row is read, and a NULL serv_id leaves serviceId
                        // null.
                        serviceId = DBValueHelper.SafeValue<int?>(reader, "serv_id");
                    }
                }
            }
            if (serviceId != null)
            {
                // GetServiceInfo can still return null, for example when the service lacks a
                // matching group, provider or currency row.
                return GetServiceInfo(serviceId.Value);
            }

            return null;
        }

        /// <summary>
        /// Same filter as ServiceByIdentity, but it counts the matches instead of loading them. Any
        /// count above zero, including duplicates, gives true.
        /// </summary>
        public bool HasServiceWithIdentity(string identityValue)
        {
            var query = "SELECT count(*) FROM SERVICE_PARAMS WHERE page_param_name = 'ServiceIdentity' and varchar_value = @identity_value";
            using (var connection = new SQLiteCommand(query, Connection))
            {
                connection.Parameters.AddWithValue("@identity_value", identityValue);
                var cnt = DBValueHelper.SafeObjValue<int>(connection.ExecuteScalar());
                return cnt > 0;
            }
        }

        /// <summary>
        /// Builds the full ServiceInfo in two queries. The first joins SERVICES to SERVICE_GROUPS,
        /// PROVIDERS and CURRENCIES. The second adds every COMMISSIONS_EX row for the service to
        /// PayCommissions. It returns null when no joined row exists.
        /// </summary>
        public ServiceInfo GetServiceInfo(int serviceId)
        {
            ServiceInfo result = null;
            // The joins are INNER, so a service whose group_id, prov_id or currency_id has no
            // matching row produces no result at all, not a partly filled one.
            using (var command = new SQLiteCommand(
            "SELECT " +
            "SERVICES.serv_id, " +
            "SERVICES.serv_name, " +
            "SERVICES.serv_descr, " +
            "SERVICES.pay_min, " +
            "SERVICES.pay_max, " +
            "SERVICES.check_template, " +
            "SERVICES.online_validation, " +
            "SERVICES.first_bill, " +
            "SERVICES.activated, " +
            "SERVICES.group_priority, " +
            "SERVICE_GROUPS.group_name, " +
            "SERVICE_GROUPS.group_descr, " +
            "PROVIDERS.prov_name, " +
            "PROVIDERS.prov_descr, " +
            "CURRENCIES.currency_name, " +
            "CURRENCIES.currency_short_name, " +
            "SERVICES.currency_id," +
            "SERVICES.group_id, " +
            "SERVICES.prov_id, " +
            "SERVICES.search_keys, " +
            "SERVICES.button_id, " +
            "SERVICES.problem_check_template, " +
            "SERVICES.integrity_data " +

            "FROM " +
            " SERVICES INNER JOIN " +
            " SERVICE_GROUPS ON SERVICES.group_id = SERVICE_GROUPS.group_id INNER JOIN " +
            " PROVIDERS ON SERVICES.prov_id = PROVIDERS.prov_id INNER JOIN " +
            " CURRENCIES ON SERVICES.currency_id = CURRENCIES.currency_id " +
            "WHERE " +
            "(SERVICES.serv_id = @serv_id)", Connection))
            {
                // The parameter is typed explicitly as Int32 and its value is set separately.
                command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                command.Parameters["@serv_id"].Value = serviceId;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // ServiceID comes from the argument, not from the serv_id column. Group
                        // name and description are read straight from the reader, with an IsDBNull
                        // check that maps NULL to null.
                        result = new ServiceInfo
                        {
                            Service = new Service
                            {
                                ServiceID = serviceId,
                                ServiceName = DBValueHelper.SafeValue<string>(reader, "serv_name"),
                                ServiceDescription = DBValueHelper.SafeValue<string>(reader, "serv_descr"),
                                PayMin = DBValueHelper.SafeValue<decimal?>(reader, "pay_min"),
                                PayMax = DBValueHelper.SafeValue<decimal?>(reader, "pay_max"),
                                CheckTemplate = DBValueHelper.SafeValue<string>(reader, "check_template"),
                                ProblemCheckTepmlate = DBValueHelper.SafeValue<string>(reader, "problem_check_template"),
                                OnlineValidation = DBValueHelper.SafeValue<bool>(reader, "online_validation"),
                                FirstBill = DBValueHelper.SafeValue<int?>(reader, "first_bill"),
                                Activated = DBValueHelper.SafeValue<bool>(reader, "activated"),
                                IntegrityData = DBValueHelper.SafeValue<bool?>(reader, "integrity_data"),
                                GroupPriority = DBValueHelper.SafeValue<int?>(reader, "group_priority"),
                                Provider = new Provider
                                {
                                    ProviderID = DBValueHelper.SafeValue<int>(reader, "prov_id"),
                                    ProviderName = DBValueHelper.SafeValue<string>(reader, "prov_name"),
                                    ProviderDescription = DBValueHelper.SafeValue<string>(reader, "prov_descr"),
                                },
                                SearchKeys = DBValueHelper.SafeValue<string>(reader, "search_keys"),
                                ParentButtonId = DBValueHelper.SafeValue<int?>(reader, "button_id"),
                                ServicesGroup = new ServicesGroup
                                {
                                    GroupID = DBValueHelper.SafeValue<int>(reader, "group_id"),
                                    GroupName = reader.IsDBNull(reader.GetOrdinal("group_name")) ?
                                            null : reader.GetString(reader.GetOrdinal("group_name")),
                                    GroupDescription = reader.IsDBNull(reader.GetOrdinal("group_descr")) ?
                                            null : reader.GetString(reader.GetOrdinal("group_descr")),
                                },
                                Currency = new Currency
                                {
                                    CurrencyID = DBValueHelper.SafeValue<int>(reader, "currency_id"),
                                    CurrencyName = DBValueHelper.SafeValue<string>(reader, "currency_name"),
                                    CurrencyShortName = DBValueHelper.SafeValue<string>(reader, "currency_short_name"),
                                },
                            }
                        };
                    }
                }

            }

            // Fee rules are loaded only when the first query produced a service, so a missing
            // service never triggers the second query.
            if ((result != null) && (result.Service != null))
            {
                // SELECT * is used, so every column named below must exist in COMMISSIONS_EX or
                // reading that row fails.
                using (var command = new SQLiteCommand("SELECT * FROM  COMMISSIONS_EX WHERE (serv_id = @serv_id)", Connection))
                {
                    command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                    command.Parameters["@serv_id"].Value = serviceId;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                Commission exCommission = new Commission
                                {
                                    CommissionID = DBValueHelper.SafeValue<int>(reader, "comm_id"),
                                    DateFrom = DBValueHelper.SafeValue<DateTime?>(reader, "date_from"),
                                    DateTo = DBValueHelper.SafeValue<DateTime?>(reader, "date_to"),
                                    TimeFrom = DBValueHelper.SafeValue<DateTime?>(reader, "time_from"),
                                    TimeTo = DBValueHelper.SafeValue<DateTime?>(reader, "time_to"),
                                    AmountFrom = DBValueHelper.SafeValue<decimal?>(reader, "amount_from"),
                                    AmountTo = DBValueHelper.SafeValue<decimal?>(reader, "amount_to"),
                                    CommissionRate = DBValueHelper.SafeValue<decimal?>(reader, "comm_rate"),
                                    CommissionSum = DBValueHelper.SafeValue<decimal?>(reader, "comm_sum"),
                                    CommissionMin = DBValueHelper.SafeValue<decimal?>(reader, "comm_min"),
                                    CommissionMax = DBValueHelper.SafeValue<decimal?>(reader, "comm_max"),
                                    RoundLeft = DBValueHelper.SafeValue<bool?>(reader, "round_left"),
                                    RoundRight = DBValueHelper.SafeValue<bool?>(reader, "round_right"),
                                    RoundGrain = DBValueHelper.SafeValue<decimal?>(reader, "round_grain"),
                                    PaymentMethod = DBValueHelper.SafeValue<PaymentMethod>(reader, "pay_method_id"),
                                };
                                // Fee rules are appended in the order the reader returns them. No
                                // ORDER BY is given, so that order is up to SQLite.
                                result.PayCommissions.Add(exCommission);
                            }

                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Lists services with only ServiceID and Activated filled in. With buttonID -1, it returns
        /// every service whose integrity_data is non-zero and ignores filterInvisible. Otherwise it
        /// returns the services on that button, leaving out group_priority -2 when filterInvisible
        /// is true. No rows give an empty list, never null.
        /// </summary>
        public List<ServiceInfo> GetBriefServiceInfoList(int buttonID, bool filterInvisible = true)
        {
            string queryButtonClause;

            List<ServiceInfo> result = new List<ServiceInfo>();

            // -1 selects the integrity_data mode instead of a button filter.
            if (buttonID != -1)
            {
                queryButtonClause = "WHERE button_id = @button_id";
                if (filterInvisible)
                {
                    queryButtonClause += " and group_priority!=-2";
                }
            }
            else
            {
                // In SQL, a NULL integrity_data also fails != 0, so those services are left out as
                // well.
                queryButtonClause = "WHERE integrity_data != 0";
            }

            string query = "SELECT serv_id, activated " +
                "FROM SERVICES " + queryButtonClause;

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(query, Connection))
                {
                    // The parameter is added only in the button mode, the only branch whose SQL
                    // refers to @button_id.
                    if (buttonID != -1)
                    {
                        command.Parameters.AddWithValue("@button_id", buttonID);
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                ServiceInfo info = new ServiceInfo
                                {
                                    Service = new Service
                                    {
                                        ServiceID = DBValueHelper.SafeValue<int>(reader, "serv_id"),
                                        Activated = DBValueHelper.SafeValue<bool>(reader, "activated"),
                                    }
                                };
                                result.Add(info);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns brief entries for the given service ids, always as plain services, never as
        /// buttons. A null argument returns an empty list without any query. Ids not found in
        /// SERVICES are skipped, and an activated value above 0 counts as active.
        /// </summary>
        public List<ServiceInfo> GetBriefServicesList(IEnumerable<int> services)
        {
            if (services == null)
                return new List<ServiceInfo>();

            // The ids are joined into text and placed directly into the IN clause.
            string queryServicesClause = services.AggregatedStringWithSeparator(",");

            var query =
                $@"SELECT 	s.serv_id, 
                          		    s.activated
                          FROM  	SERVICES s  
                          WHERE	    s.serv_id in ({queryServicesClause})";

            var data = new List<ServiceDefinition>();
            // No image ids are ever added here, so the later GetMultimedias call receives an empty
            // array.
            var imageSet = new HashSet<int>();
            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var currentService = new ServiceDefinition
                            {
                                Id = DBValueHelper.SafeValue<int>(reader, "serv_id"),
                                IsActive = DBValueHelper.SafeValue<int>(reader, "activated") > 0
                            };
                            data.Add(currentService);
                        }
                    }
                }
            }
            // Every ServiceDefinition here keeps IsButton false, so each one becomes a ServiceInfo
            // with a Service.
            return ServiceDefinitionsToServicesList(data, imageSet);
        }
        /// <summary>
        /// Builds the ordered contents of one menu level: the services placed directly on buttonId,
        /// followed by its child buttons that have visible services. A child button that holds
        /// exactly one service and has button_type 1 is replaced by that service. Image ids are
        /// gathered while reading, so all images load in one call at the end.
        /// </summary>
        public List<ServiceInfo> GetServicesForButton(int buttonId)
        {
            var list = new List<ServiceDefinition>();
            var imageSet = new HashSet<int>();
            // The first branch lists the button's own services, excluding group_priority -2. The
            // second branch lists its child buttons. UNION ALL names its columns after the first
            // branch, so a button row's activated, serv_id and type_id arrive as active_count,
            // min_serv_id and button_type. The recursive CTE button_tree walks all descendant
            // buttons of @button_id (SQLite allows no aggregate inside the recursion); next to a
            // seed row for @button_id, button_parent gives for each descendant its own services
            // with group_priority >= 0 as visible, summing activated and taking the max priority
            // and payment_count and the min serv_id and importance. Joining the CTE to itself sets
            // total_services to the sum of visible over every walked row whose button_id is not
            // below the child's id. Rows are ordered by group_priority descending, then
            // payment_count descending, then importance ascending with NULL treated as 999, then
            // min_serv_id.
            using (var command = new SQLiteCommand(
                @"  select 	*
                    from 	(SELECT s.serv_id as id, 
                    		        1 as visible,
                    			    s.activated as active_count,                                   
                    				s.group_priority, 
                    				sr.payment_count, 
                    				0 as is_button, 
                    				s.serv_id as min_serv_id, 
                    				s.importance,
                    				1 button_type,
                    				null img
                    		FROM  	SERVICES s  
                    		LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE   s.button_id = @button_id  
                    		AND     s.group_priority != -2  
                    		UNION ALL
                    		SELECT 	sb.button_id,
                    				bt.visible,
                    				bt.activated,
                    				bt.group_priority,
                    				bt.payment_count,
                    				1 as buttom,
                    				bt.serv_id,
                    				bt.importance,
                    				bt.type_id,
                    				bt.img
                    		FROM 	SERVICES_BUTTONS sb,
                    				(   select q2.*, sum(q1.visible) total_services
                    					from 	(	WITH RECURSIVE button_tree(button_id) AS (values(@button_id) union all SELECT sb0.button_id FROM SERVICES_BUTTONS sb0 join button_tree bt on sb0.parent_button_id = bt.button_id), button_parent(button_id, type_id, img, visible, activated, group_priority, payment_count, serv_id, importance) AS (
                    										values(@button_id,0,null,0,0,0,0,0,0) 
                    										union all
                    										SELECT 	sb1.button_id,
                    												sb1.type_id,
                    												sb1.univarsal_image img,
                    												count(s.serv_id) visible,			
                    												sum(s.activated) activated,			
                    												max(s.group_priority) group_priority,
                                                                max(sr.payment_count) payment_count,
                    												min(s.serv_id) serv_id,			
                    												min(s.importance) importance			
                    										FROM   	SERVICES_BUTTONS sb1
                    										join 	button_tree bp on sb1.parent_button_id = bp.button_id
                    										left join SERVICES s on s.button_id = sb1.button_id and s.group_priority >=0
                                                            left join SERVICE_RATES sr on sr.service_id = s.serv_id
                    										group by sb1.button_id) 
                    										SELECT bp.* FROM button_parent bp
                    								) q1,
                    								(	WITH RECURSIVE button_tree(button_id) AS (values(@button_id) union all SELECT sb0.button_id FROM SERVICES_BUTTONS sb0 join button_tree bt on sb0.parent_button_id = bt.button_id), button_parent(button_id, type_id, img, visible, activated, group_priority, payment_count, serv_id, importance) AS (
                    										values(@button_id,0,null,0,0,0,0,0,0) 
                    										union all
                    										SELECT 	sb1.button_id,
                    												sb1.type_id,
                    												sb1.univarsal_image img,
                    												count(s.serv_id) visible,			
                    												sum(s.activated) activated,			
                    												max(s.group_priority) group_priority,
                                                                max(sr.payment_count) payment_count,
                    												min(s.serv_id) serv_id,			
                    												min(s.importance) importance			
                    										FROM   	SERVICES_BUTTONS sb1
                    										join 	button_tree bp on sb1.parent_button_id = bp.button_id
                    										left join SERVICES s on s.button_id = sb1.button_id and s.group_priority >=0
                                                            left join SERVICE_RATES sr on sr.service_id = s.serv_id
                    										group by sb1.button_id) 
                    										SELECT bp.* FROM button_parent bp
                    								) q2
                    					where   q2.button_id <= q1.button_id
                    					GROUP BY q2.button_id
                    				) bt
                    		where	sb.parent_button_id = @button_id
                    		and	sb.button_id = bt.button_id
                    		and	bt.visible > 0
                            and	bt.total_services > 0
                    		)
                    ORDER BY ifnull(group_priority, 0) desc, ifnull(payment_count, 0) desc, ifnull(importance, 999), ifnull(min_serv_id, 0)"
                , Connection))
            {

                // The same parameter feeds both branches and both recursive seeds.
                command.Parameters.AddWithValue("@button_id", buttonId);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // is_button is the constant 0 or 1 set in each branch of the union. It is
                        // the only thing that tells services and buttons apart in the rows.
                        var isButton = DBValueHelper.SafeValue<int>(reader, "is_button") == 1;
                        var id = DBValueHelper.SafeValue<int>(reader, "id");
                        // For a service row this is its own activated value. For a button row it
                        // is the sum of activated over its services, so any active service makes
                        // the button active.
                        var isActive = DBValueHelper.SafeValue<int>(reader, "active_count") > 0;
                        var imageId = DBValueHelper.SafeValue<int?>(reader, "img");
                        if (imageId.HasValue)
                        {
                            imageSet.Add(imageId.Value);
                        }
                        ServiceDefinition item;
                        // A child button with exactly one visible service and button_type 1 is
                        // collapsed into that service. For example, button 40 that holds only
                        // service 512 becomes service 512, and it keeps the button's image id.
                        // Service rows never meet this test, because is_button is 0 for them.
                        if (isButton && DBValueHelper.SafeValue<int>(reader, "visible") == 1 && DBValueHelper.SafeValue<int>(reader, "button_type") == 1)
                        {
                            item = new ServiceDefinition
                                {
                                    Id =  DBValueHelper.SafeValue<int>(reader, "min_serv_id"),
                                    IsButton = false,
                                    IsActive = isActive,
                                    ImageId = imageId,
                                };
                        }
                        else
                        {
                            // Every other row keeps its own id: a service id for service rows, a
                            // button id for button rows.
                            item = new ServiceDefinition
                                {
                                    Id = id,
                                    IsButton = isButton,
                                    IsActive = isActive,
                                    ImageId = imageId
                                };
                        }

                        list.Add(item);
                    }
                }
            }

            // The list order, and so the menu order, is the ORDER BY of the query.
            return ServiceDefinitionsToServicesList(list, imageSet);
        }

        /// <summary>
        /// Reads all service groups ordered by group_id, under the lock. Any exception is logged at
        /// Fatal and swallowed, so callers get whatever rows were read before the failure, possibly
        /// an empty list. The query runs again on every get.
        /// </summary>
        public List<ServicesGroup> Groups
        {
            get
            {
                var result = new List<ServicesGroup>();
                try
                {
                    lock (locker)
                    {
                        using (var command = new SQLiteCommand("SELECT * FROM SERVICE_GROUPS ORDER by group_id ASC", Connection))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var group = new ServicesGroup()
                                    {
                                        GroupID = DBValueHelper.SafeValue<int>(reader, "group_id"),
                                        GroupName = DBValueHelper.SafeValue<string>(reader, "group_name"),
                                        GroupDescription = DBValueHelper.SafeValue<string>(reader, "group_descr"),
                                    };
                                    result.Add(group);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, without the exception object, and nothing is
                    // rethrown.
                    Logger.Fatal(ex.Message);
                }
                return result;
            }
        }

        /// <summary>
        /// Maps every serv_id to its service_hash; the hash is null where the column is NULL. The
        /// table is queried again on every get. Dictionary.Add throws if a serv_id appears twice.
        /// </summary>
        public Dictionary<int, string> ExistingServices
        {
            get
            {
                var services = new Dictionary<int, string>();
                using (var connection = new SQLiteCommand(@"SELECT s.serv_id, service_hash FROM SERVICES s", Connection))
                {
                    using (var reader = connection.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = DBValueHelper.SafeValue<int>(reader, "serv_id");
                            var hash = DBValueHelper.SafeValue<string>(reader, "service_hash");
                            services.Add(id, hash);
                        }
                    }
                }
                return services;
            }
        }

        /// <summary>
        /// Loads all images in imageSet with one GetMultimedias call. It then turns each
        /// ServiceDefinition into a ServiceInfo, in order: a ButtonInfo with ID, Activated and
        /// image for buttons, and a Service with ID and Activated for services. A button with no
        /// ImageId is looked up under key 0.
        /// </summary>
        List<ServiceInfo> ServiceDefinitionsToServicesList(ICollection<ServiceDefinition> list, IEnumerable<int> imageSet)
        {
            var images = GetMultimedias(imageSet.ToArray());
            var result = new List<ServiceInfo>(list.Count);
            foreach (var currentService in list)
            {
                ServiceInfo serviceInfo;
                // A ServiceInfo has either ButtonInfo or Service set, never both. IsButton alone
                // decides which one.
                if (currentService.IsButton)
                {
                    serviceInfo = new ServiceInfo
                    {
                        ButtonInfo = new ButtonInfo
                        {
                            ID = currentService.Id,
                            Activated = currentService.IsActive,
                            UniversalImage = images.SafeValue(currentService.ImageId ?? 0),
                        }
                    };
                }
                else
                {
                    serviceInfo = new ServiceInfo
                    {
                        Service = new Service
                        {
                            ServiceID = currentService.Id,
                            Activated = currentService.IsActive
                        }
                    };
                }
                result.Add(serviceInfo);
            }
            return result;
        }

        /// <summary>
        /// Every service's page parameters from SERVICE_PARAMS: the top-level ones, each with the
        /// parameters whose parent_page_param_id names it as its inner parameters.
        /// </summary>
        public IDictionary<int, IServiceParameter[]> ServiceDataDictionary
        {
            get
            {
                List<KeyValuePair<int?, ServiceParameter>> rows;
                var services = new Dictionary<int, List<KeyValuePair<int?, ServiceParameter>>>();
                using (var command = new SQLiteCommand("SELECT serv_id, page_param_id, parent_page_param_id, page_param_type, page_param_name, varchar_value, number_value " +
                                                       "FROM SERVICE_PARAMS ORDER BY serv_id, page_param_id", Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var serviceId = reader.SafeValue<int>("serv_id");
                        if (!services.TryGetValue(serviceId, out rows)) services.Add(serviceId, rows = new List<KeyValuePair<int?, ServiceParameter>>());
                        rows.Add(new KeyValuePair<int?, ServiceParameter>(reader.SafeValue<int?>("parent_page_param_id"), new ServiceParameter
                        {
                            ParameterId = reader.SafeValue<int>("page_param_id"),
                            Type = reader.SafeValue<int>("page_param_type"),
                            Name = reader.SafeValue<string>("page_param_name"),
                            StringValue = reader.SafeValue<string>("varchar_value"),
                            NumberValue = reader.SafeValue<decimal?>("number_value")
                        }));
                    }
                }
                var result = new Dictionary<int, IServiceParameter[]>();
                foreach (var service in services)
                {
                    var top = new List<IServiceParameter>();
                    foreach (var row in service.Value)
                    {
                        var parent = row.Key == null ? null : service.Value.Select(p => p.Value).FirstOrDefault(p => p.ParameterId == row.Key);
                        if (parent != null && parent != row.Value) parent.InnerParameters.Add(row.Value);
                        else top.Add(row.Value);
                    }
                    result.Add(service.Key, top.ToArray());
                }
                return result;
            }
        }

        /// <summary>
        /// The services that can be found by their search keys, most paid first.
        /// </summary>
        public List<ServiceInfo> ServicesForSearch
        {
            get
            {
                var result = new List<ServiceInfo>();
                using (var command = new SQLiteCommand("SELECT s.serv_id, s.serv_name, s.search_keys, s.activated, ifnull(sr.payment_count, 0) payment_count " +
                                                       "FROM SERVICES s LEFT JOIN SERVICE_RATES sr ON sr.service_id = s.serv_id " +
                                                       "WHERE ifnull(s.search_keys, '') != '' AND s.integrity_data != 0 ORDER BY payment_count DESC, s.serv_id", Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new ServiceInfo
                        {
                            Service = new Service
                            {
                                ServiceID = reader.SafeValue<int>("serv_id"),
                                ServiceName = reader.SafeValue<string>("serv_name"),
                                SearchKeys = reader.SafeValue<string>("search_keys"),
                                Activated = reader.SafeValue<bool>("activated")
                            },
                            PaymentCount = reader.SafeValue<int>("payment_count")
                        });
                    }
                }
                return result;
            }
        }
    }
}
