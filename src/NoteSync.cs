/*
 * Copies the device's notes database to a local temp file and reads its notes into a DataTable,
 * which is serialized to note.dat in the temp folder. Import later writes such a table into a
 * fresh copy of the device database and uploads that copy over the original. Export and Import
 * share the tmpFolder path and the Note_DB location, so Import has work to do only after an Export
 * has left note.dat there. Both methods report each row through SyncSubProgress, reusing one args
 * object so a handler can set Cancel or Interrupt on it. Both raise SyncCompleted once at the end,
 * carrying any caught exception, and branch on iphone.VersionNumber for schema differences.
 */
using System;
using System.Collections.Generic;
using System.Data;

using PriviZo.Mobile.iPhone;
using PriviZo.SDK.Utility;
using PriviZo.Windows.Forms;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Note同步類
    /// </summary>
    public class NoteSync : SyncInterface
    {
        /// <summary>
        /// Device connection used for VersionNumber, IsConnected and every file copy. Both public
        /// methods skip all work and return false when it is null or not connected.
        /// </summary>
        private iPhoneInterface iphone;
        /// <summary>
        /// Source of the localized progress and status texts shown through SyncSubProgress.
        /// </summary>
        protected ResourceInterface ndResource = null;

        /// <summary>
        /// Default device paths. The constructor replaces both when VersionNumber is 113 or higher.
        /// </summary>
        private string Note_DB = "/private/var/root/Library/Notes/notes.db";
        private string Note_Folder = "/private/var/root/Library/Notes/";

        /// <summary>
        /// Folder holding note.dat. Export writes the file and Import reads it, with the name
        /// joined by a backslash.
        /// </summary>
        private string tmpFolder = string.Empty;

        internal NoteSync(iPhoneInterface iphone, ResourceInterface iResource, string tmpFolder)
        {
            this.iphone = iphone;
            this.ndResource = iResource;
            this.tmpFolder = tmpFolder;

            // Below 113 the hard-coded defaults stay in use.
            if (iphone.VersionNumber >= 113)
            {
                this.Note_DB = iphone.CommonPath.Notes_DB;
                this.Note_Folder = iphone.CommonPath.Notes_Folder;
            }
        }

        #region SyncProgress事件
        /// <summary>
        /// Raised at the start, once per row and before the upload. The same args instance is
        /// passed each time, so flags a handler sets carry over to later rows.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> SyncSubProgress;
        /// <summary>
        /// Raised once per Export or Import call on a connected device, after the temp file is
        /// removed, even when an exception was caught.
        /// </summary>
        public event EventHandler<SyncCompletedEventArgs> SyncCompleted;
        #endregion

        #region 匯出Note文件
        /// <summary>
        /// 匯出Note文件
        /// </summary>
        public bool Export()
        {
            // Becomes true only when note.dat is written. An empty note table, a failed download,
            // an interrupt or an exception all leave it false.
            bool bRet = false;

            if (this.iphone != null && iphone.IsConnected)
            {
                SyncProgressEventArgs se = new SyncProgressEventArgs(0, 0, "note");
                SyncCompletedEventArgs ce = new SyncCompletedEventArgs("note");
                string tmpFile = null;
                
                try
                {
                    #region 載入備忘錄資料庫
                    se.Text = ndResource.Language.GetString("WebBackup.Message.DownloadNoteDB");
                    if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);

                    // The database is read from this local copy, not on the device.
                    tmpFile = System.IO.Path.GetTempFileName();
                    if (iphone.DownFromPhone(Note_DB, tmpFile, null, null))
                    {
                        using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + tmpFile + ";Version=3"))
                        {
                            conn.Open();

                            #region 格式化備忘錄資料
                            // The table has more columns than Export fills. Each row gets values
                            // for the first six only, and DataRowCollection.Add leaves the
                            // remaining columns at DBNull.
                            DataTable tableResult = new DataTable("note");
                            tableResult.Columns.Add("rowid", typeof(System.Int32));
                            tableResult.Columns.Add("title", typeof(System.String)); //標題
                            tableResult.Columns.Add("summary", typeof(System.String)); //摘要
                            tableResult.Columns.Add("content", typeof(System.String)); //內容
                            tableResult.Columns.Add("creationdate", typeof(DateTime)); //建立時間
                            tableResult.Columns.Add("modification_date", typeof(DateTime)); //修改時間

                            tableResult.Columns.Add("author", typeof(System.String));  //作者
                            tableResult.Columns.Add("content_type", typeof(System.Int32)); //內容型態
                            tableResult.Columns.Add("duedate", typeof(DateTime)); //期限
                            tableResult.Columns.Add("isrecurring", typeof(System.Int32));
                            tableResult.Columns.Add("recurrencetype", typeof(System.Int32));
                            tableResult.Columns.Add("reminderset",typeof(System.Int32));
                            tableResult.Columns.Add("reminder", typeof(DateTime));    //提醒時間
                            tableResult.Columns.Add("status", typeof(System.Int32));
                            tableResult.Columns.Add("sensitivity", typeof(System.Int32));
                            tableResult.Columns.Add("importance", typeof(System.Int32));
                            tableResult.Columns.Add("categories", typeof(System.String));    //類別

                            string sql = string.Empty;

                            // At VersionNumber 400 or higher, notes come from znote with bodies
                            // from znotebody, and both times are cast to integers. Below that,
                            // they come from Note joined with note_bodies. Either query yields the
                            // title, summary and data columns that the loop reads.
                            if (iphone.VersionNumber >= 400)
                            {
                                //[Note]讀取備忘錄
                                sql = @"select n.z_pk as rowid, n.ztitle as title, n.zsummary as summary, cast(n.zcreationdate as integer ) as creation_date, cast(n.zmodificationdate as integer ) as modification_date, b.zcontent as data 
                                        from [znote] as n left join [znotebody] as b on n.z_pk = b.zowner order by creation_date desc";
                            }
                            else
                            {
                                //[Note]讀取備忘錄
                                sql = "select [Note].*,[note_bodies].data from [Note] left join [note_bodies] on [Note].ROWID=[note_bodies].note_id";
                            }

                            DataTable tableTemp = Util.ExecuteQuery(conn, sql);
                            if (tableTemp != null && tableTemp.Rows.Count > 0)
                            {
                                // The exported rowid is this running count starting at 1, not the
                                // device's own key.
                                int iRow = 1;
                                se.Cancel = false;
                                se.Total = tableTemp.Rows.Count;
                                se.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportNote"), se.Step, se.Total);

                                // Called on the query result before the loop, which reads
                                // modification_date and creation_date from every row as Int64.
                                SQLiteOperator.CheckField(tableTemp, "modification_date", "creation_date", typeof(System.Int64));

                                if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);

                                foreach (DataRow dr in tableTemp.Rows)
                                {
                                    //創立基本資料
                                    tableResult.Rows.Add(new object[]{
                                        iRow,
                                        dr["title"], //標題
                                        dr["summary"], //摘要
                                        dr["data"], //內容
                                        SDK.Utility.Common.GetPcTime(Util.GetValue<System.Int64>(dr["creation_date"], 0), System.Convert.ToDateTime("2001-01-01 08:00")),   //建立時間
                                        SDK.Utility.Common.GetPcTime(Util.GetValue<System.Int64>(dr["modification_date"], 0), System.Convert.ToDateTime("2001-01-01 08:00"))           //修改時間
                                    });

                                    iRow++;
                                    se.Step++;
                                    se.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportNote"), se.Step, se.Total);

                                    if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);
                                    // Interrupt ends the loop, and the check after the loop then
                                    // skips serialization, so a partial table is never written.
                                    if (se.Interrupt) break;
                                    if (se.Cancel) continue;
                                }

                                if (!se.Interrupt)
                                {
                                    // Serialize's result becomes the method's result. This is the
                                    // same path Import reads from.
                                    bRet = SDK.Utility.Common.Serialize(tmpFolder + @"\note.dat", tableResult);
                                }
                            }
                            #endregion

                            conn.Close();
                        }
                    }

                    #endregion

                }
                catch (Exception ex)
                {
                    // Exceptions are not rethrown. The caller sees false and finds the exception
                    // on the SyncCompleted args.
                    ce.LastErr = ex;
                }
                finally
                {
                    // The temp copy is deleted whether or not the download succeeded, an
                    // exception included.
                    if (System.IO.File.Exists(tmpFile)) System.IO.File.Delete(tmpFile);
                }

                if (this.SyncCompleted != null) this.SyncCompleted(this, ce);
            }

            return bRet;
        }
        #endregion

        #region 匯入Note文件
        /// <summary>
        /// 匯入Note文件
        /// </summary>
        public bool Import()
        {
            // Stays false when note.dat is missing or empty, when the download fails, or when an
            // interrupt stops the loop. Otherwise the upload result decides it.
            bool bRet = false;

            if (this.iphone != null && iphone.IsConnected)
            {
                SyncProgressEventArgs se = new SyncProgressEventArgs(0, 0, "note");
                SyncCompletedEventArgs ce = new SyncCompletedEventArgs("note");
                string tmpFile = null;

                try
                {
                    string tableFile = tmpFolder + @"\note.dat";
                    // Without a file from an earlier Export, nothing is downloaded and
                    // SyncCompleted still fires with no error.
                    if (System.IO.File.Exists(tableFile))
                    {
                        DataTable tableResult = SDK.Utility.Common.Deserialize<DataTable>(tableFile);
                        if (tableResult != null && tableResult.Rows.Count > 0)
                        {
                            #region 進度條處理
                            se.Cancel = false;
                            se.Total = tableResult.Rows.Count;
                            se.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportNote"), se.Step, se.Total);

                            if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);
                            #endregion

                            tmpFile = System.IO.Path.GetTempFileName();

                            // A fresh copy of the device database is edited locally and then
                            // uploaded over the original below.
                            if (iphone.DownFromPhone(Note_DB, tmpFile, null, null))
                            {
                                //依據檔案格式尋找資料
                                #region 匯入到備忘錄
                                using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + tmpFile + ";Version=3"))
                                {
                                    conn.Open();

                                    // In this schema, keys are handed out by hand from
                                    // z_primarykey. Entity 3 counts znote rows and entity 4 counts
                                    // znotebody rows.
                                    if (iphone.VersionNumber >= 400)
                                    {
                                        int z_pk_for_znote = -1;
                                        int z_pk_for_znotebody = -1;

                                        string sql = string.Empty;

                                        string errmsg = string.Empty;

                                        string result = string.Empty;

                                        System.Data.IDataReader dr = null;

                                        // Only the current z_max for the two entities is read
                                        // here. The database value is raised once per inserted
                                        // note, inside that note's transaction.
                                        sql = "select z_max, z_ent from [z_primarykey] where z_ent = 3 or z_ent = 4;";

                                        dr = SQLiteClass.ExecuteReader(sql, conn, ref errmsg);
                                        // If a row for an entity is missing, its counter stays -1,
                                        // so the first note gets key 0.
                                        if (dr != null)
                                        {
                                            while (dr.Read())
                                            {

                                                if (Common.DBConvertToInt32(dr["z_ent"], 0) == 3)
                                                {
                                                    z_pk_for_znote = Common.DBConvertToInt32(dr["z_max"], 0);
                                                }
                                                else if (Common.DBConvertToInt32(dr["z_ent"], 0) == 4)
                                                {
                                                    z_pk_for_znotebody = Common.DBConvertToInt32(dr["z_max"], 0);
                                                }
                                            }

                                            dr.Close();
                                            dr.Dispose();
                                        }

                                        foreach(DataRow tmpRow in tableResult.Rows)
                                        {
                                            #region 進度條處理
                                            se.Step++;
                                            se.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportNote"), se.Step, se.Total);

                                            if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);
                                            if (se.Interrupt) break;
                                            // A cancelled row is skipped before the counters move,
                                            // so it uses up no keys.
                                            if (se.Cancel) continue;
                                            #endregion
                                            
                                            // Example: with z_max 10 for notes and 12 for bodies,
                                            // the first note is inserted as znote 11 with body 13,
                                            // and the next as 12 and 14. Each note row points to
                                            // its body through zbody, and the body points back
                                            // through zowner.
                                            z_pk_for_znote++;
                                            z_pk_for_znotebody++;

                                            // One transaction per note covers both inserts and the
                                            // z_primarykey update, so a note and its body are
                                            // stored together or not at all.
                                            System.Data.SQLite.SQLiteTransaction tran = conn.BeginTransaction();
                                            result = string.Empty;

                                            sql = @"insert into [znote](z_pk, ztitle, zsummary, zcreationdate, zmodificationdate, z_ent, z_opt, zdeletedflag, zisbookkeepingentry, zstore, zbody) 
                                                        values({0}, '{1}','{2}',{3},{4}, 3, 1, 0, 0, 1, {5})";
                                            // Text fields pass through SQLiteClass.ReplaceSQL
                                            // before being placed inside quotes. The two times are
                                            // converted with Common.GetPhoneTime.
                                            sql = string.Format(sql, 
                                                z_pk_for_znote, 
                                                SQLiteClass.ReplaceSQL(tmpRow["title"].ToString()), //標題
                                                SQLiteClass.ReplaceSQL(tmpRow["summary"].ToString()), //摘要
                                                Common.GetPhoneTime(Convert.ToDateTime(tmpRow["creationdate"])),   //建立時間
                                                Common.GetPhoneTime(Convert.ToDateTime(tmpRow["modification_date"])),
                                                z_pk_for_znotebody);

                                            SQLiteClass.ExecuteNoneQuery(sql, conn, null, tran, ref errmsg);
                                            result += errmsg;

                                            // The same batch raises z_max for both entities by
                                            // one, keeping z_primarykey in step with the keys just
                                            // used.
                                            sql = @"insert into [znotebody](z_pk, zowner, zcontent, z_ent, z_opt) values({0}, {1}, '{2}', 4, 1);
                                                        update z_primarykey set z_max = z_max + 1 where z_ent = 3 or z_ent =4;";
                                            sql = string.Format(sql, 
                                                z_pk_for_znotebody, 
                                                z_pk_for_znote, 
                                                SQLiteClass.ReplaceSQL(tmpRow["content"].ToString()));

                                            SQLiteClass.ExecuteNoneQuery(sql, conn, null, tran, ref errmsg);
                                            result += errmsg;

                                            // The errors are collected for this note alone, so a
                                            // failed note does not roll back the notes after it.
                                            if (string.IsNullOrEmpty(result))
                                            {
                                                tran.Commit();
                                                // bRet turns true once any note commits, but the
                                                // upload step below overwrites it.
                                                bRet = true;
                                            }
                                            else
                                            {
                                                tran.Rollback();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //先找出自動增值編號
                                        string sql = "select max(rowid) as id from [note]  order by rowid;";
                                        // The next key for the older Note table is max(rowid) plus
                                        // one, so 7 becomes 8. It stays 1 when the query does not
                                        // return exactly one row or the value cannot be converted.
                                        // An empty table, where max gives DBNull, is one such
                                        // case: the catch swallows the cast error.
                                        int NoteMax = 1;
                                        DataTable dt = Util.ExecuteQuery(conn, sql);
                                        if (dt != null && dt.Rows.Count == 1)
                                        {
                                            try
                                            {
                                                NoteMax = Convert.ToInt32(dt.Rows[0][0]) + 1;
                                            }
                                            catch { }
                                        }

                                        // The exported column names are renamed to match the older
                                        // table's columns used in the insert field lists below.
                                        tableResult.Columns["creationdate"].ColumnName = "creation_date";
                                        tableResult.Columns["content"].ColumnName = "data";

                                        string field_1 = string.Empty, field_2 = string.Empty;

                                        // field_1 lists columns for [note] and field_2 lists
                                        // columns for [note_bodies]. VersionNumber 200 or higher
                                        // adds ROWID and contains_cjk to the [note] list, and 300
                                        // or higher adds modification_date, author and
                                        // content_type.
                                        field_1 = "title,summary,creation_date";
                                        field_2 = "note_id,data";

                                        // NoteMax is handed to CheckField for note_id here and for
                                        // ROWID below. These are the columns that tie a
                                        // [note_bodies] row to its [note] row in the field lists.
                                        SQLiteOperator.CheckField(tableResult, "note_id", typeof(System.Int64), NoteMax);
                                        if (iphone.VersionNumber >= 200)
                                        {
                                            field_1 = field_1 + ",ROWID,contains_cjk";
                                            SQLiteOperator.CheckField(tableResult, "ROWID", typeof(System.Int64), NoteMax);
                                        }

                                        if (iphone.VersionNumber >= 300)
                                        {
                                            field_1 = field_1 + ",modification_date,author,content_type";
                                            SQLiteOperator.CheckField(tableResult, "modification_date", "creation_date", typeof(System.DateTime));
                                        }

                                        // Each parameter pairs a field list with its target table.
                                        // The list goes to InsertExecuteNonQuery for each new row,
                                        // with [note] first and [note_bodies] second.
                                        InsertParameter parameter_1 = new InsertParameter(field_1, "[note]", tableResult.Columns);
                                        InsertParameter parameter_2 = new InsertParameter(field_2, "[note_bodies]", tableResult.Columns);

                                        List<InsertParameter> lstPar = new List<InsertParameter>();
                                        lstPar.Add(parameter_1);
                                        lstPar.Add(parameter_2);

                                        // Existing bodies are loaded once, so rows already on the
                                        // device can be skipped by exact body text.
                                        sql = "select data from [note_bodies]";
                                        string errmsg = string.Empty;
                                        DataTable noteBodyDT = SQLiteClass.ExecuteSQL(sql, conn, ref errmsg);

                                        foreach (DataRow dr in tableResult.Rows)
                                        {
                                            #region 進度條處理
                                            se.Step++;
                                            se.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportNote"), se.Step, se.Total);

                                            if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);
                                            if (se.Interrupt) break;
                                            if (se.Cancel) continue;
                                            #endregion

                                            // Single quotes are doubled for the DataTable.Select
                                            // filter syntax. A row is inserted when no existing
                                            // body matches or when the body query failed. Bodies
                                            // inserted in this loop are not added to noteBodyDT,
                                            // so only bodies already on the device are compared.
                                            string filter = string.Format("data='{0}'", Common.DBConvertTo<string>(dr["data"], string.Empty).Replace("'", "''"));
                                            if (noteBodyDT == null || noteBodyDT.Select(filter).Length <= 0)
                                            {
                                                SQLiteOperator.InsertExecuteNonQuery(lstPar, tableResult.Columns, dr, conn);
                                            }
                                        }
                                    }

                                    conn.Close();
                                }
                                #endregion

                                // The edited copy is written back only if the user did not
                                // interrupt. After an interrupt, the device database is left
                                // unchanged.
                                if (!se.Interrupt)
                                {
                                    se.Text = ndResource.Language.GetString("WebBackup.Message.UploadNoteDB");
                                    if (this.SyncSubProgress != null) this.SyncSubProgress(this, se);

                                    // The upload result is kept in its own variable because bRet
                                    // is overwritten with it below.
                                    bool uploaded = iphone.CopyToPhone(tmpFile, Note_DB, null, null);

                                    string errmsg = string.Empty;
                                    // Attributes are set on the device file even when the upload
                                    // returned false, and any message is left in errmsg.
                                    iphone.SetAttribute(Util.SetAttributes(iphone.VersionNumber, Note_DB, "755"), ref errmsg);

                                    // This reports success even when no note was inserted, as
                                    // long as the upload went through.
                                    bRet = uploaded;
                                } 
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // As in Export, the exception is kept on the completed args rather than
                    // rethrown.
                    ce.LastErr = ex;
                }
                finally
                {
                    // The temp copy is deleted however the import ended, a failed download
                    // included.
                    if (System.IO.File.Exists(tmpFile)) System.IO.File.Delete(tmpFile);
                }

                // Raised once the temp file is gone. LastErr is null unless an exception was
                // caught.
                if (this.SyncCompleted != null) this.SyncCompleted(this, ce);
            }

            return bRet;
        }
        #endregion
    }
}
