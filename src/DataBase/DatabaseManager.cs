/*
 * Wraps one OLE DB connection to an Access database through the ACE provider and maps rows of the
 * TB_SatInfo table to and from the satellite entity types. A constructor, or LinkDataSource while
 * no connection is recorded, opens the connection, shows the outcome in a message box and records
 * it in the connection flag. Every read goes through the two GetDataTable overloads, which fill a
 * new DataSet and replace the shared adapter each time. The write methods rely on that order: they
 * first select the target rows, change the returned table, then attach a command builder to the
 * adapter of that same select and call Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BackgroundControl.SatTrack.Entities;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;

namespace BackgroundControl.DataBase
{
    /// <summary>
    /// Access数据库管理类型
    /// 包括打开连接，读取存储卫星资料等功能
    /// </summary>
    public class DatabaseManager
    {
        /// <summary>
        /// Shared by every query below and handed out by GetConnection; no member of this class
        /// closes it.
        /// </summary>
        private OleDbConnection dbConnection;//Access数据库连接
        /// <summary>
        /// Holds the adapter of the most recent GetDataTable call; ImportSatellite, DeleteSat and
        /// UpdateInfo call Update on it, so no other query may run between their select and their
        /// Update.
        /// </summary>
        private OleDbDataAdapter adapter;//数据适配器
        
        /// <summary>
        /// True only after Open succeeded; LinkDataSource builds a new connection only while this
        /// is false.
        /// </summary>
        private bool IsConnection;//数据库连接状态

        /// <summary>
        /// 获取选择命令的数据表，更新数据适配器
        /// </summary>
        /// <param name="selectCommand">select查询语句</param>
        /// <returns>数据表</returns>
        private DataTable GetDataTable(string selectCommand)
        {
            // Replacing the shared adapter here is what lets a later Update write back changes to
            // the table this select returns.
            adapter = new OleDbDataAdapter(selectCommand, dbConnection);
            DataSet myDataset = new DataSet();

            adapter.Fill(myDataset);
            // A single select fills exactly one table; Fill leaves the already open connection
            // open.
            return myDataset.Tables[0];
        }

        /// <summary>
        /// 获取按卫星编号查询的数据表，更新数据适配器
        /// </summary>
        /// <param name="selectCommand">带参数的select查询语句</param>
        /// <param name="satID">卫星编号</param>
        /// <returns>数据表</returns>
        private DataTable GetDataTable(string selectCommand, string satID)
        {
            // OLE DB binds parameters by position to the ? markers, so the @SatID name is not
            // matched against the query text; every caller's query has exactly one marker.
            OleDbCommand command = new OleDbCommand(selectCommand, dbConnection);
            // A null ID is sent as an empty string, so it selects only rows whose ID is empty
            // instead of leaving the parameter without a value.
            command.Parameters.AddWithValue("@SatID", satID ?? "");
            adapter = new OleDbDataAdapter(command);
            DataSet myDataset = new DataSet();

            adapter.Fill(myDataset);
            return myDataset.Tables[0];
        }

        /// <summary>
        /// 默认构造函数，默认打开默认数据库
        /// </summary>
        public DatabaseManager()
        {
            dbConnection = null;
            adapter = null;
            IsConnection = false;
            
            string dbPath = "D:\\GIS2009\\Desktop\\Work\\ESRI Competition\\satvisualization\\DBTest\\res\\Satellite.accdb";
            // The path is concatenated unquoted into the Data Source value of an ACE OLE DB 12.0
            // connection string.
            string connectionString = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source ="+ dbPath + "; Persist Security Info = false;";
            dbConnection = new OleDbConnection(connectionString);

            // Only InvalidOperationException and OleDbException are caught; either leaves the flag
            // false and asks the user to connect by hand, while any other exception type escapes
            // the constructor.
            try
            {
                dbConnection.Open();
                IsConnection = true;
                MessageBox.Show("连接成功！\n已连接到数据库："+dbPath);
            }
            catch (System.InvalidOperationException e)
            {
                IsConnection = false;
                MessageBox.Show("连接失败！可能是服务器不存在或者链接已经打开。\n" + e.Message + "\n\n请手动连接。");
            }
            catch (OleDbException e)
            {
                IsConnection = false;
                MessageBox.Show("连接失败！出现数据库错误。\n" + e.Message + "\n\n请手动连接!\r\n");
            }
        }

        /// <summary>
        /// 根据路径打开数据库
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        public DatabaseManager(string dbPath)
        {
            IsConnection = false;
            // Same connection steps as the default constructor but for a caller-given path; on a
            // caught failure the object still exists, unconnected, and LinkDataSource can retry.
            string connectionString = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source =" + dbPath + "; Persist Security Info = false;";
            dbConnection = new OleDbConnection(connectionString);

            try
            {
                dbConnection.Open();
                IsConnection = true;
                MessageBox.Show("连接成功！\n已连接到数据库：" + dbPath);
            }
            catch (System.InvalidOperationException e)
            {
                IsConnection = false;
                MessageBox.Show("连接失败！可能是服务器不存在或者链接已经打开。\n" + e.Message + "\n\n请重新连接。");
            }
            catch (OleDbException e)
            {
                IsConnection = false;
                MessageBox.Show("连接失败！出现数据库错误。\n" + e.Message + "\n\n请重新连接!\r\n");
            }
        }

        /// <summary>
        /// 获取数据库基础连接
        /// </summary>
        public OleDbConnection GetConnection()
	    {
		    // Returns the very connection the queries use, so closing or disposing it affects this
		    // manager as well.
		    return this.dbConnection;
	    }

        /// <summary>
        /// 执行查询命令
        /// </summary>
        /// <param name="QuaryCommand">SQLS语句表达式</param>
        /// <returns>查询结果</returns>
        public DataTable Quary(string QuaryCommand)
        {
            try
            {
                // Fill failures such as OleDbException are not caught and reach the caller; a
                // DataException is rethrown.
                return GetDataTable(QuaryCommand);
            }
            catch(DataException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        public void LinkDataSource(string dbPath)
        {
            // When a connection is already recorded the call does nothing and shows no message, so
            // another path cannot be opened while the flag is true.
            if (!IsConnection)
            {
                string connectionString = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source =" + dbPath + "; Persist Security Info = false;";
                dbConnection = new OleDbConnection(connectionString);

                try
                {
                    dbConnection.Open();
                    IsConnection = true;
                    MessageBox.Show("连接成功！\n已连接到数据库：" + dbPath);
                }
                catch (System.InvalidOperationException e)
                {
                    // The flag stays false on failure, so a later call tries again with a fresh
                    // connection object.
                    MessageBox.Show("连接失败！可能是服务器不存在或者链接已经打开。\n" + e.Message + "\n\n请重新连接。");
                }
                catch (OleDbException e)
                {
                    MessageBox.Show("连接失败！出现数据库错误。\n" + e.Message + "\n\n请重新连接!\r\n");
                }
            }
        }

        /// <summary>
        /// 获取数据库链接状态
        /// </summary>
        public bool GetLinkState()
        {
            return IsConnection;
        }

        /// <summary>
        /// 导入卫星资料到数据库
        /// </summary>
        /// <param name="sat">卫星实体类型</param>
        public void ImportSatellite(satellite sat)
        {
            // This one select both checks for a row with the same ID and yields a table carrying
            // the column schema that NewRow needs.
            DataTable table = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", sat.Info.SatID);
            if (table.Rows.Count > 0)
            {
                throw new DataException("数据库中已经存在ID为："+sat.Info.SatID + "的卫星。");
            }

            try
            {
                DataRow rowSave = table.NewRow();

                // Columns are written by position, so this order must match the column order
                // Select * returns: ID, type, name, nation, launch time, the two TLE lines, then a
                // last column set to the text Unknown.
                rowSave[0] = sat.Info.SatID;
                rowSave[1] = sat.Info.Type;
                rowSave[2] = sat.Info.Name;
                rowSave[3] = sat.Info.Nation;
                rowSave[4] = sat.Info.LanuchTime;
                rowSave[5] = sat.Orbit.tle.Line1;
                rowSave[6] = sat.Orbit.tle.Line2;
                rowSave[7] = "Unknown";

                table.Rows.Add(rowSave);

                // Constructing the builder registers it with the adapter, which then derives the
                // INSERT from the adapter's select; the variable is never read, and Update sends
                // the single Added row.
                OleDbCommandBuilder builder = new OleDbCommandBuilder(adapter);
                this.adapter.Update(table);
            }
            catch (DataException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 从数据库中删除卫星资料
        /// </summary>
        /// <param name="SatID">要删除卫星的ID</param>
        public void DeleteSat(string SatID)
        {
            bool Ifdel = false;
            DataTable RecordTable = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", SatID);
            // Delete only marks a row as Deleted and it stays in Rows until changes are accepted,
            // so Rows.Count and the indexes stay valid during the loop.
            for (int i = 0; i < RecordTable.Rows.Count; ++i)
            {
                // The select already filtered by ID; this text comparison of column 0 decides
                // which returned rows are marked.
                if (RecordTable.Rows[i][0].ToString() == SatID)
                {
                    RecordTable.Rows[i].Delete();
                    Ifdel = true;
                }
            }

            // Update sends one DELETE per marked row; when nothing matched, no statement is sent
            // and the caller gets an exception instead.
            if (Ifdel)
            {
                OleDbCommandBuilder builder = new OleDbCommandBuilder(adapter);
                this.adapter.Update(RecordTable);
            }
            else
            {
                throw new Exception("数据库中不存在编号为：" + SatID + "的卫星");
            }
        }

        /// <summary>
        /// 数据库资料更新
        /// </summary>
        /// <remarks>通过卫星基本信息更新</remarks>
        /// <param name="satInfo">卫星基本信息</param>
        public void UpdateInfo(satInfo satInfo)
        {
            DataTable RecordTable = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", satInfo.SatID);
            if (RecordTable.Rows.Count == 0)//不存在
            {
                throw new Exception("数据库中不存在该卫星。");
            }
            else
            {
                // Only the type, name, nation and launch time columns of the first returned row
                // are overwritten; the ID and TLE columns keep their stored values.
                RecordTable.Rows[0][1] = satInfo.Type;
                RecordTable.Rows[0][2] = satInfo.Name;
                RecordTable.Rows[0][3] = satInfo.Nation;
                RecordTable.Rows[0][4] = satInfo.LanuchTime;

                // As in ImportSatellite, the builder derives the UPDATE from the select just run,
                // so Update writes back only this changed row.
                OleDbCommandBuilder builder = new OleDbCommandBuilder(this.adapter);
                this.adapter.Update(RecordTable);
            }
        }

        /// <summary>
        /// 数据库资料更新，卫星轨道
        /// </summary>
        /// <param name="SatID">卫星编号</param>
        /// <param name="orbit">卫星轨道</param>
        private bool UpdateOrbit(string SatID, satOrbit orbit)
        {
            return true;
        }

        /// <summary>
        /// 数据库资料更新，通过卫星轨迹
        /// </summary>
        /// <param name="SatID">卫星编号</param>
        /// <param name="track">星星轨迹</param>
        private bool UpdateTrack(string SatID, satTrack track)
        {
            return true;
        }

        /// <summary>
        /// 获取卫星资料
        /// </summary>
        /// <remarks>完整数据</remarks>
        /// <param name="SatID">卫星编号</param>
        /// <returns>卫星</returns>
        public satellite GetSatellite(string SatID)
        {
            DataTable RecordTable = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", SatID);
            if (RecordTable.Rows.Count != 0)
            {
                // Columns map by position: 0 is the ID, 2 the name, 3 the nation, 4 the launch
                // time, and 1 an integer cast to satEnum; the third and sixth arguments are not
                // read from the row but set to 0 and the current time.
                satInfo info = new satInfo(RecordTable.Rows[0][0].ToString(),
                                           RecordTable.Rows[0][2].ToString(),
                                           0,
                                           RecordTable.Rows[0][3].ToString(),
                                           Convert.ToDateTime(RecordTable.Rows[0][4]),
                                           DateTime.Now,
                                           (satEnum)Convert.ToInt32(RecordTable.Rows[0][1]));
                // The orbit is built from the two stored TLE lines in columns 5 and 6, with null
                // as the first argument.
                satOrbit orbit = new satOrbit(null, RecordTable.Rows[0][5].ToString(),RecordTable.Rows[0][6].ToString());

                DateTime now = DateTime.Now;
                // The track covers the window from now to now plus constPool.TrackSpan; for
                // example, with a 24-hour span read at 08:00 the window ends at 08:00 the next
                // day.
                DateTime later = now + constPool.TrackSpan;
                Hashtable track = orbit.GetTrackCollection(now,later);
                // All four time arguments are the current time, and the same orbit object is
                // shared by the track and the returned satellite.
                satTrack st = new satTrack(SatID, track, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, orbit);

                return new satellite(info, st, orbit);
            }
            else
                throw new Exception("数据库中不存在ID编号为" + SatID + "的卫星资料");
        }

        /// <summary>
        /// 获取卫星基本信息
        /// </summary>
        /// <param name="SatID">卫星编号</param>
        /// <returns>信息</returns>
        public satInfo GetInfo(string SatID)
        {
            DataTable RecordTable = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", SatID);
            if (RecordTable.Rows.Count != 0)
            {
                // Same column mapping as GetSatellite, but the type is parsed from the column's
                // text, and a missing ID raises DataException rather than a plain Exception.
                return new satInfo(RecordTable.Rows[0][0].ToString(),
                                   RecordTable.Rows[0][2].ToString(),
                                   0,
                                   RecordTable.Rows[0][3].ToString(),
                                   Convert.ToDateTime(RecordTable.Rows[0][4]),
                                   DateTime.Now,
                                   (satEnum)Int32.Parse(RecordTable.Rows[0][1].ToString()));
            }
            else
            {
                throw new DataException("数据库中不存在ID编号为" + SatID + "的卫星信息");
            }
        }

        /// <summary>
        /// 获取卫星轨道信息
        /// </summary>
        /// <param name="SatID">卫星编号</param>
        /// <returns>轨道</returns>
        public satOrbit GetOrbit(string SatID)
        {
            DataTable RecordTable = this.GetDataTable("Select * From TB_SatInfo Where TB_SatInfo.SatID=?", SatID);
            if (RecordTable.Rows.Count != 0)
            {
                // Only the two TLE lines in columns 5 and 6 are read; the info columns of the row
                // are ignored.
                SatTrack.Algorithm.OrbitModel.Core.Tle TLE = new SatTrack.Algorithm.OrbitModel.Core.Tle(null, RecordTable.Rows[0][5].ToString(), RecordTable.Rows[0][6].ToString());
                return new satOrbit(TLE);
            }
            else
            {
                throw new Exception("数据库中不存在ID编号为" + SatID + "的卫星轨道信息");
            }
        }

        /// <summary>
        /// 获取卫星轨迹
        /// </summary>
        /// <param name="SatID">卫星编号</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>轨迹</returns>
        private satTrack GetTrack(string SatID, DateTime startTime, DateTime endTime)
        {
            return new satTrack("",new Hashtable(),DateTime.Now,DateTime.Now,DateTime.Now,DateTime.Now,null);
        }

        /// <summary>
        /// 获取当前系统所存储的卫星列表,通过编号和名称
        /// </summary>
        public Dictionary<string, string> GetSatelliteList()
        {
            // Reads every row of the table; an empty table gives an empty dictionary.
            DataTable table = GetDataTable("Select SatID,SatName From TB_SatInfo");

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < table.Rows.Count; ++i)
            {
                // Keyed by the ID, the table's primary key, and mapped to the name, so satellites
                // that share a name are all listed.
                result.Add(table.Rows[i][0].ToString(), table.Rows[i][1].ToString());
            }

            return result;
        }
    }
}
