/*
 * Backs up an iPhone's SMS database into a serialized table and later merges that table back into
 * the device. Export downloads the device's sms.db to a temp file and reads its messages, folding
 * one group send to several numbers into a single row with comma-joined numbers. It then adds
 * conversation hashes and writes tmpFolder\sms.dat. Import reads that same file, so an earlier
 * Export must have produced it; it inserts rows not already on the device into a fresh download of
 * sms.db, renumbers message ROWIDs by date, rebuilds msg_group and group_member, and uploads the
 * result. Both passes report through SyncSubProgress with one shared argument whose Interrupt flag
 * a subscriber sets to stop, and both end with SyncCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PriviZo.SDK.Utility;
using PriviZo.Mobile.iPhone;
using System.Data.SQLite;
using System.Data;
using System.IO;
namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// 执行iphonesms同步备份、
    /// 这个类主要供OneClickSync使用
    /// </summary>
    public class SMSSync : PriviZo.Functions.WebBackup.SyncInterface
    {
        /// <summary>
        /// Device link used for downloads, uploads and the connection check; its VersionNumber also
        /// picks the database path, the inserted columns and the SQL used throughout.
        /// </summary>
        private PriviZo.Mobile.iPhone.iPhoneInterface iphone;
        /// <summary>
        /// Supplies the localized progress texts through Language.GetString.
        /// </summary>
        protected PriviZo.Windows.Forms.ResourceInterface ndResource;

        /// <summary>
        /// Device path of the SMS database, rewritten by the constructor for newer devices; Export
        /// and Import both download it, and Import uploads back over it.
        /// </summary>
        private System.String SMS_DB = "/private/var/root/Library/SMS/sms.db";
        private System.String SMS_Folder = "/private/var/root/Library/SMS/";

        /// <summary>
        /// Raised many times with one shared SyncProgressEventArgs; each pass reads its Interrupt
        /// flag (and in Import also Cancel) right after raising it, so a handler stops the work by
        /// setting those.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> SyncSubProgress;
        /// <summary>
        /// Raised once at the end of Export or Import whenever the device was connected, with
        /// LastErr holding any exception that was caught.
        /// </summary>
        public event EventHandler<SyncCompletedEventArgs> SyncCompleted;

        /// <summary>
        /// Folder holding sms.dat, the file Export writes and Import reads.
        /// </summary>
        private System.String tmpFolder = String.Empty;
        /// <summary>
        /// Formatted phone number mapped to a conversation hash; filled by InitHash and read by
        /// RecountSms when it creates plain conversations.
        /// </summary>
        private Dictionary<String, Int64> m_dicHash = new Dictionary<String, Int64>();

        /// <summary>
        /// Paths start under root; when VersionNumber is 113 or more both move under mobile, so
        /// /private/var/root/Library/SMS/sms.db becomes /private/var/mobile/Library/SMS/sms.db.
        /// </summary>
        internal SMSSync(PriviZo.Mobile.iPhone.iPhoneInterface iphone, PriviZo.Windows.Forms.ResourceInterface iResource, String tmpFolder)
        {
            this.iphone = iphone;
            this.ndResource = iResource;
            this.tmpFolder = tmpFolder;

            if (iphone.VersionNumber >= 113)//4.0
            {
                this.SMS_DB = this.SMS_DB.Replace("root", "mobile");
                this.SMS_Folder = this.SMS_Folder.Replace("root", "mobile");
            }
        }

        /// <summary>
        /// Maps a device flags value to the status kept in the backup: 0 stays 0, 2 gives 1, 33
        /// gives -1, and 1 or any other value gives 33 (bit 1 plus bit 32). Import maps it back
        /// with ConvertSmsStatusByType.
        /// </summary>
        int ConvertSmsStatusByFlag(int Status)
        {
            int type = 0;
            switch (Status)
            {
                case 0:
                    type = 0;
                    break;
                case 2:
                    type |= 1;
                    break;
                case 33:
                    type |= -1;
                    break;
                case 1:
                default:
                    type |= 1;
                    type |= 32;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Maps a backup status back to a device flags value: -1 gives 33, any value with bit 32
        /// gives 3, otherwise bit 1 gives 2 and the rest give 0. The last test covers every
        /// remaining value, so the result is always 33, 3, 2 or 0. Round trip: device 2 exports as
        /// 1 and comes back as 2; device 1 exports as 33 and comes back as 3.
        /// </summary>
        int ConvertSmsStatusByType(int Status)
        {
            Int32 Flags = -1;
            if (Status == -1)
            { Flags = 33; }
            else if ((Status & 32) == 32)
            { Flags = 3; }
            else if ((Status & 1) == 1)
            { Flags = 2; }
            else if ((Status & 1) != 1)
            { Flags = 0; }
            return Flags;
        }

        /// <summary>
        /// 由于改变sms方式去处理mms数据，所以对mms有可能android端的address处理
        /// 这里修补数据:address从recipients解析
        /// </summary>
        private Boolean UpgradeMmsAddress(SQLiteConnection smsConn)
        {
            // Fills a null address from the recipients blob for every message that has one,
            // working on the connection it is given. Export calls it on its downloaded copy and
            // ignores the result.
            String sql = String.Empty;
            String err = String.Empty;
            System.Data.DataTable dt = null;

            SQLiteTransaction tr = null;
            try
            {
                // All address updates share one transaction; any exception rolls them back and the
                // method returns false.
                tr = smsConn.BeginTransaction();

                //防止address为空的情况！
                sql = "select ROWID,recipients from [message] where address is null and recipients is not null";
                dt = SQLiteClass.ExecuteSQL(sql, smsConn, ref err);
                if (null != dt)
                {
                    sql = "update [message] set address=@address where ROWID={0};";
                    foreach (DataRow row in dt.Rows)
                    {
                        String rowid = Common.DBConvertTo<String>(row["ROWID"], "");
                        // The blob is decoded as UTF-8, and the address is the text between the
                        // first <string> and the first </string> in it.
                        String recipientstr = Encoding.UTF8.GetString(Common.DBConvertTo<Byte[]>(row["recipients"], null));

                        // When a tag is missing, IndexOf returns -1 and the length turns zero or
                        // negative, so the row is skipped. Example: for
                        // <array><string>5550100</string></array>, start is 7, last is 22, length
                        // is 22-7-8 = 7 and the address is 5550100.
                        Int32 start = recipientstr.IndexOf("<string>");
                        Int32 last = recipientstr.IndexOf("</string>");
                        Int32 length = last - start - "<string>".Length;
                        if (length > 0)
                        {
                            String recipients = recipientstr.Substring(start + "<string>".Length, length);
                            // The ROWID comes from the query and is formatted into the SQL, while
                            // the address goes in as a parameter.
                            SQLiteClass.ExecuteNoneQuery(String.Format(sql, rowid), smsConn, new SQLiteParameter[] { new SQLiteParameter("@address", recipients) }, tr, ref err);
                        }
                    }
                }

                tr.Commit();
                return true;
            }
            catch
            {
                if (null != tr)
                    tr.Rollback();

                return false;
            }

        }

        /// <summary>
        /// On VersionNumber 300 or more, adds a hash column to the export table and fills it from
        /// existing conversations whose msg_group type is not 1 and whose hash is set, matching
        /// rows by formatted phonenumber; unmatched rows get 0. When that query returns no rows the
        /// column is not added. Any exception is swallowed and leaves the table as it stands at
        /// that moment.
        /// </summary>
        void AddHashToTable(DataTable table, SQLiteConnection conn)
        {
            try
            {
                if (iphone.VersionNumber >= 300)//5.0
                {
                    String err = string.Empty;
                    String sql = "Select [msg_group].hash, [group_member].address From [msg_group] Left Join [group_member] On [msg_group].ROWID = [group_member].group_id where [msg_group].type != 1 AND [msg_group].hash is not null ";
                    DataTable dt = SQLiteClass.ExecuteSQL(sql, conn, ref err);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        Dictionary<String, Int64> dic = new Dictionary<String, Int64>();
                        foreach (DataRow row in dt.Rows)
                        {
                            Int64 hash = Common.DBConvertTo<Int64>(row["hash"], 0);
                            String adrs = Common.DBConvertTo<String>(row["address"], string.Empty);
                            adrs = Common2.PhoneNumberFormat(adrs, true);
                            // Zero hashes and empty addresses are dropped; for an address found in
                            // several conversations the first row returned wins.
                            if (hash != 0 && !string.IsNullOrEmpty(adrs) && !dic.ContainsKey(adrs))
                            {
                                dic.Add(adrs, hash);
                            }
                        }

                        table.Columns.Add("hash", typeof(Int64));
                        foreach (DataRow row in table.Rows)
                        {
                            String tel = Common.DBConvertTo<String>(row["phonenumber"], string.Empty);
                            tel = Common2.PhoneNumberFormat(tel, true);
                            if (dic.ContainsKey(tel))
                            {
                                row["hash"] = dic[tel];
                            }
                            else
                            {
                                row["hash"] = 0;
                            }
                        }
                    }
                }
            }
            catch
            {
                //nothing to do
            }
        }

        /// <summary>
        /// Returns true only when sms.dat was written, which needs a connected device, a successful
        /// download, at least one message row and no interrupt; Common.Serialize's result then
        /// decides it.
        /// </summary>
        public Boolean Export()
        {
            Boolean bResult = false;
            // With no device or a disconnected one nothing runs, no event is raised and false is
            // returned.
            if (null != this.iphone && this.iphone.IsConnected)
            {
                SyncProgressEventArgs br = new SyncProgressEventArgs(0, 0, "sms");
                SyncCompletedEventArgs ed = new SyncCompletedEventArgs("sms");
                String sqlFile = null;
                SQLiteConnection smsConn = null;

                try
                {

                    // The first report announces the download while Step and Total are still 0.
                    br.Text = this.ndResource.Language.GetString("iPhoneSyncGuide.Message.DownloadSmsDB");
                    if (null != this.SyncSubProgress)
                    { this.SyncSubProgress(this, br); }

                    // The temp name exists before the download so the finally block can delete the
                    // file whatever happens.
                    sqlFile = System.IO.Path.GetTempFileName();
                    if (this.iphone.DownFromPhone(SMS_DB, sqlFile, null, null))
                    {
                        smsConn = new SQLiteConnection("Data Source=" + sqlFile + ";Version=3");
                        smsConn.Open();

                        // Only rowid, phonenumber, date, text and flags are filled below, plus
                        // hash from AddHashToTable; the contact and folder columns stay empty.
                        System.Data.DataTable dt = new System.Data.DataTable("sms");
                        dt.Columns.Add("rowid", typeof(System.Int32));
                        dt.Columns.Add("phonenumber", typeof(System.String));
                        dt.Columns.Add("date", typeof(System.DateTime));
                        dt.Columns.Add("text", typeof(System.String));
                        dt.Columns.Add("flags", typeof(System.Int32));
                        dt.Columns.Add("contactid", typeof(System.Int32));
                        dt.Columns.Add("contactname", typeof(System.String));
                        dt.Columns.Add("folderid", typeof(System.Int32));
                        dt.Columns.Add("folderfullpath", typeof(System.String));

                        String sql = String.Empty;
                        //处理群发短信
                        String err = String.Empty;
                        // Whether msg_group and msg_pieces exist in sqlite_master decides which
                        // query runs and whether MMS addresses are filled in first.
                        Boolean hasGroupTable = SQLiteClass.CheckHasData("SELECT tbl_name FROM [sqlite_master] WHERE type = 'table' AND tbl_name = 'msg_group' ;", smsConn, ref err);
                        Boolean mmsPiece = SQLiteClass.CheckHasData("SELECT tbl_name FROM [sqlite_master] WHERE type = 'table' AND tbl_name = 'msg_pieces' ;", smsConn, ref err);
                        if (hasGroupTable)
                        {
                            // Joins each non-empty message with its group; isSendGroupMsg is 1
                            // when the group's type is 1. Ordering puts every other message first,
                            // then group sends sorted by group_id and text, so one send to several
                            // numbers lands in consecutive rows the loop can fold.
                            sql = @" SELECT 
                                          CASE WHEN z.type = 1 THEN 1 ELSE 0 END AS isSendGroupMsg , 
                                          x.* 
                                        FROM 
                                          [message] x                                          
                                          LEFT JOIN [msg_group] z 
                                          ON 
                                            x.group_id = z.Rowid 
                                        WHERE ifnull(x.text,'')<>''  
                                        ORDER BY 
                                          isSendGroupMsg,x.group_id,x.text ASC ;";
                        }
                        else
                        {
                            // Without msg_group every message counts as a plain one, and this
                            // query does not skip empty texts.
                            sql = " Select *,0 as isSendGroupMsg,0 as group_id from [message] ORDER BY isSendGroupMsg,text ASC ";
                        }

                        if (mmsPiece)
                        {
                            // Runs before the main query so the addresses it fills from recipients
                            // are already in the rows that query reads.
                            UpgradeMmsAddress(smsConn);
                            
                        }

                        // A null result or no rows skips the export, so bResult stays false and no
                        // sms.dat is written.
                        DataTable mydt = SQLiteClass.ExecuteSQL(sql, smsConn, ref err);
                        
                        if (null != mydt && mydt.Rows.Count > 0)
                        {
                            // id numbers export rows from 1 in the order they are written; device
                            // ROWIDs are not kept.
                            Int32 id = 1;
                            String msg = this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportSMS");
                            br.Cancel = false;
                            br.Total = mydt.Rows.Count;
                            br.Text = String.Format(msg, br.Step, br.Total);
                            if (null != this.SyncSubProgress)
                            { this.SyncSubProgress(this, br); }

                            // Fold state for group sends: preTel collects the numbers of the
                            // current run, while flag, preDate and preText hold the run's latest
                            // row and are written out when a row with another group or text
                            // arrives. preGroupId 0 means no run has started yet.
                            Boolean isGroup = true;
                            Int32 preGroupId = 0;
                            Int32 flag = 1;
                            String preTel = String.Empty;
                            String preText = String.Empty;
                            DateTime preDate = System.DateTime.Now;
                            foreach (DataRow row in mydt.Rows)
                            {
                                DataRow datarow = dt.NewRow();
                                // isSendGroupMsg picks the branch: group-send rows are folded,
                                // every other row becomes one export row.
                                isGroup = Common.DBConvertTo<Boolean>(row["isSendGroupMsg"], false);
                                Int32 groupid = Common.DBConvertTo<Int32>(row["group_id"], 0);
                                // Flags are kept in the converted form of ConvertSmsStatusByFlag,
                                // not as the device value.
                                Int32 curFlag = ConvertSmsStatusByFlag(Common.DBConvertTo<Int32>(row["flags"], 0));
                                String curContent = Common.DBConvertTo<String>(row["text"], string.Empty);
                                String curTel = Common.DBConvertTo<String>(row["address"], string.Empty);
                                // The device date is turned into a DateTime by Common.GetPcTime
                                // with 1970-01-01 08:00 as base; Import turns it back with
                                // Common.GetPhoneTime and the same base.
                                DateTime currDate = Common.GetPcTime(Common.DBConvertTo<Int64>(row["date"], 0), DateTime.Parse("1970-01-01 08:00"));
                                if (isGroup)
                                {
                                    // A row continues the run when it shares group and text with
                                    // the previous one, or when it is the first group row.
                                    // Example: (5, hi, A), (5, hi, B), (7, yo, C) writes one row
                                    // A,B with text hi when C arrives, and leaves C pending for
                                    // the flush after the loop.
                                    if ((preGroupId == groupid && curContent == preText) || preGroupId == 0)
                                    {
                                        // Numbers of one send are joined with commas, e.g. A then
                                        // B gives A,B.
                                        preTel = preTel + (preTel.Length > 0 ? "," : "") + curTel;
                                        preGroupId = groupid;
                                    }
                                    else
                                    {
                                        datarow["rowid"] = id;
                                        datarow["phonenumber"] = preTel;
                                        datarow["flags"] = flag;
                                        datarow["date"] = preDate;
                                        datarow["text"] = preText;

                                        dt.Rows.Add(datarow);

                                        preGroupId = groupid;
                                        preTel = curTel;
                                        ++id;
                                    }
                                    // Updated after every group row, so a folded row carries the
                                    // flag and date of the last message in its run.
                                    flag = curFlag;
                                    preDate = currDate;
                                    preText = curContent;
                                }
                                else
                                {
                                    datarow["rowid"] = id;
                                    datarow["phonenumber"] = curTel;
                                    datarow["flags"] = curFlag;
                                    datarow["date"] = currDate;
                                    datarow["text"] = curContent;

                                    dt.Rows.Add(datarow);

                                    ++id;
                                }

                                // Step counts source rows, so it reaches Total even though folding
                                // writes fewer export rows.
                                br.Step += 1;
                                br.Text = String.Format(msg, br.Step, br.Total);
                                if (null != this.SyncSubProgress)
                                { this.SyncSubProgress(this, br); }

                                // An interrupt stops reading; the pending run is still flushed
                                // below, but nothing is serialized.
                                if (br.Interrupt)
                                { break; }
                            }

                            // preTel is only set by group rows, so this writes the last run of
                            // group sends; with no group rows it is empty and nothing is added.
                            if (preTel.Length > 0)
                            {

                                DataRow mydr = dt.NewRow();
                                mydr["rowid"] = id;
                                mydr["phonenumber"] = preTel;
                                mydr["flags"] = flag;
                                mydr["date"] = preDate;
                                mydr["text"] = preText;

                                dt.Rows.Add(mydr);
                            }

                            // Runs even after an interrupt, though the table is then not saved.
                            AddHashToTable(dt, smsConn);

                            if (!br.Interrupt)
                            {
                                // Import reads the file back from this same path.
                                bResult = Common.Serialize(tmpFolder + @"\sms.dat", dt);
                            }
                        }

                        smsConn.Close();
                    }
                }
                catch (Exception Err)
                { ed.LastErr = Err; }
                finally
                {
                    // The connection is released and the downloaded copy deleted after use, an
                    // exception included; if the download failed, only the empty temp file is
                    // removed.
                    if (null != smsConn)
                    { smsConn.Dispose(); }
                    if (File.Exists(sqlFile))
                    { File.Delete(sqlFile); }
                }

                // Raised after cleanup, also when an exception was stored in LastErr.
                if (null != this.SyncCompleted)
                { this.SyncCompleted(this, ed); }
            }

            return bResult;
        }

        /// <summary>
        /// Returns true only after the merged database was copied to the device; a missing or empty
        /// sms.dat, a failed download, an interrupt, a lost connection or an exception leaves it
        /// false. Exceptions are passed on through LastErr in the SyncCompleted argument.
        /// </summary>
        public Boolean Import()
        {
            Boolean bResult = false;

            if (null != this.iphone && this.iphone.IsConnected)
            {
                SyncProgressEventArgs br = new SyncProgressEventArgs(0, 0, "sms");
                SyncCompletedEventArgs ed = new SyncCompletedEventArgs("sms");
                String tmpFile = null;
                try
                {
                    String path = tmpFolder + @"\sms.dat";
                    // Without sms.dat nothing is imported, false is returned and SyncCompleted is
                    // still raised.
                    if (File.Exists(path))
                    {
                        // The table comes from Export, so its flags hold ConvertSmsStatusByFlag
                        // values until the loop below maps them back.
                        System.Data.DataTable mydt = Common.Deserialize<DataTable>(path);
                        if (null != mydt && mydt.Rows.Count > 0)
                        {
                            br.Cancel = false;
                            br.Total = mydt.Rows.Count;
                            br.Text = String.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportSMS"), br.Step, br.Total);
                            if (null != this.SyncSubProgress)
                            { this.SyncSubProgress(this, br); }

                            foreach (DataRow dr in mydt.Rows)
                            {
                                // Every row is converted first, so the newest-first pass and the
                                // duplicate check both work on device flag values.
                                dr["flags"] = ConvertSmsStatusByType(Util.GetValue<Int32>(dr["flags"], 0));
                            }

                            String lastTel = string.Empty;
                            int lastFlag = 2;
                            // This pass walks each number newest first. The newest row's flag is
                            // remembered, and older rows with flag 0 are turned into 2 unless that
                            // newest row is itself 0. lastFlag changes only when the number
                            // changes. Example for one number, newest to oldest, flags 2,0,0: the
                            // result is 2,2,2. With 0,0,2 the rows are left as they are.
                            foreach (DataRow dr in mydt.Select("", " phonenumber ASC,date DESC "))
                            {
                                String tel = Util.GetValue<String>(dr["phonenumber"], String.Empty);
                                int msgFlag = Util.GetValue<int>(dr["flags"], 2);

                                if (lastTel != tel)
                                {
                                    lastTel = tel;
                                    lastFlag = Util.GetValue<int>(dr["flags"], 2);
                                }
                                else
                                {
                                    if (msgFlag == 0 && lastFlag != 0)
                                    {
                                        dr["flags"] = 2;
                                    }
                                }
                            }

                            //下载短信数据库
                            tmpFile = System.IO.Path.GetTempFileName();
                            if (null != this.iphone && this.iphone.IsConnected)
                            {
                                if (this.iphone.DownFromPhone(SMS_DB, tmpFile, null, null))
                                {
                                    // A fresh copy of the device database; backup rows are merged
                                    // into it and it is uploaded only at the end.
                                    SQLiteConnection smsConn = new SQLiteConnection("Data Source=" + tmpFile + ";Version=3");

                                    try
                                    {
                                        smsConn.Open();

                                        //注册read函数
                                        SQLiteFunction.RegisterFunction(typeof(Read));

                                        // Renamed so the backup column matches the message column
                                        // it is inserted into through fields.
                                        mydt.Columns["phonenumber"].ColumnName = "address";
                                        // fields lists the message columns written on insert and
                                        // grows with VersionNumber below. Columns the backup table
                                        // was not built with go through SQLiteOperator.CheckField
                                        // with a value and a type, e.g. country gets cn and read
                                        // gets 1 on VersionNumber 300 or more.
                                        String fields = "address,date,text,flags,replace,svc_center";

                                        SQLiteOperator.CheckField(0, mydt, "replace", typeof(Int64));

                                        if (this.iphone.VersionNumber >= 113)//4.0
                                        {
                                            fields += ",group_id,association_id,height,UIFlags,version";
                                            SQLiteOperator.CheckField(0, mydt, "association_id", typeof(Int64));
                                            SQLiteOperator.CheckField(0, mydt, "height", typeof(Int64));
                                            SQLiteOperator.CheckField(0, mydt, "UIFlags", typeof(Int64));
                                            SQLiteOperator.CheckField(0, mydt, "version", typeof(Int64));
                                        }

                                        if (this.iphone.VersionNumber >= 300)//5.0
                                        {
                                            fields += ",subject,country,headers,recipients,read";
                                            SQLiteOperator.CheckField("cn", mydt, "country", typeof(String));
                                            SQLiteOperator.CheckField(1, mydt, "read", typeof(Int64));
                                        }

                                        // Built once and reused for every insert, with the same
                                        // base date Export used.
                                        InsertParameter ip = new InsertParameter(fields, "[message]", mydt.Columns, DateTime.Parse("1970-01-01 08:00"));

                                        String sql = "select address,date,text,flags from [message]";
                                        String err = String.Empty;
                                        // Snapshot of the device's existing messages, read once
                                        // before any insert and used only for the duplicate check;
                                        // rows inserted in this pass are not added to it.
                                        DataTable myDt_repeatCheck = SQLiteClass.ExecuteSQL(sql, smsConn, ref err);

                                        String cmdStr = String.Empty;
                                        // One transaction holds every insert of this pass.
                                        SQLiteTransaction tr = smsConn.BeginTransaction();
                                        try
                                        {
                                            // Rows go in by ascending date. Interrupt ends the
                                            // loop, yet the rows inserted so far are committed
                                            // into the temp copy, which is then not uploaded;
                                            // Cancel skips every remaining row while progress
                                            // keeps counting.
                                            foreach (DataRow dr in mydt.Select("", "date ASC"))
                                            {
                                                br.Step += 1;
                                                br.Text = String.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportSMS"), br.Step, br.Total);
                                                if (null != this.SyncSubProgress)
                                                { this.SyncSubProgress(this, br); }

                                                if (br.Interrupt)
                                                { break; }

                                                if (br.Cancel)
                                                {
                                                    continue;
                                                }

                                                // A row counts as a duplicate only when address,
                                                // device time, text and flags all match an existing
                                                // row. The address and text go through
                                                // Util.ReplaceSQL because they sit inside quotes in a
                                                // DataTable filter expression.
                                                cmdStr = String.Format("address='{0}' and date={1} and text='{2}' and flags={3}",
                                                    Util.ReplaceSQL(Common.DBConvertTo<String>(dr["address"], string.Empty)),
                                                    Common.GetPhoneTime(Common.DBConvertTo<DateTime>(dr["date"], DateTime.Now), DateTime.Parse("1970-01-01 08:00")),//date
                                                    Util.ReplaceSQL(Common.DBConvertTo<String>(dr["text"], string.Empty)),
                                                    Common.DBConvertTo<Int32>(dr["flags"], 2));
                                                Int32 flags = Convert.ToInt32(dr["flags"]);
                                                if (-1 == flags)
                                                {
                                                    continue;
                                                }

                                                // The filter runs against the snapshot with
                                                // DataTable.Select; any match means the message is
                                                // already on the device.
                                                if ((null != myDt_repeatCheck && myDt_repeatCheck.Select(cmdStr, "").Length > 0))
                                                {
                                                    continue;
                                                }

                                                // Rows with a null or empty address are skipped. The
                                                // address is formatted only here, after the
                                                // duplicate check compared the backup's own form.
                                                if (!(dr["address"] is DBNull) && !String.IsNullOrEmpty(dr["address"].ToString()))
                                                {
                                                    dr["address"] = Common2.PhoneNumberFormat(dr["address"].ToString(), true);
                                                    // The insert takes the values of the columns named
                                                    // in fields from this row.
                                                    SQLiteOperator.InsertExecuteNonQuery(ip, mydt.Columns, dr, smsConn, tr);
                                                }



                                            }
                                            // Every insert shares one transaction. An exception
                                            // rolls back all of them and is passed on, so nothing is
                                            // renumbered or uploaded and the error is reported.
                                            tr.Commit();
                                        }
                                        catch
                                        {
                                            if (null != tr)
                                                tr.Rollback();
                                            throw;
                                        }

                                        // Renumbering and rebuilding work on committed rows, so
                                        // they follow the commit; both are skipped after an
                                        // interrupt.
                                        if (!br.Interrupt)
                                        {

                                            br.Text = this.ndResource.Language.GetString("iPhoneSyncGuide.Message.RecountSmsDb");
                                            if (null != this.SyncSubProgress)
                                            { this.SyncSubProgress(this, br); }

                                            // Must come before RecountSms, which reads the new
                                            // ROWIDs and stores them in msg_group and in each
                                            // message's group_id.
                                            UpdateMessageIDbyDate(smsConn);

                                            RecountSms(smsConn);
                                        }

                                        smsConn.Close();

                                    }
                                    finally
                                    {
                                        if (null != smsConn)
                                        { smsConn.Dispose(); }
                                    }

                                    // The database is uploaded only when the import was not
                                    // interrupted and the device is still connected. The temp copy
                                    // is deleted either way, at the end.
                                    if (!br.Interrupt)
                                    {
                                        // If the device went away during the work nothing is
                                        // uploaded and the result stays false.
                                        if (null != this.iphone && this.iphone.IsConnected)
                                        {
                                            br.Text = this.ndResource.Language.GetString("WebBackup.Message.UploadSmsDB");
                                            if (null != this.SyncSubProgress)
                                            { this.SyncSubProgress(this, br); }

                                            // Overwrites the device's SMS database with the merged
                                            // copy.
                                            this.iphone.CopyToPhone(tmpFile, this.SMS_DB, null, null);

                                            String err = String.Empty;
                                            // The uploaded file gets mode 755 through the
                                            // attribute string Util.SetAttributes builds for this
                                            // VersionNumber.
                                            this.iphone.SetAttribute(Util.SetAttributes(this.iphone.VersionNumber, this.SMS_DB, "755"), ref err);

                                            bResult = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception Err)
                { ed.LastErr = Err; }
                finally
                {
                    if (File.Exists(tmpFile))
                    { File.Delete(tmpFile); }
                }

                if (null != this.SyncCompleted)
                { this.SyncCompleted(this, ed); }
            }

            return bResult;
        }

        /// <summary>
        /// 带群聊的信息
        /// </summary>
        DataTable InitTableGroupMsg(DataTable table)
        {
            // Expands each export row into one row per comma-separated number. Rows with several
            // numbers become group rows: isSendGroupMsg 1, a group_id shared by every row with the
            // same number string, and association_id set to the row's date; single numbers get
            // group 0 and the 1970-01-01 08:00 base. Group ids start after the input row count, so
            // with 10 rows the first distinct multi-number string gets 11 and the next 12. The
            // input needs a hash column, since each row's hash is copied.
            DataTable dt = table.Clone();
            dt.Columns.Add("isSendGroupMsg", typeof(Int32));
            dt.Columns.Add("group_id", typeof(Int32));
            dt.Columns.Add("association_id", typeof(DateTime));

            if (!dt.Columns.Contains("hash"))
                dt.Columns.Add("hash", typeof(Int64));

            Dictionary<String, Int32> dic = new Dictionary<String, Int32>();
            Int32 incre = table.Rows.Count;

            foreach (DataRow dr in table.Rows)
            {

                int address_grp_id;
                String addrs = Common.DBConvertTo<String>(dr["phonenumber"], string.Empty);
                // Empty entries are dropped, so a row with no number produces no rows and a
                // doubled comma adds none.
                String[] addrs_sp = addrs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (addrs_sp.Length > 1)
                {
                    if (!dic.ContainsKey(addrs))
                    {
                        incre++;
                        dic.Add(addrs, incre);
                    }
                    address_grp_id = dic[addrs];
                }
                else
                {
                    address_grp_id = 0;
                }

                foreach (String item in addrs_sp)
                {
                    DataRow row = dt.NewRow();
                    row["phonenumber"] = item;
                    row["date"] = dr["date"];
                    row["text"] = dr["text"];
                    row["flags"] = dr["flags"];
                    row["hash"] = dr["hash"];
                    row["isSendGroupMsg"] = addrs_sp.Length > 1 ? 1 : 0;
                    row["group_id"] = addrs_sp.Length > 1 ? address_grp_id : 0;
                    row["association_id"] = addrs_sp.Length > 1 ? dr["date"] : DateTime.Parse("1970-01-01 08:00");
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// 更改组id
        /// </summary>              
        private void InitTableGroupID(DataTable table, SQLiteConnection conn)
        {
            // When VersionNumber is above 113, moves group rows' group_id past the device's
            // msg_group sequence: new id = seq + group_id + row count, so seq 4, group_id 11 and
            // 20 rows give 35; other rows get 0. seq stays 0 unless sqlite_sequence has exactly
            // one msg_group row. At 113 or below nothing changes and isSendGroupMsg stays.
            String err = String.Empty;
            String sql = String.Empty;

            if (this.iphone.VersionNumber > 113)
            {
                Int32 seq = 0;
                sql = @" select seq from [sqlite_sequence] where name='msg_group' ";
                DataTable mydt = SQLiteClass.ExecuteSQL(sql, conn, ref err);
                if (null != mydt && 1 == mydt.Rows.Count)
                {
                    seq = Common.DBConvertToInt32(mydt.Rows[0][0], -1);
                }

                foreach (DataRow dr in table.Rows)
                {
                    if (Common.DBConvertTo<Int32>(dr["isSendGroupMsg"], 0) == 1)
                    {
                        dr["group_id"] = seq + Common.DBConvertTo<Int32>(dr["group_id"], 1) + table.Rows.Count;
                    }
                    else
                    {
                        dr["group_id"] = 0;
                    }
                }
                // Removed only on this branch, after group_id has been derived from it.
                table.Columns.Remove("isSendGroupMsg");
            }
        }

        /// <summary>
        /// 初始化hash表
        /// </summary>
        void InitHash(DataTable dtHash)
        {
            // Adds each nonzero hash under its formatted address to m_dicHash; the first hash seen
            // for an address is kept, also across calls, since this class never clears the
            // dictionary. The table needs hash and address columns.
            if (dtHash != null)
            {
                foreach (DataRow dr in dtHash.Rows)
                {
                    Int64 hash = Common.DBConvertTo<Int64>(dr["hash"], 0);
                    String adrs = Common.DBConvertTo<String>(dr["address"], string.Empty);
                    adrs = Common2.PhoneNumberFormat(adrs, true);
                    if (hash != 0 && !string.IsNullOrEmpty(adrs) && !m_dicHash.ContainsKey(adrs))
                    {
                        m_dicHash.Add(adrs, hash);
                    }
                }
            }
        }

        /// <summary>
        /// 按照最后的日期,设置sqlite数据库里的Message表主键ID
        /// </summary>
        public void UpdateMessageIDbyDate(SQLiteConnection smsConn)
        {
            // Gives every message a new ROWID in date order, starting one past the message entry
            // in sqlite_sequence, or at 0 if there is none. Example: seq 120 and three messages
            // whose dates order their ROWIDs as 9, 3, 7 gives 121, 122, 123. When seq is at least
            // the largest ROWID, every new key is above every old one, so no update lands on a
            // ROWID still in use.
            String err = "";
            String sql = "Select rowid from [message] order by date asc;";

            Int64 key = 0;
            DataTable zeroSeq = SQLiteClass.ExecuteSQL("select * from sqlite_sequence where name = 'message';", smsConn, ref err);
            if (null != zeroSeq && 1 == zeroSeq.Rows.Count)
            {
                Int64 seq = Common.DBConvertTo<Int64>(zeroSeq.Rows[0]["seq"], 0);
                key = seq + 1;//seq

            }
            DataTable dtSMS = SQLiteClass.ExecuteSQL(sql, smsConn, ref err);

            SQLiteTransaction tr = smsConn.BeginTransaction();
            try
            {
                foreach (DataRow dr in dtSMS.Rows)
                {
                    // Pumps the UI message loop between statements so the window keeps responding
                    // during a long renumbering.
                    System.Windows.Forms.Application.DoEvents();
                    String execSql = String.Empty;

                    // ROWIDs were read before the transaction, and the loop renumbers them in that
                    // date order.
                    Int64 oldKey = Common.DBConvertTo<Int64>(dr["rowid"], 0);

                    execSql += String.Format(@"update [message] set ROWID={0} where ROWID={1};",key, oldKey);

                    if (this.iphone.VersionNumber >= 300)//5.0
                    {
                        // msg_pieces rows follow their message to its new ROWID.
                        execSql += String.Format(@"update [msg_pieces] set message_id={0} where message_id={1};",key, oldKey);
                    }

                    // Both updates for one message go in a single call on the shared transaction.
                    SQLiteClass.ExecuteNoneQuery(execSql, smsConn, null, tr, ref err);

                    key++;
                }

                // Inserting and deleting a blank row makes SQLite raise the message entry in
                // sqlite_sequence to at least the highest renumbered ROWID, which the ROWID
                // updates alone do not move; later inserts then start above the new keys.
                sql = "insert into [message](address,text,date) values('','',0);delete from [message] where text='' and date=0 and address='';";
                SQLiteClass.ExecuteNoneQuery(sql, smsConn, null, tr, ref err);

                tr.Commit();
            }
            catch
            {
                // A failure rolls every renumbering back and is not reported further.
                if (null != tr)
                    tr.Rollback();
            }
        }

        /// <summary>
        /// Keeps only digits and plus signs, e.g. +1 (555) 010-0100 becomes +15550100100; an empty
        /// string gives an empty result.
        /// </summary>
        private String ReplaceSpaceChar(String tel)
        {
            String tmp_tel = String.Empty;
            foreach (Char c in tel.ToCharArray())
            {
                if ((c >= '0' && c <= '9') || c == '+')
                {
                    tmp_tel += c.ToString();
                }

            }
            return tmp_tel;
        }


        /// <summary>
        /// 2012-12-20增加，根据group_id,重建所有的群聊信息 (group_id 从1开始自动分配)
        /// </summary>
        public void RecountSms(SQLiteConnection smsConn)
        {
            // Rebuilds every conversation from the message table: messages with a nonzero
            // association_id form one group per value, all others form one plain conversation per
            // formatted address. Nothing happens on VersionNumber below 113.
            if (this.iphone.VersionNumber < 113)    //4.0  
            {
                return;
            }

            String err = string.Empty;
            String sql = string.Empty;

            // association_id becomes groupid; the two DELETE statements in the same batch clear
            // msg_group and group_member so the conversations are written afresh below.
            sql = @" SELECT 
                      [message].rowid , 
                      [message].address , 
                      [message].flags , 
                      CASE WHEN ifnull([message].association_id,0)<>0 THEN [message].association_id ELSE 0 END AS groupid 
                    FROM 
                      [message] 
                    ORDER BY 
                      [message].group_id ;
                    DELETE FROM [msg_group] ;
                    DELETE FROM [group_member] ;";
            DataTable dt = SQLiteClass.ExecuteSQL(sql, smsConn, ref err);

            // Entries are keyed by association id plus tmp (e.g. 42tmp) or by formatted address;
            // the suffix keeps a numeric address from landing on a group key. incre hands out
            // GroupID values from 1 in the order entries are created.
            Dictionary<String, Mobile.iPhone.SMSInfoClass> dic = new Dictionary<String, Mobile.iPhone.SMSInfoClass>();

            if (null != dt && dt.Rows.Count > 0)
            {
                Int32 msgID;
                Int32 flag;
                Int32 groupID;
                Int32 incre = 1;
                String sourceAddress, finalAddress, newKey, fmtAdrss;
                Mobile.iPhone.SMSInfoClass newSMSInfo;
                foreach (DataRow dr in dt.Rows)
                {
                    System.Windows.Forms.Application.DoEvents();
                    msgID = Common.DBConvertToInt32(dr["rowid"], -1);
                    flag = Common.DBConvertToInt32(dr["flags"], -1);
                    sourceAddress = Common.DBConvertToString(dr["address"], string.Empty);
                    groupID = Common.DBConvertToInt32(dr["groupid"], -1);

                    // fmtAdrss is the key for plain conversations and the stored member form for
                    // groups; finalAddress keeps only digits and +.
                    fmtAdrss = Common2.PhoneNumberFormat(sourceAddress, true);
                    finalAddress = ReplaceSpaceChar(sourceAddress);
                    newKey = string.Empty;
                    // Messages without an address, or whose id or flags read as -1, join no
                    // conversation.
                    if (!String.IsNullOrEmpty(sourceAddress) && msgID != -1 && flag != -1)
                    {
                        if (groupID > 0)
                        {
                            newKey = groupID + "tmp";
                            if (!dic.ContainsKey(newKey))
                            {
                                newSMSInfo = new Mobile.iPhone.SMSInfoClass();
                                newSMSInfo.GroupID = incre;
                                // Group entries start with no unread messages and get no hash.
                                newSMSInfo.GroupType = Mobile.iPhone.MessageGroupType.四两合并消息;

                                newSMSInfo.NewestMsgID = msgID;
                                newSMSInfo.UnreadCount = 0;
                                newSMSInfo.AddressList = new List<String>();
                                newSMSInfo.MsgIdList = new List<int>();

                                // Members are kept in their formatted form, the form the
                                // later rows of this group are compared in.
                                newSMSInfo.AddressList.Add(fmtAdrss);
                                newSMSInfo.MsgIdList.Add(msgID);

                                dic.Add(newKey, newSMSInfo);
                                incre++;
                            }
                            else
                            {
                                // A member is stored once however many messages it sent.
                                if (!dic[newKey].AddressList.Contains(fmtAdrss))
                                    dic[newKey].AddressList.Add(fmtAdrss);
                                dic[newKey].MsgIdList.Add(msgID);
                            }
                        }
                        else
                        {
                            if (!dic.ContainsKey(fmtAdrss))
                            {
                                newSMSInfo = new Mobile.iPhone.SMSInfoClass();
                                newSMSInfo.GroupID = incre;
                                newSMSInfo.GroupType = Mobile.iPhone.MessageGroupType.普通消息;
                                newSMSInfo.NewestMsgID = msgID;

                                // Each message with flags 0 counts one unread message.
                                newSMSInfo.UnreadCount = flag != 0 ? 0 : 1;

                                // The hash comes only from m_dicHash; an address missing there
                                // leaves Hash unset here.
                                if (m_dicHash.ContainsKey(fmtAdrss))
                                {
                                    newSMSInfo.Hash = m_dicHash[fmtAdrss];
                                }
                                newSMSInfo.AddressList = new List<String>();
                                newSMSInfo.MsgIdList = new List<int>();

                                // Each distinct raw form of the number is kept, while the key is
                                // the formatted one, so raw forms that format alike share one
                                // conversation.
                                newSMSInfo.AddressList.Add(sourceAddress);
                                newSMSInfo.MsgIdList.Add(msgID);

                                // IncludePrefixAddress is the number written to group_member: the
                                // digits-and-plus form when the raw address starts with +,
                                // otherwise the formatted address; a later, longer + form replaces
                                // it.
                                if (finalAddress.StartsWith("+"))
                                {
                                    newSMSInfo.IncludePrefixAddress = finalAddress;
                                }
                                else
                                {
                                    newSMSInfo.IncludePrefixAddress = fmtAdrss;
                                }

                                dic.Add(fmtAdrss, newSMSInfo);
                                incre++;
                            }
                            else
                            {
                                if (!dic[fmtAdrss].AddressList.Contains(sourceAddress))
                                    dic[fmtAdrss].AddressList.Add(sourceAddress);

                                dic[fmtAdrss].MsgIdList.Add(msgID);
                                // NewestMsgID ends as the last message met in the query's order.
                                dic[fmtAdrss].NewestMsgID = msgID;
                                dic[fmtAdrss].UnreadCount += flag != 0 ? 0 : 1;

                                if (finalAddress.StartsWith("+") && dic[fmtAdrss].IncludePrefixAddress.Length < finalAddress.Length)
                                {
                                    dic[fmtAdrss].IncludePrefixAddress = finalAddress;
                                }
                            }
                        }
                    }
                }
                //我所知道的，合并短信实质是还是以群聊的方式显示的，只有两个联系人的情况下才合并
                //为什么是系统把合并短信作为群聊处理，是因为为其考虑号码带国家号与不带国家号的话显示出两个对话框
                //GroupType 0 显示为合并短信，1 为普通的群聊，不会产生多余的对话框
                #region 合并运算部分
                List<String> lstTmp = new List<string>();
                // Group keys dissolved below, removed only after the scan.
                List<String> lstDelKey = new List<string>();
                // Member list joined with commas mapped to every group key holding that list.
                Dictionary<String, List<String>> AddressDic = new Dictionary<string, List<String>>();

                //1将key包含地址的键值拆分出来的实质就是和普通的短信的一样的了，放到list中,以便稍后更新到dic上面
                foreach (String key in dic.Keys)
                {
                    lstTmp.Add(key);
                }


                // Iterates over the copied keys because the body adds to dic, which may not change
                // while its Keys are enumerated.
                foreach (String key in lstTmp)
                {
                    System.Windows.Forms.Application.DoEvents();
                    if (dic[key].GroupType == Mobile.iPhone.MessageGroupType.四两合并消息)
                    {
                        // A group with a single member is dissolved: its messages join the plain
                        // conversation for that number, created here when missing, and the group
                        // key is queued for removal. Groups with several members are collected by
                        // their members joined in list order, so A,B and B,A stay apart.
                        if (dic[key].AddressList.Count == 1)
                        {
                            sourceAddress = dic[key].AddressList[0];
                            msgID = dic[key].MsgIdList[0];
                            fmtAdrss = Common2.PhoneNumberFormat(sourceAddress, true);
                            lstDelKey.Add(key);

                            // Every message of the group moves to the conversation.
                            if (dic.ContainsKey(fmtAdrss))
                            {
                                if (!dic[fmtAdrss].AddressList.Contains(sourceAddress))
                                    dic[fmtAdrss].AddressList.Add(sourceAddress);
                                dic[fmtAdrss].MsgIdList.AddRange(dic[key].MsgIdList);
                            }
                            else
                            {
                                newSMSInfo = new Mobile.iPhone.SMSInfoClass();
                                newSMSInfo.GroupID = incre;
                                newSMSInfo.GroupType = Mobile.iPhone.MessageGroupType.普通消息;
                                newSMSInfo.NewestMsgID = msgID;

                                if (m_dicHash.ContainsKey(fmtAdrss))
                                {
                                    newSMSInfo.Hash = m_dicHash[fmtAdrss];
                                }
                                newSMSInfo.AddressList = new List<String>();
                                newSMSInfo.MsgIdList = new List<int>();

                                newSMSInfo.AddressList.Add(sourceAddress);
                                newSMSInfo.MsgIdList.AddRange(dic[key].MsgIdList);
                                // The conversation's member is the number itself.
                                newSMSInfo.IncludePrefixAddress = fmtAdrss;
                                dic.Add(fmtAdrss, newSMSInfo);
                                incre++;
                            }
                        }
                        else
                        {
                            String tempKey = string.Empty;

                            foreach (String adrs in dic[key].AddressList)
                            {
                                // Members are formatted again here; group members were already
                                // stored in formatted form.
                                tempKey += (tempKey.Length == 0 ? "" : ",") + Common2.PhoneNumberFormat(adrs, true);
                            }
                            if (!AddressDic.ContainsKey(tempKey))
                            {
                                List<String> keyList = new List<string>();
                                keyList.Add(key);
                                AddressDic.Add(tempKey, keyList);
                            }
                            else
                            {
                                AddressDic[tempKey].Add(key);
                            }
                        }
                    }
                }
                //更新
                foreach (String key in lstDelKey)
                {
                    // Dissolved groups drop out here; their GroupID numbers stay unused.
                    dic.Remove(key);
                }

                foreach (var item in AddressDic)
                {
                    // Groups with the same member list fold into the first: message ids not yet
                    // present are appended and NewestMsgID becomes the last id of each folded list
                    // in turn. Example: 42tmp and 57tmp both with A,B leave only 42tmp, holding
                    // both lists; 57tmp's GroupID stays unused.
                    if (item.Value.Count > 1)
                    {
                        Mobile.iPhone.SMSInfoClass merged = dic[item.Value[0]];
                        for (int i = 1; i < item.Value.Count; i++)
                        {
                            Mobile.iPhone.SMSInfoClass tmp = dic[item.Value[i]];
                            foreach (int msgid in tmp.MsgIdList)
                            {
                                if (!merged.MsgIdList.Contains(msgid))
                                {
                                    merged.MsgIdList.Add(msgid);
                                }
                                merged.NewestMsgID = msgid;
                            }
                            dic.Remove(item.Value[i]);
                        }
                    }
                }

                #endregion
                // One transaction writes each conversation: group_member rows, a msg_group row
                // whose rowid is GroupID and whose type is the enum's integer value, with hash on
                // VersionNumber 300 or more, then group_id on each of its messages. Any exception
                // rolls all of it back and is swallowed.
                SQLiteTransaction tr = smsConn.BeginTransaction();
                try
                {
                    foreach (String key in dic.Keys)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (dic[key].GroupType == Mobile.iPhone.MessageGroupType.四两合并消息)
                        {
                            foreach (String adrs in dic[key].AddressList)
                            {
                                // Groups write every member; plain conversations write only
                                // IncludePrefixAddress. Addresses go in as parameters, while ids
                                // and counts are formatted into the SQL.
                                SQLiteClass.ExecuteNoneQuery(String.Format("insert into [group_member](group_id,address) values({0},@address);",
                                    dic[key].GroupID), smsConn, new SQLiteParameter[] { new SQLiteParameter("@address", adrs ?? String.Empty) }, tr, ref err);
                            }
                        }
                        else
                        {
                            SQLiteClass.ExecuteNoneQuery(String.Format("insert into [group_member](group_id,address) values({0},@address);",
                                    dic[key].GroupID), smsConn, new SQLiteParameter[] { new SQLiteParameter("@address", dic[key].IncludePrefixAddress ?? String.Empty) }, tr, ref err);
                        }

                        if (iphone.VersionNumber >= 300)//5.0
                        {
                            SQLiteClass.ExecuteNoneQuery(String.Format("insert into [msg_group](rowid,type,newest_message,unread_count,hash) values({0},{1},{2},{3},{4});",
                              dic[key].GroupID, System.Convert.ToInt32(dic[key].GroupType).ToString(), dic[key].NewestMsgID, dic[key].UnreadCount, dic[key].Hash), smsConn, null, tr, ref err);
                        }
                        else
                        {
                            SQLiteClass.ExecuteNoneQuery(String.Format("insert into [msg_group](rowid,type,newest_message,unread_count) values({0},{1},{2},{3});",
                               dic[key].GroupID, System.Convert.ToInt32(dic[key].GroupType).ToString(), dic[key].NewestMsgID, dic[key].UnreadCount), smsConn, null, tr, ref err);
                        }
                        // Each message is found by ROWID, which after UpdateMessageIDbyDate is its
                        // new key.
                        foreach (int _msgID in dic[key].MsgIdList)
                        {
                            SQLiteClass.ExecuteNoneQuery(String.Format("update [message] set group_id = {0} where ROWID={1} ;",
                                 dic[key].GroupID, _msgID.ToString()), smsConn, null, tr, ref err);
                        }

                    }
                    tr.Commit();
                }
                catch
                {
                    if (null != tr)
                        tr.Rollback();
                }

            }
        }

        /// <summary>
        /// Registered by Import as the scalar SQL function read with one argument; it declares no
        /// members, so it behaves as the SQLiteFunction base does.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Read : SQLiteFunction
        {

        }
    }
}
