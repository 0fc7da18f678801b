/*
 * Reads and writes the kiosk's local SQLite tables for payable services, their button tree and
 * usage rates. The group listing and the cross-group "top" listings each run one large SQL query
 * that returns standalone services and top-level buttons in a single ordered result, turn each row
 * into a ServiceDefinition, and hand those together with the collected image ids to
 * ServiceDefinitionsToServicesList. The top listing runs twice: first for popular entries, then
 * for newest entries, with the first result passed in as an exclusion list. Button writes run
 * under the shared locker and one transaction, so the button row and its image are stored
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Interfaces.DB;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules;
using Utilities;
using Utilities.ExtensionHelpers;
using ServiceDefinition = Garvifen.Terminal.Modules.SealedData.ServiceDefinition;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {

        /// <summary>
        /// Builds the ordered list of entries shown for one service group. Services with no button
        /// become single rows, and services under buttons are rolled up to their top-level button.
        /// The public wrapper GetServicesForGroup calls this and catches any error it throws.
        /// </summary>
        List<ServiceInfo> GetServiceDefinitions(int groupId)
        {
            // The first SELECT fixes the column names for the whole UNION ALL, so a button row's
            // top_button_id is read as "id", its type_id as "button_type" and its univarsal_image
            // as "img". Services with group_priority -2 are left out of both halves. The recursive
            // CTE starts at (NULL, button, 0) and climbs parent_button_id one level per step; the
            // row with the highest level holds the topmost ancestor. Sort: priority -3 stays -3,
            // other negatives count as 0, so e.g. 5 > 0 > -3; then payment_count descending, then
            // importance ascending (null counts as 999), then lowest service id.
            string query = $@"SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  1 as visible,
                                  s.activated as active_count,                                   
                    			  s.group_priority, 
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as min_serv_id, 
                    			  s.importance,
                                  1 button_type,
                                  null img
                            FROM  SERVICES s  
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE s.button_id is null  
                            AND   s.group_priority != -2 
                            and   s.group_id = @group_id
                            UNION ALL  
                            select 	sb.top_button_id button_id,
                            	    sum(sb.visible) visible,
                            	    sum(sb.activated) activated,
                            	    max(sb.group_priority) group_priority,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    min(sb.serv_id) serv_id, 
                            	    min(sb.importance) importance,
                            	    sb1.type_id,
                            	    sb1.univarsal_image img
                            from	(SELECT sb.button_id,
                            	     	    sb.type_id,
                            	     	    sb.univarsal_image,
                            	     	    count(s.serv_id) visible,
                            	     	    sum(s.activated) activated,
                            	     	    max(s.group_priority) group_priority,
                            	     	    min(s.serv_id) serv_id, 
                            	     	    min(s.importance) importance,
                            	     	    max(sr.payment_count) payment_count,
                            	     	    (WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            	     	    	values(NULL,sb.button_id,0) 
                            	     	    	union all
                            	     	    	SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            	     	    	FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id) 
                            	     	    SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id
                            	     FROM 	SERVICES_BUTTONS sb
                                     join	SERVICES s on sb.button_id = s.button_id and s.group_priority != -2 and s.group_id = @group_id and s.button_id is not null
										 left outer join SERVICE_RATES sr on sr.service_id = s.serv_id
                            	     group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                            group by sb.top_button_id
                    		) r  
                    ORDER BY ifnull(case when group_priority == -3 then -3 when group_priority < 0 then 0 else group_priority end, 0) desc, ifnull(payment_count, 0) desc, ifnull(importance, 999), ifnull(min_serv_id, 0)";

            var serviceDefinitions = new List<ServiceDefinition>();
            // Image ids from every row are gathered here, including rows that are later turned
            // into plain services, and are passed on together with the definitions.
            var imageIds = new HashSet<int>();

            using (var command = new SQLiteCommand(query, Connection))
            {
                // The group id is bound as a parameter, and the same @group_id is used in both
                // halves of the union.
                command.Parameters.AddWithValue("@group_id", groupId);

                using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    bool isButton = reader.SafeValue<int>("is_button") == 1;
                    int id = reader.SafeValue<int>("id");
                    // For a standalone service active_count is its activated flag; for a button it
                    // is the sum of activated flags across all services under it, so any one
                    // active child marks the button active.
                    bool isActive = reader.SafeValue<int>("active_count") > 0;
                    int? imgId = reader.SafeValue<int?>("img");
                    if(imgId!=null)
                    {
                        imageIds.Add(imgId.Value);
                    }


                    ServiceDefinition def;
                    // A top-level button whose subtree holds exactly one service ("visible" is the
                    // summed per-button service count) and whose type is 1 is shown as that
                    // service. For example, a button covering only service 42 becomes an entry
                    // with Id 42 and IsButton false, while it keeps the button's image id.
                    if (isButton && reader.SafeValue<int>("visible") == 1 && reader.SafeValue<int>("button_type") == 1)
                    {
                        def = new ServiceDefinition
                        {
                            Id = reader.SafeValue<int>("min_serv_id"),
                            IsButton = false,
                            IsActive = isActive,
                            ImageId = imgId,
                        };
                    }
                    else
                    {
                        def = new ServiceDefinition
                        {
                            Id = id,
                            IsButton = isButton,
                            IsActive = isActive,
                            ImageId = imgId,
                        };
                    }

                    serviceDefinitions.Add(def);
                }

            }

            // Converts the collected definitions and image ids into the returned ServiceInfo list,
            // keeping the SQL order.
            return ServiceDefinitionsToServicesList(serviceDefinitions, imageIds);
        }



        /// <summary>
        /// Runs a parameterless listing query and applies the same row-to-definition mapping as
        /// GetServiceDefinitions. It then filters the rows and stops once limitPageSize entries
        /// have been kept. Used by both the popular and the new-service top listings.
        /// </summary>
        List<ServiceInfo> GetServiceDefinitionWrapper(string query, int limitPageSize, Func<int, bool, bool> filter)
        {
            List<ServiceDefinition> serviceDefinitions = new List<ServiceDefinition>();
            HashSet<int> imageIds = new HashSet<int>();

            // The query text is run as given, with no parameters bound, so callers must build it
            // completely.
            using (var command = new SQLiteCommand(query, Connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    bool isButton = reader.SafeValue<int>("is_button") == 1;
                    int id = reader.SafeValue<int>("id");
                    bool isActive = reader.SafeValue<int>("active_count") > 0;
                    int? imgId = reader.SafeValue<int?>("img");
                    if(imgId!=null)
                    {
                        imageIds.Add(imgId.Value);
                    }


                    ServiceDefinition def;
                    // These queries have no "visible" column, so a button is turned into its
                    // single service when the summed activated count is exactly 1, not when it
                    // holds exactly one service. A button with three children of which only one is
                    // active is therefore shown as that child's id, which is min_serv_id.
                    if (isButton && reader.SafeValue<int>("active_count") == 1 && reader.SafeValue<int>("button_type") == 1)
                    {
                        def = new ServiceDefinition
                        {
                            Id = reader.SafeValue<int>("min_serv_id"),
                            IsButton = false,
                            IsActive = isActive,
                            ImageId = imgId,
                        };
                    }
                    else
                    {
                        def = new ServiceDefinition
                        {
                            Id = id,
                            IsButton = isButton,
                            IsActive = isActive,
                            ImageId = imgId,
                        };
                    }

                    // Buttons that stay buttons always bypass the filter. Plain services,
                    // including buttons turned into a service above, are kept only when filter(id,
                    // isActive) returns true.
                    if (def.IsButton || filter(def.Id, def.IsActive))
                    {
                        serviceDefinitions.Add(def);
                    }

                    // The limit counts only kept entries, so rows rejected by the filter do not
                    // use up the page. Reading stops as soon as the count reaches limitPageSize.
                    if (serviceDefinitions.Count >= limitPageSize)
                    {
                        break;
                    }
                }

            return ServiceDefinitionsToServicesList(serviceDefinitions, imageIds);
        }



        /// <summary>
        /// Lists the most used entries across all groups, for the first part of the top page. Only
        /// services with group_priority 0 or higher are included.
        /// </summary>
        List<ServiceInfo> GetServiceDefinitionsTop(int limitPageSize, Func<int, bool, bool> filter)
        {
            // Unlike the group query, this one starts from SERVICES and left-joins buttons, and it
            // applies no group filter. In the sort, priority 1 is treated as 0, so it ties with
            // unprioritised services and payment_count decides between them. The SQL returns at
            // most 60 rows before the wrapper's filter and page limit apply.
            var query = @"
                    SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  s.activated as active_count, 
                    			  s.group_priority,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as min_serv_id, 
                    			  s.importance,
                                  1 button_type,
                                  null img
                            FROM  SERVICES s  
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE s.button_id is null  
                            AND   s.group_priority >= 0 
                            UNION ALL 
                            select 	sb.top_button_id button_id,
                            	    sum(sb.activated) activated,
                            	    max(sb.group_priority) group_priority,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    min(sb.serv_id) serv_id, 
                            	    min(sb.importance) importance,
                            	    sb1.type_id,
                            	    sb1.univarsal_image img
                            from	(SELECT sum(s.activated) activated, 
                            				max(group_priority) group_priority, 
                            				max(payment_count) payment_count,
                            				min(serv_id) serv_id, 
                            				min(importance) importance,
                            				(WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            					values(NULL,sb.button_id,0) 
                            					union all
                            					SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            					FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id) 
                            				SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id
                            			FROM 	SERVICES s
                            			LEFT JOIN SERVICES_BUTTONS sb on sb.button_id = s.button_id
                            			LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id 
                            			WHERE  	s.group_priority >= 0 
                            			and 	s.button_id is not null
                            			group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                            group by sb.top_button_id
                    		) r  
                    ORDER BY ifnull((case when group_priority = 1 then 0 else group_priority end), 0) desc, ifnull(payment_count, 0) desc, ifnull(importance, 999), ifnull(min_serv_id, 0)
                    limit 60";

            return GetServiceDefinitionWrapper(query, limitPageSize, filter);
        }


        /// <summary>
        /// Lists the most recently added services and buttons, leaving out those already in
        /// excludeList, and marks every result as new.
        /// </summary>
        IEnumerable<ServiceInfo> GetNewServiceDefinitionsTop(int limitPageSize, IEnumerable<ServiceInfo> excludeList, Func<int, bool, bool> filter)
        {
            var aggregatedServiceIds = new HashSet<int>();
            var aggregatedButtonIds = new HashSet<int>();
            // Each excluded entry goes into one set only: entries with ButtonInfo are excluded by
            // button id, the rest by service id.
            foreach (var service in excludeList)
			{
                if (service.ButtonInfo != null)
                {
                    aggregatedButtonIds.Add(service.ButtonInfo.ID);
                }
				else
				{
                    aggregatedServiceIds.Add(service.Service.ServiceID);
                }
			}





            // Excluded ids are joined into the NOT IN lists as text rather than bound as
            // parameters. Here the sixth column is named serv_id, and for a button it holds the
            // highest service id beneath it. "ORDER BY serv_id desc" therefore puts the entries
            // with the highest service ids first, whether they are services or buttons. The button
            // half counts only activated services and allows any priority except -2, while
            // standalone services need priority 0 or higher. At most 20 rows are returned.
            var query = $@"SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  s.activated as active_count, 
                    			  s.group_priority,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as serv_id, 
                                  1 button_type,
                                  null img,
                                  s.serv_id as min_serv_id
                            FROM  SERVICES s  
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE s.button_id is null  
                            AND   s.group_priority >= 0 
                            AND   s.serv_id not in ({aggregatedServiceIds.AggregatedStringWithSeparator(",")})
                            UNION ALL 
                            select 	sb.top_button_id button_id,
                            	    sum(sb.activated) activated,
                            	    max(sb.group_priority) group_priority,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    max(sb.serv_id) serv_id, 
                            	    sb1.type_id,
                            	    sb1.univarsal_image img,
                                    min(sb.serv_id) serv_id 
                            from	(SELECT sum(s.activated) activated, 
                            				max(group_priority) group_priority, 
                            				max(payment_count) payment_count,
                            				max(serv_id) serv_id, 
                            				min(importance) importance,
                            				(WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            					values(NULL,sb.button_id,0) 
                            					union all
                            					SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            					FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id) 
                            				SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id
                            			FROM 	SERVICES s
                            			LEFT JOIN SERVICES_BUTTONS sb on sb.button_id = s.button_id
                            			LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id 
                            			WHERE  	s.group_priority != -2 
                            			and 	s.activated = 1 
                            			and 	s.button_id is not null   
                                        and     s.button_id not in ({aggregatedButtonIds.AggregatedStringWithSeparator(",")})
                            			group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                            group by sb.top_button_id
                    		) r  
                    ORDER BY serv_id desc
                    limit 20";

            // The same filter and page limit apply here as for the popular list, using
            // limitPageSize, which is the number of new-service slots.
            var result = GetServiceDefinitionWrapper(query, limitPageSize, filter);
            foreach (var serviceInfo in result)
            {
                // The flag is set on the returned objects themselves, after the wrapper has built
                // them.
                serviceInfo.IsNewService = true;
            }

            return result;
        }


        /// <summary>
        /// Returns the group's ordered entries. Any exception is logged as fatal and an empty list
        /// is returned instead, so callers never see a failure.
        /// </summary>
        public List<ServiceInfo> GetServicesForGroup(int groupid)
        {
            try
            {
                return GetServiceDefinitions(groupid);
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.Message, ex);
            }
            return new List<ServiceInfo>(0);
        }


        /// <summary>
        /// Fills one page from two sources: popular entries first, then new ones that are not
        /// already on the page.
        /// </summary>
        public List<ServiceInfo> GetServiceInfoTop(int pageSize, int newServicesCount, Func<int, bool, bool> filter)
        {
            try
            {
                // For example, pageSize 12 with newServicesCount 3 asks for 9 popular entries and
                // up to 3 new ones. With pageSize 2 and newServicesCount 5 the count is clamped to
                // 0, and the wrapper's check after the first kept row then stops the popular read.
                var servicesCount = Math.Max(pageSize - newServicesCount, 0);
                var serviceDefinitions = GetServiceDefinitionsTop(servicesCount, filter);
                // The popular list is passed as the exclusion list, so an entry can appear only
                // once. The new entries are appended after the popular ones.
                serviceDefinitions.AddRange(GetNewServiceDefinitionsTop(newServicesCount, serviceDefinitions, filter));
                return serviceDefinitions;
            }
            catch (Exception ex)
            {
                // Any failure in either query throws away the whole page: the error is logged and
                // an empty list is returned.
                Logger.Fatal(ex.Message, ex);
            }
            return new List<ServiceInfo>(0);
        }


        /// <summary>
        /// Reads the activated flag of one service. It returns false when no row matches the id or
        /// when the column is NULL. Exceptions are not caught here.
        /// </summary>
        public bool IsServiceActive(int serviceId)
        {
            bool active = false;
            using (var command = new SQLiteCommand(
                 $@"SELECT activated FROM SERVICES WHERE serv_id = @serv_id",
                Connection))
            {
                command.Parameters.Add("@serv_id", DbType.Int32);
                command.Parameters["@serv_id"].Value = serviceId;

                using (var reader = command.ExecuteReader())
                if (reader.HasRows)
                {
                    reader.Read();
                    active = reader.SafeValue<bool?>("activated") ?? false;
                }
            }

            return active;
        }



        /// <summary>
        /// Counts the services whose integrity_data casts to a non-zero integer. Reading this
        /// property can also write to the table.
        /// </summary>
        public int ServicesCount
        {
            get
            {
                int servicesCount = 0;
                
                // SQLite casts non-numeric text to 0, so such rows are not counted. A NULL cast
                // stays NULL, the comparison is then not true, and those rows are not counted
                // either.
                using (var command = new SQLiteCommand($@"SELECT COUNT(*) as count FROM SERVICES where cast(integrity_data as integer) != 0 ", Connection))
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        servicesCount = reader.SafeValue<int>("count");
                    }
                }


                // When no service passes the check, service_hash is cleared on every row, so each
                // read of the count then also runs this UPDATE.
                if (servicesCount == 0)
                {
                    using (var updateServiceHash = new SQLiteCommand("UPDATE SERVICES set service_hash = NULL", Connection))
                    {
                        updateServiceHash.ExecuteNonQuery();
                    }
                }

                return servicesCount;
            }
        }



        /// <summary>
        /// Stores one button definition, replacing any earlier row with the same id, and saves its
        /// universal image in the same transaction. A null btnInfo is ignored.
        /// </summary>
        public void UpdateButtonsInfo(ButtonInfo btnInfo)
        {
            // The shared locker serialises this write with any other code that takes the same lock
            // on this connection.
            lock (locker)
            {

                if (btnInfo == null) return;



                // Both statements and the image update run in one transaction. If any of them
                // throws before Commit, disposing the transaction rolls everything back, so a
                // button is never left half written.
                using (var transaction = Connection.BeginTransaction())
                {
                    // The row is deleted first, so the REPLACE that follows always inserts a fresh
                    // row and no column keeps an old value.
                    using (var command = new SQLiteCommand(
                                        @"DELETE FROM SERVICES_BUTTONS WHERE button_id = @button_id",
                                        Connection, transaction))
                    {
                        command.Parameters.AddWithValue("@button_id", btnInfo.ID);
                        command.ExecuteNonQuery();
                    }

                    using (var command = new SQLiteCommand(
                        @"REPLACE INTO SERVICES_BUTTONS (button_id, group_id, name, type_id,
                                                        activated, button_show_without_childs, logo_image, normal_image,
                                                        hot_image, univarsal_image, parent_button_id)
                          VALUES (@button_id, @group_id, @name, @type_id, @activated, 
                                        @button_show_without_childs, @logo_image, @normal_image,
                                        @hot_image, @univarsal_image, @parent_button_id)", Connection, transaction))
                    {
                        command.Parameters.Add("@button_id", DbType.Int32);
                        command.Parameters["@button_id"].Value = btnInfo.ID;

                        // group_id is bound as Decimal, while the other id columns are bound as
                        // Int32.
                        command.Parameters.Add("@group_id", DbType.Decimal);
                        command.Parameters["@group_id"].Value = btnInfo.GroupId;


                        command.Parameters.Add("@name", DbType.String);
                        command.Parameters["@name"].Value = btnInfo.Name;


                        command.Parameters.Add("@type_id", DbType.Int32);
                        command.Parameters["@type_id"].Value = btnInfo.TypeID;


                        command.Parameters.Add("@activated", DbType.Boolean);
                        command.Parameters["@activated"].Value = btnInfo.Activated;


                        // The show-without-children flag is always written as false, whatever the
                        // incoming button holds.
                        command.Parameters.Add("@button_show_without_childs", DbType.Boolean);
                        command.Parameters["@button_show_without_childs"].Value = false;

                        // The logo, normal and hot image columns are always cleared; only
                        // univarsal_image carries an image id.
                        command.Parameters.Add("@logo_image", DbType.Int32);
                        command.Parameters["@logo_image"].Value = DBNull.Value;

                        command.Parameters.Add("@normal_image", DbType.Int32);
                        command.Parameters["@normal_image"].Value = DBNull.Value;



                        command.Parameters.Add("@hot_image", DbType.Int32);
                        command.Parameters["@hot_image"].Value = DBNull.Value;



                        command.Parameters.Add("@univarsal_image", DbType.Int32);
                        // When there is no universal image the column is stored as NULL, and the
                        // listing queries then return a null img for this button.
                        command.Parameters["@univarsal_image"].Value = (btnInfo.UniversalImage == null)
                                                                            ? DBNull.Value
                                                                            : (object)btnInfo.UniversalImage.MultimediaId;

                        // AddWithValue takes its type from the value, unlike the typed parameters
                        // above.
                        command.Parameters.AddWithValue("@parent_button_id", btnInfo.ParentButtonId);


                        command.ExecuteNonQuery();
                    }

                    // The image is written through the same transaction, so it commits or rolls
                    // back together with the button row.
                    UpdateMultimedia(btnInfo.UniversalImage, transaction);

                    transaction.Commit();


                }
            }
        }





    }


}
