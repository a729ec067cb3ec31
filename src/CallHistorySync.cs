/*
 * Backs up and restores the device's call history through a DataTable file, callhistory.dat, in
 * tmpFolder. Export downloads the call SQLite database to a temp file and maps each call row to a
 * callhistory row with a formatted number, a PC date and a call type derived from flags and
 * duration, then serializes the table. Import deserializes that table, renames and converts its
 * columns to the SQLite names and flag values, and downloads the current database. It then
 * inserts, in one transaction, only rows with no exact match, and uploads the file. The flag/type
 * converters only partly invert each other, so a round trip can change values.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Data.SQLite;
using System.Data;
using System.Windows.Forms;

using PriviZo.Windows.Forms;

using PriviZo.Functions.WebBackup;
using PriviZo.SDK.Utility;

namespace PriviZo.Functions.WebBackup
{
    public class CallHistorySync : SyncInterface
    {
        private PriviZo.Mobile.iPhone.iPhoneInterface iphone;
        protected ResourceInterface ndResource;

        private EventHandler<SyncProgressEventArgs> SyncSubProgressEvent;
        private EventHandler<SyncCompletedEventArgs> SyncCompletedEvent;

        /// <summary>
        /// Defaults that the constructor replaces with the paths from iphone.CommonPath.
        /// </summary>
        private string CallHistory_DB = @"/private/var/root/Library/CallHistory/call_history.db";
        private string CallHistory_Folder = @"/private/var/root/Library/CallHistory/";
        private string tmpFolder = string.Empty;

        internal CallHistorySync(PriviZo.Mobile.iPhone.iPhoneInterface iphone, ResourceInterface iResource, string tmpFolder) {
            this.iphone = iphone;
            this.ndResource = iResource;
            this.tmpFolder = tmpFolder;
            // iphone must not be null, because its CommonPath is read here, before Export and
            // Import check for null.
            this.CallHistory_DB = this.iphone.CommonPath.CallHistory_DB;
            this.CallHistory_Folder = this.iphone.CommonPath.CallHistory_Folder;
        }

        #region 通话记录，和SQLite数据库之间的关系转换

        /// <summary>
        /// 将表格数据库中的callhistory表转换为sqlite中的call表
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private int ConvertCallTypeToFlag(int type) {
            // Types 1 and 2 map to flags 5, while 3, 4 and any other value map to 4. The starting
            // value 1 is always replaced by the switch.
            int flag = 1;
            switch (type)
            { 
                case 1: 
                case 2:
                    {
                        flag = 5;
                        break;
                    }
                case 3: 
                case 4:
                default:
                    {
                        flag = 4;
                        break;
                    }
            }

            return flag;
        }

        /// <summary>
        /// 将SQLite数据库call表中的flags转换为通话类型
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private int ConvertFlagToCallType(int flags,long duration) { 
            // flags 5 gives type 1 with a duration and 2 without; flags 4 gives 3 with a duration
            // and 4 without; any other flags value stays type 1. For example, flags 4 with
            // duration 0 gives 4, which maps back to flags 4. But flags 7 with duration 30 gives
            // 1, which comes back as flags 5.
            int calltype = 1;
            if (flags == 5)
            {
                if (duration == 0) {
                    calltype = 2;
                }
                else {
                    calltype = 1;
                }
            }

            if (flags == 4)
            {
                if (duration == 0) {
                    calltype = 4;
                }
                else {
                    calltype = 3;
                }
            }

            return calltype;
        }

        #endregion

        #region SyncInterface 成员

        public event EventHandler<SyncProgressEventArgs> SyncSubProgress
        {
            add
            {
                // Adding and removing handlers is serialized on a lock on this instance; Export
                // and Import invoke the delegate fields without the lock.
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncSubProgressEvent += value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncSubProgressEvent -= value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        public event EventHandler<SyncCompletedEventArgs> SyncCompleted
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncCompletedEvent += value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncCompletedEvent -= value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        public bool Export()
        {
            bool retValue = false;

            // With no device or a disconnected one, nothing runs and no completion event is
            // raised.
            if (this.iphone != null && this.iphone.IsConnected)
            {
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "callhistory");
                SyncCompletedEventArgs ec = new SyncCompletedEventArgs("callhistory");
                string tmpFile = null;

                try
                {
                    e.Text = this.ndResource.Language.GetString("WebBackup.Message.DownloadCallHistoryDB");
                    if (SyncSubProgressEvent != null)
                    {
                        SyncSubProgressEvent.Invoke(this, e);
                    }

                    // 下载数据库文件
                    tmpFile = Path.GetTempFileName();
                    // A failed download returns false with no completion error, and the temp file
                    // is still removed in finally.
                    if (iphone.DownFromPhone(CallHistory_DB, tmpFile, null, null))
                    {
                        // 连接数据库
                        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + tmpFile + ";Version=3"))
                        {
                            conn.Open();

                            // 建立临时数据库
                            DataTable dt = new DataTable("callhistory");
                            dt.Columns.Add("rowid", typeof(Int32)); // ID
                            dt.Columns.Add("phonenumber", typeof(string)); // 电话号码
                            dt.Columns.Add("date", typeof(DateTime)); // 日期
                            dt.Columns.Add("duration", typeof(long)); // 长度
                            dt.Columns.Add("calltype", typeof(int)); // 类型:拨出 3,已接 1,未接 2,拨入 4
                            dt.Columns.Add("contactid", typeof(Int32)); // 联系人ID
                            dt.Columns.Add("contactname", typeof(string)); // 联系人姓名

                            string sql = "select * from [call]";
                            DataTable sqlitedt = Util.ExecuteQuery(conn, sql);

                            // With an empty call table, no file is written and Export returns
                            // false.
                            if (sqlitedt != null && sqlitedt.Rows.Count > 0)
                            {
                                // rowid numbers the exported rows from 1 in query order; the
                                // device's own row ids are not kept.
                                int rowid = 1; // 记录ID值

                                // A first progress event goes out with Step 0 before any row is
                                // processed.
                                e.Cancel = false;
                                e.Total = sqlitedt.Rows.Count;
                                e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportCallhistory"), e.Step, e.Total);
                                if (SyncSubProgressEvent != null)
                                {
                                    SyncSubProgressEvent.Invoke(this, e);
                                }

                                foreach (DataRow sqliteDr in sqlitedt.Rows)
                                {
                                    // Each row gets a formatted address, a date converted by
                                    // GetPcTime from the stored value on a 1970-01-01 08:00 base,
                                    // the duration, a call type from flags (default 1) and
                                    // duration, and an empty contact (id 0, no name).
                                    dt.Rows.Add(new object[] { 
                                       rowid,
                                        Common2.PhoneNumberFormat(Util.GetValue<string>(sqliteDr["address"], string.Empty), true),
                                        Common.GetPcTime(Util.GetValue<long>(sqliteDr["date"], 0), DateTime.Parse("1970-01-01 08:00")),
                                        Util.GetValue<long>(sqliteDr["duration"], 0),
                                        ConvertFlagToCallType(Util.GetValue<int>(sqliteDr["flags"], 1),Util.GetValue<int>(sqliteDr["duration"], 0)),
                                        0,
                                        string.Empty
                                    });

                                    rowid++;

                                    e.Step++;
                                    e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportCallhistory"), e.Step, e.Total);
                                    if (SyncSubProgressEvent != null)
                                    {
                                        SyncSubProgressEvent.Invoke(this, e);
                                    }

                                    // An interrupt stops the loop after the current row has been
                                    // added, and then no file is written.
                                    if (e.Interrupt)
                                    {
                                        break;
                                    }
                                }

                                // 如果没有中断的话，再进行后续的操作...
                                if (e.Interrupt == false)
                                {                               
                                    // 序列化对象
                                    retValue = Common.Serialize<DataTable>(tmpFolder + @"\callhistory.dat", dt);
                                }
                            }

                            // 关闭数据库
                            conn.Close();
                        }
                    }
                }
                catch (Exception e1)
                {
                    ec.LastErr = e1;
                }
                finally
                {
                    // The temp copy is deleted however the export ended.
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }

                if (this.SyncCompletedEvent != null)
                {
                    this.SyncCompletedEvent.Invoke(this, ec);
                }
            }

            return retValue;    
        }

        public bool Import()
        {
            bool retValue = false;

            if (this.iphone != null && this.iphone.IsConnected)
            {
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "callhistory");
                SyncCompletedEventArgs ec = new SyncCompletedEventArgs("callhistory");
                string tmpFile = null;

                try
                {
                    string callhistorydat = tmpFolder + @"\callhistory.dat";

                    // Without callhistory.dat, or with no rows in it, the device database is not
                    // downloaded and Import returns false.
                    if (File.Exists(callhistorydat))
                    {
                        // 将压缩包带过来的数据库文件中的数据转换为SQLite可以识别的数据类型
                        DataTable dt = Common.Deserialize<DataTable>(callhistorydat);
                        
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            e.Cancel = false;
                            e.Total = dt.Rows.Count;
                            e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportCallhistory"), e.Step, e.Total);
                            if (SyncSubProgressEvent != null)
                            {
                                SyncSubProgressEvent.Invoke(this, e);
                            }

                            // 将原数据表结构，转换为sqlite数据库结构
                            dt.Columns["calltype"].ColumnName = "flags";
                            // The renames make the columns match the SQLite call table, so the
                            // duplicate filter and the insert use the same names. Until the loop
                            // below runs, flags still holds call types.
                            dt.Columns["phonenumber"].ColumnName = "address";

                            foreach (DataRow row in dt.Rows)
                            {
                                // Call types become flags in place: type 2 becomes 5 and type 3
                                // becomes 4. A missing value defaults to 4, which also maps to 4.
                                row["flags"] = ConvertCallTypeToFlag(Util.GetValue<int>(row["flags"], 4));
                            }

                            // 下载iPhone端的Sqlite数据库文件到本地        
                            tmpFile = Path.GetTempFileName();
                            if (iphone.DownFromPhone(CallHistory_DB, tmpFile, null, null))
                            {                                
                                // 建立连接
                                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + tmpFile + ";Version=3"))
                                {
                                    conn.Open();
                                    // All inserts share one transaction, so an interrupt rolls
                                    // them back together before anything is uploaded.
                                    SQLiteTransaction transaction = conn.BeginTransaction();

                                    // 首先，将数据库的当前配置读取到临时数据表中
                                    // 查询全文件
                                    string sql = @"select address,date,duration,flags from [call]";

                                    string messageCode = string.Empty;
                                    // Existing rows are read once, before the loop. Rows inserted
                                    // below are not in dt1, so two identical rows in the file are
                                    // both inserted, and if the query returns null every row is
                                    // inserted.
                                    DataTable dt1 = SQLiteClass.ExecuteSQL(sql, conn, ref messageCode);

                                    // 循环比较，确认待插入数据的合法性
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        // 进度状态量增加1
                                        e.Step++;
                                        e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportCallhistory"), e.Step, e.Total);
                                        if (SyncSubProgressEvent != null)
                                        {
                                            SyncSubProgressEvent.Invoke(this, e);
                                        }

                                        if (e.Interrupt)
                                        {
                                            break;
                                        }
                                        else if (!e.Cancel)
                                        {
                                            // The filter matches a device row on all four fields.
                                            // Single quotes in the address are doubled for the
                                            // DataTable expression, so 12'34 becomes '12''34'. The
                                            // date is converted back with GetPhoneTime on the same
                                            // 1970-01-01 08:00 base that Export uses, and a
                                            // missing date defaults to DateTime.Now.
                                            string filter = string.Format("address='{0}' and date={1} and duration={2} and flags={3}",
                                                Common.DBConvertTo<string>(row["address"], string.Empty).Replace("'", "''"),
                                                Common.GetPhoneTime(Common.DBConvertTo<DateTime>(row["date"], DateTime.Now), DateTime.Parse("1970-01-01 08:00")),
                                                Util.ReplaceSQL(Common.DBConvertTo<string>(row["duration"], string.Empty)),
                                                Common.DBConvertTo<int>(row["flags"], 4)
                                            );

                                            // 判断
                                            if (dt1 == null || dt1.Select(filter).Length <= 0)
                                            {
                                                // 写入数据库
                                                using (SQLiteCommand insertCommand = new SQLiteCommand("Insert Into [call](address,date,duration,flags,id) Values(@address,@date,@duration,@flags,@id);", conn, transaction))
                                                {
                                                    // Values are bound as parameters. The id column
                                                    // receives contactid, which Export always writes as
                                                    // 0.
                                                    insertCommand.Parameters.AddWithValue("@address", Util.GetValue<string>(row["address"], string.Empty));
                                                    insertCommand.Parameters.AddWithValue("@date", Common.GetPhoneTime(Util.GetValue<DateTime>(row["date"], DateTime.Now), DateTime.Parse("1970-01-01 08:00")));
                                                    insertCommand.Parameters.AddWithValue("@duration", Util.GetValue<long>(row["duration"], 0));
                                                    insertCommand.Parameters.AddWithValue("@flags", Util.GetValue<int>(row["flags"], 4));  // 拨出
                                                    insertCommand.Parameters.AddWithValue("@id", Util.GetValue<long>(row["contactid"], 0));
                                                    insertCommand.ExecuteNonQuery();
                                                }
                                            }
                                        }                                        
                                    }

                                    // After an interrupt the transaction is rolled back, the
                                    // connection is closed and the upload below is skipped.
                                    if (e.Interrupt == false)
                                    {
                                        // 提交事务
                                        transaction.Commit();
                                    }
                                    else {
                                        // 取消事务
                                        transaction.Rollback();
                                    }

                                    // 关闭连接
                                    conn.Close();
                                }

                                // 如果中断，取消上传，否则重新上传数据
                                if (e.Interrupt == false)
                                {
                                    // 上传iPhone端的数据库文件
                                    e.Text = this.ndResource.Language.GetString("WebBackup.Message.UploadCallHistoryDB");
                                    if (SyncSubProgressEvent != null)
                                    {
                                        SyncSubProgressEvent.Invoke(this, e);
                                    }

                                    // Import returns true only when this upload succeeds.
                                    if (iphone.CopyToPhone(tmpFile, CallHistory_DB, null, null))
                                    {
                                        retValue = true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    ec.LastErr = e1;
                }
                finally
                {
                    // The temp copy is deleted however the import ended, a failed download
                    // included.
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }

                // Raised after the temp file is removed, whether the run succeeded, failed or was
                // interrupted.
                if (this.SyncCompletedEvent != null)
                {
                    this.SyncCompletedEvent.Invoke(this, ec);
                }
            }

            return retValue;
        }
        #endregion
    }
}
