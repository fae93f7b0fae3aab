/*
 * Keeps one SQLite row per computer and converts between rows and ComputerInfo objects. Schema
 * work (Create, Drop, Upgrade) and the list-based Insert, Update, Delete, ResetRelation and Clean
 * all run on a connection the caller supplies. QueryAll, Query, the single Insert and the single
 * Delete use the inherited m_sqliteDB helper. Writes share GenerateParameter for their values, and
 * reads share ConvertToObject, which reads by position and so depends on NetworkIP, Activation and
 * RegionID being the last three columns. ResetRelation unlinks computers from a group, location or
 * region by setting the matching column to 0.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;

namespace valderen.Dravonix.DB
{
    class ComputerInfoTable : DBTable
    {
        public ComputerInfoTable()
        {
            this.m_csTableName = "ComputerInfo";
        }
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand sqlCmd = connection.CreateCommand())
            {
                // This column order fixes the indices that ConvertToObject reads. The last three
                // columns are also the ones Upgrade appends to older tables, so new and upgraded
                // tables end with the same layout.
                sqlCmd.CommandText = "CREATE TABLE " + this.m_csTableName + " (Id INTEGER PRIMARY KEY, SN NVARCHAR(60), Name NVARCHAR(60), Location INT, GroupID INT, FirstUseDate DATETIME, LastReportTime DATETIME, " +
                                                               "USBDeviceNumber INT, WinAccountName NVARCHAR(30), UserName NVARCHAR(30), ProductName NVARCHAR(30), ECVersion NVARCHAR(30), ECSDKVersion NVARCHAR(30), BIOSVersion NVARCHAR(30), DravonixVersion NVARCHAR(30), " +
                                                               "NetworkIP NVARCHAR(30), Activation INT, RegionID INT)";
                sqlCmd.ExecuteNonQuery();
            }
        }

        public override void Drop(System.Data.SQLite.SQLiteConnection connection)
        {
            using (SQLiteCommand sqlCmd = connection.CreateCommand())
            {
                sqlCmd.CommandText = "DROP Table '" + this.m_csTableName + "'";
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Applies the single schema step for one version number: 2 adds NetworkIP, 4 adds
        /// Activation, 5 adds RegionID, and any other number leaves the table untouched, so each
        /// call adds at most one column. ADD COLUMN appends at the end, so the columns land at
        /// indices 15, 16 and 17 only if the steps run in the order 2, 4, 5. Rows that already
        /// exist hold NULL in each new column.
        /// </summary>
        public override void Upgrade(System.Data.SQLite.SQLiteConnection connection, int version)
        {
            string upgradeSQL = string.Empty;
            switch (version)
            {
                case 2:
                    upgradeSQL = string.Format("ALTER TABLE '{0}' ADD COLUMN NetworkIP NVARCHAR(30)", this.m_csTableName);
                    break;
                case 4:
                    upgradeSQL = string.Format("ALTER TABLE '{0}' ADD COLUMN Activation INT", this.m_csTableName);
                    break;
                case 5:
                    upgradeSQL = string.Format("ALTER TABLE '{0}' ADD COLUMN RegionID INT", this.m_csTableName);
                    break;
            }
            // Skips the database call when this version has no step for this table.
            if (!string.IsNullOrEmpty(upgradeSQL))
            {
                using (SQLiteCommand sqlCmd = connection.CreateCommand())
                {
                    sqlCmd.CommandText = upgradeSQL;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Field&lt;int&gt; throws on a NULL cell, so the three columns that Upgrade adds are
        /// checked first. A row written before those columns existed gets an empty NetworkIP, the
        /// enum's default Activation and RegionID 0.
        /// </summary>
        private ComputerInfo ConvertToObject(DataRow record)
        {
            ComputerInfo info = new ComputerInfo
            {
                ComputerID = (int)record.Field<long>(0),
                ComputerSN = record.Field<string>(1),
                Name = record.Field<string>(2),
                LocationID = record.Field<int>(3),
                GroupID = record.Field<int>(4),
                FirstUseDate = record.Field<DateTime>(5),
                LastReportTime = record.Field<DateTime>(6),
                USBDeviceNumber = record.Field<int>(7),
                WinAccountName = record.Field<string>(8),
                UserName = record.Field<string>(9),
                ProductName = record.Field<string>(10),
                ECVersion = record.Field<string>(11),
                ECSDKVersion = record.Field<string>(12),
                BIOSVersion = record.Field<string>(13),
                DravonixVersion = record.Field<string>(14),
                NetworkIP = CollectUtil.IsColumnNull(record, 15) ? string.Empty : record.Field<string>(15),
                Activation = CollectUtil.IsColumnNull(record, 16) ? default(ComputerActivatePrefer) : (ComputerActivatePrefer)record.Field<int>(16),
                RegionID = CollectUtil.IsColumnNull(record, 17) ? 0 : record.Field<int>(17)
            };

            return info;
        }

        /// <summary>
        /// Returns every computer sorted by Name; an empty table gives an empty list.
        /// </summary>
        public List<ComputerInfo> QueryAll()
        {
            List<ComputerInfo> list = new List<ComputerInfo>();
            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + this.m_csTableName + " ORDER BY Name");

            foreach (DataRow record in m_sqliteDB.GetDataTable(cmd).Rows)
            {
                list.Add(ConvertToObject(record));
            }

            return list;
        }

        /// <summary>
        /// Looks up one computer by serial number, trimming the argument first, so " ABC " finds a
        /// stored "ABC". A null argument throws at Trim. When several rows share the SN, only the
        /// first row returned is used.
        /// </summary>
        public ComputerInfo Query(string computerSN)
        {
            ComputerInfo computerInfo = new ComputerInfo();
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand(string.Format("SELECT * FROM {0} WHERE SN=@SN", m_csTableName)))            
            {
                cmd.Parameters.AddWithValue("@SN", computerSN.Trim());
                DataTable results = m_sqliteDB.GetDataTable(cmd);
                if (results.Rows.Count > 0)
                {
                    computerInfo = ConvertToObject(results.Rows[0]);
                    // Copies the row's Id into the nested LastMonitor so that it refers to the
                    // same computer.
                    computerInfo.LastMonitor.ComputerID = computerInfo.ComputerID;
                }
                else
                {
                    // With no match, the caller gets a blank ComputerInfo whose Name carries this
                    // marker text instead of null.
                    computerInfo.Name = "ComputerSN NotFound.";
                }
            }
            return computerInfo;
        }

        /// <summary>
        /// Writes one computer through m_sqliteDB and uses the caller's ComputerID as the row Id,
        /// so no key is generated here. An Id already in the table makes SQLite reject the insert
        /// with a constraint error.
        /// </summary>
        public void Insert(ComputerInfo computer)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + this.m_csTableName + "( " +
                                                                 "Id, SN, Name, Location, GroupID, FirstUseDate, LastReportTime, " +
                                                                 "USBDeviceNumber, WinAccountName, UserName, ProductName, ECVersion, ECSDKVersion, BIOSVersion, DravonixVersion, " +
                                                                 "NetworkIP, Activation, RegionID) " +
                                                                 " VALUES (@Id, @SN, @Name, @Location, @GroupID, @FirstUseDate, @LastReportTime, " +
                                                                 "@USBDeviceNumber, @WinAccountName, @UserName, @ProductName,  @ECVersion, @ECSDKVersion, @BIOSVersion, @DravonixVersion, " +
                                                                 "@NetworkIP, @Activation, @RegionID)";
                GenerateParameter(cmd, computer, false);
                m_sqliteDB.ExecuteCommand(cmd);
            }            
        }

        /// <summary>
        /// Binds the named values shared by inserts and full updates. With bUpdate true it leaves
        /// out SN and FirstUseDate, which the UPDATE statement doesn't set, so those two keep their
        /// inserted values. Both times are bound as DateTime.Ticks. Strings are cut to the lengths
        /// declared in Create: 60 for SN and Name, 30 for the rest.
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, ComputerInfo computer, bool bUpdate)
        {            
            cmd.Parameters.AddWithValue("@Id", computer.ComputerID);
            if(bUpdate == false)
            {
                cmd.Parameters.AddWithValue("@SN", CollectUtil.LimitLength(computer.ComputerSN, 60));
                cmd.Parameters.AddWithValue("@FirstUseDate", computer.FirstUseDate.Ticks);
            }
            cmd.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(computer.Name, 60));
            cmd.Parameters.AddWithValue("@Location", computer.LocationID);
            cmd.Parameters.AddWithValue("@GroupID", computer.GroupID);                        
            cmd.Parameters.AddWithValue("@LastReportTime", computer.LastReportTime.Ticks);
            cmd.Parameters.AddWithValue("@USBDeviceNumber", computer.USBDeviceNumber);
            cmd.Parameters.AddWithValue("@WinAccountName", CollectUtil.LimitLength(computer.WinAccountName, 30));
            cmd.Parameters.AddWithValue("@UserName", CollectUtil.LimitLength(computer.UserName, 30));
            cmd.Parameters.AddWithValue("@ProductName", CollectUtil.LimitLength(computer.ProductName, 30));
            cmd.Parameters.AddWithValue("@ECVersion", CollectUtil.LimitLength(computer.ECVersion, 30));
            cmd.Parameters.AddWithValue("@ECSDKVersion", CollectUtil.LimitLength(computer.ECSDKVersion, 30));
            cmd.Parameters.AddWithValue("@BIOSVersion", CollectUtil.LimitLength(computer.BIOSVersion, 30));
            cmd.Parameters.AddWithValue("@DravonixVersion", CollectUtil.LimitLength(computer.DravonixVersion, 30));
            cmd.Parameters.AddWithValue("@NetworkIP", CollectUtil.LimitLength(computer.NetworkIP, 30));
            // The enum value is bound as is; ConvertToObject reads the column back as an int and
            // casts it to ComputerActivatePrefer.
            cmd.Parameters.AddWithValue("@Activation", computer.Activation);
            cmd.Parameters.AddWithValue("@RegionID", computer.RegionID);
        }
        /// <summary>
        /// Inserts each list item on the caller's connection with one reused command; as in the
        /// single Insert, each item's ComputerID becomes its row Id.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<ComputerInfo> vComputer)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + this.m_csTableName + "( " +
                                                     "Id, SN, Name, Location, GroupID, FirstUseDate, LastReportTime, " +
                                                     "USBDeviceNumber, WinAccountName, UserName, ProductName, ECVersion, ECSDKVersion, BIOSVersion, DravonixVersion, " +
                                                     "NetworkIP, Activation, RegionID) " +
                                                     " VALUES (@Id, @SN, @Name, @Location, @GroupID, @FirstUseDate, @LastReportTime, " +
                                                     "@USBDeviceNumber, @WinAccountName, @UserName, @ProductName, @ECVersion, @ECSDKVersion, @BIOSVersion, @DravonixVersion, " +
                                                     "@NetworkIP, @Activation, @RegionID)";
                foreach (ComputerInfo info in vComputer)
                {
                    GenerateParameter(cmd, info, false);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Picks one of two statements for each computer: when NeedSave is set, every column except
        /// SN and FirstUseDate is rewritten; otherwise only LastReportTime changes. For example,
        /// with two computers where only the first has NeedSave set, the first gets the full UPDATE
        /// and the second gets only its new LastReportTime.
        /// </summary>
        public void Update(SQLiteConnection connection, List<ComputerInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                string sqlUpdateAll = "UPDATE " + this.m_csTableName + 
                                       " SET Name=@Name, Location=@Location, GroupID=@GroupID, " +
                                       "LastReportTime=@LastReportTime, USBDeviceNumber=@USBDeviceNumber, WinAccountName=@WinAccountName, UserName=@UserName, ProductName=@ProductName, " +
                                       "ECVersion=@ECVersion, ECSDKVersion=@ECSDKVersion, BIOSVersion=@BIOSVersion, DravonixVersion=@DravonixVersion, " +
                                       "NetworkIP=@NetworkIP, Activation=@Activation, RegionID=@RegionID " + 
                                       "WHERE Id=@Id";
                string sqlUpdateLastReportTimeOnly = "UPDATE " + this.m_csTableName + " SET LastReportTime=@LastReportTime WHERE Id=@Id";

                foreach (ComputerInfo computer in vList)
                {
                    if (computer.NeedSave)
                    {
                        cmd.CommandText = sqlUpdateAll;
                        GenerateParameter(cmd, computer, true);
                    }
                    else
                    {
                        cmd.CommandText = sqlUpdateLastReportTimeOnly;
                        cmd.Parameters.AddWithValue("@Id", computer.ComputerID);                    
                        cmd.Parameters.AddWithValue("@LastReportTime", computer.LastReportTime.Ticks); 
                    }
                    cmd.ExecuteNonQuery();
                    // Cleared only after ExecuteNonQuery returns, so a computer whose update
                    // throws keeps NeedSave set.
                    computer.NeedSave = false;
                }
            }
        }


        /// <summary>
        /// Runs one DELETE by Id per list item on the caller's connection.
        /// </summary>
        public void Delete(SQLiteConnection connection, List<ComputerInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@ComputerID";

                foreach (ComputerInfo info in vList)
                {
                    cmd.Parameters.AddWithValue("@ComputerID", info.ComputerID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes a single computer through m_sqliteDB; an Id with no row removes nothing.
        /// </summary>
        public void Delete(ComputerInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@ComputerID";

                cmd.Parameters.AddWithValue("@ComputerID", info.ComputerID);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Unlinks computers from the given groups, locations or regions by setting the matching
        /// column to 0. For example, a Group relation with RelationID 7 moves every computer with
        /// GroupID 7 to GroupID 0. The column is chosen from the first list item's Type alone, so
        /// all items are expected to share that type. An empty list leaves the type at Default, and
        /// the loop runs no statement.
        /// </summary>
        public void ResetRelation(SQLiteConnection connection, List<ComputerRelation> vRelations)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                ComputerRelationType type = ComputerRelationType.Default;
                if(vRelations.Count > 0)
                {
                    type = vRelations[0].Type;
                }

                if(type == ComputerRelationType.Group)
                {
                    cmd.CommandText = "UPDATE " + this.m_csTableName + " SET GroupID=@ResetID WHERE GroupID=@RelationID";
                }
                else if(type == ComputerRelationType.Location)
                {
                    cmd.CommandText = "UPDATE " + this.m_csTableName + " SET Location=@ResetID WHERE Location=@RelationID";
                }
                else if (type == ComputerRelationType.Region)
                {
                    cmd.CommandText = "UPDATE " + this.m_csTableName + " SET RegionID=@ResetID WHERE RegionID=@RelationID";
                }

                foreach (ComputerRelation info in vRelations)
                {
                    cmd.Parameters.AddWithValue("@RelationID", info.RelationID);
                    cmd.Parameters.AddWithValue("@ResetID", 0);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes every row but keeps the table and its columns.
        /// </summary>
        public void Clean(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName;
                cmd.ExecuteNonQuery();
            }
        }

  }
}
