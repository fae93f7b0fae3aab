using System;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Alarm2
{
    /// <summary>
    /// Alarm2 Event table which represent alert data for UI
    /// </summary>
    class Alarm2EventTable : DBTable
    {
        public Alarm2EventTable()
        {
            m_csTableName = "Alarm2Event";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, ObjectID, ParentID, Type, LogTime, FinishTime, Name, AlertType, SN, Remark, Action, Folder, Status
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, ObjectID INT, ParentID INT, Type INT, LogTime DATETIME, FinishTime DATETIME"
                                + ", Name NVARCHAR(60), AlertType INT, SN NVARCHAR(60), Remark NVARCHAR(250), Action INT, Folder INT, Status INT)";
                com.ExecuteNonQuery();

                // The index on LogTime and Action serves the history query and the date purge,
                // both of which filter on LogTime.
                com.CommandText = string.Format("CREATE INDEX AE_Event ON {0}({1},{2})", m_csTableName, "LogTime", "Action");
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drop table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "DROP Table '" + m_csTableName + "'";
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert a data row to Alarm2 object
        /// </summary>
        /// <param name="record">DataRow</param>
        /// <returns>Alarm2EventItem</returns>
        private Alarm2EventItem ConvertToObject(DataRow record)
        {
            Alarm2EventItem obj = new Alarm2EventItem();

            // Id comes back as Int64 from SQLite and is narrowed to int to fit EventID.
            obj.EventID = (int)record.Field<Int64>(0);
            obj.ObjectID = record.Field<int>(1);
            obj.ParentID = record.Field<int>(2);
            obj.Type = (DeviceType)record.Field<int>(3);
            // LogTime and FinishTime hold Ticks, as written by Insert and Update.
            obj.LogTime = record.Field<DateTime>(4);
            obj.FinishTime = record.Field<DateTime>(5);
            obj.Name = record.Field<string>(6);
            obj.AlertType = (AlertMessageType)record.Field<int>(7);
            obj.DeviceSN = record.Field<string>(8);
            obj.Remark = record.Field<string>(9);
            obj.Action = (AlertActionType)record.Field<int>(10);
            obj.Folder = (AlarmGroupType)record.Field<int>(11);
            obj.Status = (AlarmEventStatus)record.Field<int>(12);

            return obj;
        }

        /// <summary>
        /// Query all item
        /// </summary>
        /// <returns>List of Alarm2EventItem</returns>
        public List<Alarm2EventItem> QueryAll()
        {
            string cmd = string.Format("SELECT * FROM {0} ORDER BY LogTime DESC", m_csTableName);
            return QueryCommand(cmd);
        }

        /// <summary>
        /// Query device
        /// </summary>
        /// <returns>List of Alarm2EventItem</returns>
        public List<Alarm2EventItem> QueryMonitor()
        {
            // Only events still in the Open status are listed for the monitor view.
            string cmd = string.Format("SELECT * FROM {0} WHERE Status = {1} ORDER BY LogTime DESC", m_csTableName, (int)AlarmEventStatus.Open);
            return QueryCommand(cmd);
        }

        /// <summary>
        /// Query history, exclude ignore item
        /// </summary>
        /// <returns>List of Alarm2</returns>
        public List<Alarm2EventItem> QueryHistory(DateTime targetDate)
        {
            // The date is compared as Ticks, matching how LogTime is stored; events whose Action
            // is IgnoreEvent are left out.
            string cmd = string.Format("SELECT * FROM {0} WHERE LogTime > {1} AND Action != {2} ORDER BY LogTime DESC", m_csTableName, targetDate.Ticks, (int)AlertActionType.IgnoreEvent);
            return QueryCommand(cmd);
        }

        /// <summary>
        /// Query not report event
        /// </summary>
        /// <returns>List of Alarm2EventItem</returns>
        public List<Alarm2EventItem> QueryNotReportEvent()
        {
            // Events with Action still at NoAction have not been reported yet.
            string cmd = string.Format("SELECT * FROM {0} WHERE Action = {1} ORDER BY LogTime DESC", m_csTableName, (int)AlertActionType.NoAction);
            return QueryCommand(cmd);
        }

        /// <summary>
        /// Query special command
        /// </summary>
        /// <returns>List of Alarm2</returns>
        public List<Alarm2EventItem> QueryCommand(string csCommand)
        {
            // The SQL must return all columns in table order, since ConvertToObject reads them by
            // position.
            List<Alarm2EventItem> vList = new List<Alarm2EventItem>();

            SQLiteCommand com = m_sqliteDB.GetCommand(csCommand);
            DataTable dt = m_sqliteDB.GetDataTable(com);
            foreach (DataRow record in dt.Rows)
            {
                vList.Add(ConvertToObject(record));
            }
            return vList;
        }

        /// <summary>
        /// Insert list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Alarm2</param>
        public void Insert(SQLiteConnection connection, List<Alarm2EventItem> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Id is supplied by the caller, so the stored EventID equals obj.EventID and a
                // repeated id makes the insert fail.
                com.CommandText = "INSERT INTO " + m_csTableName + "(Id, ObjectID, ParentID, Type, LogTime, FinishTime, Name, AlertType, SN, "
                                + "Remark, Action, Folder, Status)"
                                + "  VALUES "
                                + "(@Id, @ObjectID, @ParentID, @Type, @LogTime, @FinishTime, @Name, @AlertType, @SN, @Remark, "
                                + "@Action, @Folder, @Status)";

                foreach (Alarm2EventItem obj in vList)
                {
                    com.Parameters.AddWithValue("@Id", obj.EventID);
                    com.Parameters.AddWithValue("@ObjectID", obj.ObjectID);
                    com.Parameters.AddWithValue("@ParentID", obj.ParentID);
                    com.Parameters.AddWithValue("@Type", obj.Type);
                    com.Parameters.AddWithValue("@LogTime", obj.LogTime.Ticks);
                    com.Parameters.AddWithValue("@FinishTime", obj.FinishTime.Ticks);
                    // Name and SN are cut to 60 characters and Remark to 250, the declared widths.
                    com.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(obj.Name, 60));
                    com.Parameters.AddWithValue("@AlertType", obj.AlertType);
                    com.Parameters.AddWithValue("@SN", CollectUtil.LimitLength(obj.DeviceSN, 60));
                    com.Parameters.AddWithValue("@Remark", CollectUtil.LimitLength(obj.Remark, 250));
                    com.Parameters.AddWithValue("@Action", obj.Action);
                    com.Parameters.AddWithValue("@Folder", obj.Folder);
                    com.Parameters.AddWithValue("@Status", obj.Status);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Alarm2EventItem</param>
        public void Update(SQLiteConnection connection, List<Alarm2EventItem> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Only ParentID, FinishTime, Action, Remark and Status can change; identity, type,
                // times of logging and folder stay as inserted.
                com.CommandText = "UPDATE " + m_csTableName + " SET ParentID=@ParentID, FinishTime=@FinishTime, Action=@Action"
                                + ", Remark=@Remark, Status=@Status WHERE Id=@Id";

                foreach (Alarm2EventItem obj in vList)
                {
                    com.Parameters.AddWithValue("@ParentID", obj.ParentID);
                    com.Parameters.AddWithValue("@FinishTime", obj.FinishTime.Ticks);
                    com.Parameters.AddWithValue("@Action", obj.Action);
                    com.Parameters.AddWithValue("@Remark", CollectUtil.LimitLength(obj.Remark, 250));
                    com.Parameters.AddWithValue("@Status", obj.Status);
                    com.Parameters.AddWithValue("@Id", obj.EventID);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Mark list of records as ignored
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Alarm2EventItem</param>
        public void IgnoreEvent(SQLiteConnection connection, List<Alarm2EventItem> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Ignoring only sets Action, so an ignored event keeps its Status and still
                // appears in QueryMonitor while Open.
                com.CommandText = "UPDATE " + m_csTableName + " SET Action=@Action WHERE Id=@Id";

                foreach (Alarm2EventItem obj in vList)
                {
                    com.Parameters.AddWithValue("@Action", (int)AlertActionType.IgnoreEvent);
                    com.Parameters.AddWithValue("@Id", obj.EventID);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Computer</param>
        public void Delete(SQLiteConnection connection, List<ComputerInfo> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // ObjectID alone is not unique across device kinds, so the Type is matched too.
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE ObjectID=@ObjectID AND Type=@Type";
                foreach (ComputerInfo obj in vList)
                {
                    com.Parameters.AddWithValue("@ObjectID", obj.ComputerID);
                    // The computer overload always binds DeviceType.Computer, so battery events
                    // with the same id are kept.
                    com.Parameters.AddWithValue("@Type", DeviceType.Computer);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Battery</param>
        public void Delete(SQLiteConnection connection, List<BatteryInfo> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE ObjectID=@ObjectID AND Type=@Type";
                foreach (BatteryInfo obj in vList)
                {
                    com.Parameters.AddWithValue("@ObjectID", obj.BatteryID);
                    // The battery overload always binds DeviceType.Battery, so computer events
                    // with the same id are kept.
                    com.Parameters.AddWithValue("@Type", DeviceType.Battery);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of EventID</param>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@Id";
                foreach (int id in vList)
                {
                    com.Parameters.AddWithValue("@Id", id);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete all records before a date
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="targetDate">DateTime</param>
        public void Delete(SQLiteConnection connection, DateTime targetDate)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // The purge removes events logged before the date but keeps Open events of
                // any age.
                com.CommandText = string.Format("DELETE FROM {0} WHERE LogTime < {1} AND Status != {2}", m_csTableName, targetDate.Ticks, (int)AlarmEventStatus.Open);
                com.ExecuteNonQuery();
            }
        }
    }
}
