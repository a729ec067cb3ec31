/*
 * Reads, replaces and deletes contact photos in an address-book image SQLite database, and can
 * build its tables for a given OS version string. It works with two layouts: a single ABImage
 * table whose rows carry record_id, format, crop values and data, and a later one that splits
 * photos into ABFullSizeImage (one row per record_id) and ABThumbnailImage (one row per record_id
 * and format). Each public operation has an overload that uses ImgConn, which the constructor
 * opens, and any overload given a null connection falls back to ImgConn. Writes and deletes pick
 * the layout from ndMobile.VersionNumber. A read given a connection checks sqlite_master instead.
 * The image bytes go in through a named parameter whose name comes from formatsDic.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using PriviZo.Mobile.iPhone;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Owns one SQLiteConnection, ImgConn, for its lifetime. Dispose closes it, and Open can reopen
    /// it later because the field is never cleared. State reports Locked while a read, write or
    /// delete is running and Free otherwise.
    /// </summary>
    public sealed class ImageDB : IDisposable
    {
        #region sql
        /// <summary>
        /// iOS1.x版本ImageDB创建表sql
        /// 修改：非主键字段的大小居然可能会被改变，2011年11月24日12:57:01 
        /// </summary>
        private const string CreateDBSql1X = @"DROP TABLE IF EXISTS [ABImage];
                                        Create TABLE [ABImage](
                                        [record_id] INTEGER,
                                        [format] INTEGER,
                                        [crop_x] INTEGER,
                                        [crop_y] INTEGER,
                                        [crop_width] INTEGER,
                                        [crop_height] INTEGER,
                                        [data] TEXT                                          
                                        );";

        /// <summary>
        /// iOS2.x版本ImageDB创建表sql
        /// 修改：非主键字段的大小居然可能会被改变，2011年11月24日12:57:01 
        /// </summary>
        private const string CreateDBSql2X = @"DROP TABLE IF EXISTS [ABImage];
										CREATE TABLE [ABImage](
                                        [record_id] INTEGER,
                                        [format] INTEGER,
                                        [crop_x] INTEGER,
                                        [crop_y] INTEGER,
                                        [crop_width] INTEGER,
                                        [crop_height] INTEGER,
                                        [data] TEXT                                          
                                        )";

        /// <summary>
        /// iOS4.x版本ImageDB创建表sql
        /// </summary>
        private const string CreateDBSql4x = @"DROP TABLE IF EXISTS [ABFullSizeImage];
                                        CREATE TABLE [ABFullSizeImage] (
                                        [ROWID] INTEGER PRIMARY KEY, 
                                        [record_id] INTEGER, 
                                        [crop_x] INTEGER, 
                                        [crop_y] INTEGER, 
                                        [crop_width] INTEGER, 
                                        [data] BLOB);
                                     
                                        DROP INDEX IF EXISTS [ABFullSizeImageRecordIDIndex];
                                        CREATE UNIQUE INDEX ABFullSizeImageRecordIDIndex ON ABFullSizeImage([record_id]);

                                        DROP TABLE IF EXISTS [ABThumbnailImage];
                                        CREATE TABLE [ABThumbnailImage] (
                                        [ROWID] INTEGER PRIMARY KEY, 
                                        [record_id] INTEGER, 
                                        [format] INTEGER, 
                                        [data] BLOB);

                                        DROP INDEX IF EXISTS [ABImageRecordIDFormatIndex];
                                        CREATE UNIQUE INDEX ABImageRecordIDFormatIndex ON ABThumbnailImage(record_id, format)";


        /// <summary>
        /// {0} names a temporary table, {1} is a record_id and {2} a format. The script copies the
        /// matching ABImage rows into that table, selects them from it and drops it.
        /// </summary>
        [Obsolete("该sql已经废弃,暂时保留供参考")]
        private const string SelectOneSql = @"
										DROP TABLE IF EXISTS [ABImage_{0}];
                                        Create TEMP TABLE [ABImage_{0}](
                                        [record_id] INTEGER,
                                        [format] INTEGER,
                                        [crop_x] INTEGER,
                                        [crop_y] INTEGER,
                                        [crop_width] INTEGER,
                                        [crop_height] INTEGER,
                                        [data] blob                                          
                                        );
                                        Insert Into [ABImage_{0}] ([record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data]) 
                                         Select [record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data] From [ABImage] Where                                                 record_id={1} and format={2};
                                        select [format],[crop_x],[crop_y],[crop_width],[crop_height],[data] From [ABImage_{0}];
                                        DROP TABLE [ABImage_{0}];
										";

        /// <summary>
        /// 获取一个联系人的某个类型的照片sql
        /// </summary>
        private const string SelectOnePersonPhotoSql = @" Select [format],[crop_x],[crop_y],[crop_width],
                                                    [crop_height],[data] From [ABImage] Where record_id={0} and format={1}";

        #region 获取4x联系人的照片

        /// <summary>
        /// 查询原图
        /// </summary>
        private const string SelectPersonSourcePhotoSql4x =
           @"SELECT 
                                                  [crop_x] , 
                                                  [crop_y] , 
                                                  [crop_width] , 
                                                  [data] 
                                                FROM 
                                                  [ABFullSizeImage] 
                                                WHERE 
                                                  record_id = {0} ;";

        /// <summary>
        /// 查询缩略图，不兼容iPhone4
        /// </summary>
        [Obsolete("由于不兼容iPhone4 获取,暂时废弃2010年8月27日18:18:33")]
        private const string SelectPersonThumbPhotoSql4x =
              @"SELECT 
                                                      [data] 
                                                    FROM 
                                                      [ABThumbnailImage] 
                                                    WHERE 
                                                      record_id = {0} AND format = {1} ;";

        /// <summary>
        /// 查询缩略图，兼容iPhone4
        /// </summary>
        private const string SelectPersonThumbPhotoSqlIos4 = @"
                                                    SELECT 
                                                      data 
                                                    FROM 
                                                      abthumbnailimage 
                                                    WHERE 
                                                      record_id = {0} AND format = CASE 
                                                        WHEN EXISTS 
                                                          ( 
                                                            SELECT 
                                                              1 
                                                            FROM 
                                                              abthumbnailimage 
                                                            WHERE 
                                                              format = {1} AND data NOTNULL AND record_id = {0} 
                                                          ) THEN {1} 
                                                        ELSE CASE 
                                                          WHEN {1} = 1 THEN 4 
                                                          ELSE {1} 
                                                        END 
                                                      END ;";
        #endregion

        /// <summary>
        /// 更新一个联系人的照片的sql
        /// sqlite没有merge语句，昏了
        /// </summary>
        [Obsolete("该sql已经废弃,暂时保留供参考")]
        private const string UpdateContactImgSql = @"
										DROP TABLE IF EXISTS [ABImage_{0}];
                                        Create TEMP TABLE [ABImage_{0}](
                                        [record_id] INTEGER,
                                        [format] INTEGER,
                                        [crop_x] INTEGER,
                                        [crop_y] INTEGER,
                                        [crop_width] INTEGER,
                                        [crop_height] INTEGER,
                                        [data] blob                                          
                                        );
                                        Insert Into [ABImage_{0}] ([record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data]) values(@                                         record_id,{2},{3},{4},{5},{6},{7});
                                        Delete From ABImage Where record_id={1} and format = {2};

                                        Insert Into ABImage ([record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data])
                                        Select [record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data] From [ABImage_{0}];
                                        DROP TABLE [ABImage_{0}];
										";


        /// <summary>
        /// sqlite没有merge语句，昏了
        /// </summary>
        private const string UpdateContactPhotoSql = @"Delete From ABImage Where record_id={0} and format = {1};
                                               Insert Into ABImage([record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data])
                                             Values( {0},{1},{2},{3},{4},{5},{6});";

        #region 更新iOS4x 头像

        /// <summary>
        /// 更新4x联系人的原图
        /// </summary>
        private const string UpdateContactSourcePhotoSql4x =
           @"DELETE FROM [ABFullSizeImage] 
                                                        WHERE 
                                                          record_id = {0} ;
                                                        INSERT INTO [ABFullSizeImage] 
                                                          ( 
                                                            [record_id] , 
                                                            [crop_x] , 
                                                            [crop_y] , 
                                                            [crop_width] , 
                                                            [data] 
                                                          ) 
                                                        VALUES 
                                                          ( 
                                                            {0} , 
                                                            {1} , 
                                                            {2} , 
                                                            {3} , 
                                                            {4}
                                                          ) ;";

        /// <summary>
        /// 更新4x联系人的缩略图
        /// </summary>
        private const string UpdateContactThumbPhotoSql4x =
              @"DELETE FROM ABThumbnailImage 
                                                    WHERE 
                                                      record_id = {0} AND format = {1} ;
                                                    INSERT INTO ABThumbnailImage 
                                                      ( 
                                                        [record_id] , 
                                                        [format] , 
                                                        [data] 
                                                      ) 
                                                    VALUES 
                                                      ( 
                                                        {0} , 
                                                        {1} , 
                                                        {2}
                                                      ) ;";
        #endregion




        /// <summary>
        /// 删除指定记录的sql
        /// </summary>
        private const string DeleteContactImgSql = @"Delete From ABImage Where record_id={0};";

        /// <summary>
        /// 删除指定记录的4x Sql
        /// </summary>
        private const string DeleteContactImgSql4x = @"Delete From  ABFullSizeImage Where record_id={0};
                                               Delete From  ABThumbnailImage Where record_id={0};";

        /// <summary>
        /// 获取所有发件人头像的sql
        /// 通过生成一个缓存表来加快速度，但是连接要关闭才会更新缓存,使用时请注意
        /// </summary>
        private const string SelectAllSql = @"
										DROP TABLE IF EXISTS [ABImage_{0}];
                                        Create TEMP TABLE [ABImage_{0}](
                                        [record_id] INTEGER,
                                        [format] INTEGER,
                                        [crop_x] INTEGER,
                                        [crop_y] INTEGER,
                                        [crop_width] INTEGER,
                                        [crop_height] INTEGER,
                                        [data] blob                                          
                                        );
                                        Insert Into [ABImage_{0}] ([record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data]) 
                                         Select [record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data] From [ABImage] Where format=  {1};
                                        select [record_id],[format],[crop_x],[crop_y],[crop_width],[crop_height],[data] From [ABImage_{0}];
										DROP TABLE [ABImage_{0}];
										";

        /// <summary>
        /// 判断是否为iOS4格式的ImageDB
        /// </summary>
        private const string Isios4ImageDBSql = @"
                                    SELECT 
                                      name
                                    FROM 
                                      sqlite_master 
                                    WHERE 
                                      type = 'table' and name='ABThumbnailImage';";
        #endregion

        /// <summary>
        /// 自动索猫测试改造
        /// </summary>
        internal SQLiteConnection ImgConn = null;
        /// <summary>
        /// Only set here: Locked at the start of GetPhoto, UpdatePhoto, DeletePhoto and GetAllImg,
        /// and Free when they finish.
        /// </summary>
        DBStates m_state;
        /// <summary>
        /// Its VersionNumber chooses between the ABImage layout (below 400) and the split layout.
        /// Its DeviceType changes which format number UpdatePhoto writes for Medium thumbnails.
        /// </summary>
        iPhoneInterface ndMobile;

        /// <summary>
        /// 获取数据库状态
        /// </summary>
        public DBStates State
        {
            // Reports the flag only; nothing in the class waits on it or refuses work because of
            // it.
            get { return m_state; }
        }

        /// <summary>
        /// Maps each PhotoFormats value to the parameter name that appears both in the SQL text and
        /// as SQLiteParameter.ParameterName. Only these three formats have entries. Any other
        /// format throws KeyNotFoundException in UpdatePhoto, and its catch turns that into a false
        /// result.
        /// </summary>
        Dictionary<PhotoFormats, string> formatsDic = new Dictionary<PhotoFormats, string>();

        /// <summary>
        /// connstr is the database file path placed after "Data Source=". The connection is opened
        /// at once, so a bad path throws out of the constructor.
        /// </summary>
        public ImageDB(string connstr, iPhoneInterface ndMobile)
        {
            this.ndMobile = ndMobile;
            // On a new instance the field initializer has just set ImgConn to null, so this branch
            // always runs here.
            if (ImgConn == null)
            {
                ImgConn = new SQLiteConnection("Data Source=" + connstr + ";Version=3");

                ImgConn.Open();
            }
            // Fills the three parameter names that UpdatePhoto looks up by the photo's Format.
            formatsDic.Clear();
            formatsDic.Add(PhotoFormats.Medium, "@MEDIUM");
            formatsDic.Add(PhotoFormats.Original, "@ORIGINAL");
            formatsDic.Add(PhotoFormats.Thumbnail, "@THUMBNAIL");
            m_state = PriviZo.Mobile.iPhone.DBStates.Free;
        }

        /// <summary>
        /// Only closes ImgConn, and any error from Close is ignored. The connection object stays
        /// assigned, so calling Dispose again or calling Open afterwards still works against the
        /// same object.
        /// </summary>
        public void Dispose()
        {
            if (ImgConn != null)
            {
                try
                {
                    ImgConn.Close();
                }
                catch { }
            }
        }


        /// <summary>
        /// 创建ImageDB
        /// </summary>
        /// <param name="iphoneVersion">需要创建的版本</param>
        /// <returns>true创建成功，否则失败</returns>
        public bool CreateImageDB(string iphoneVersion)
        {
            // Builds the tables on the connection opened by the constructor.
            return CreateImageDB(ImgConn, iphoneVersion);
        }

        /// <summary>
        /// A null conn is resolved to ImgConn inside each per-version creator. Every script starts
        /// with DROP TABLE IF EXISTS, so running it on a database that already holds photos removes
        /// them.
        /// </summary>
        public bool CreateImageDB(SQLiteConnection conn, string iphoneVersion)
        {
            bool created = false;
            // Null or empty input skips all schema work and returns false.
            if (!string.IsNullOrEmpty(iphoneVersion))
            {
                // Matching uses the major version, the number before the first dot, so "10.0"
                // selects the 4.x schema as every version from 4 on does. A string that starts
                // with no number creates nothing and returns false.
                int major;
                int.TryParse(iphoneVersion.Split('.')[0], out major);
                if (major == 1)
                {
                    // Version 1 runs CreateDBSql1X, which recreates ABImage with record_id,
                    // format, the four crop values and data.
                    created = CreateImageDB_For_1X(conn);
                }
                else if (major == 2)
                {
                    // Version 2 recreates the same ABImage columns through CreateDBSql2X.
                    created = CreateImageDB_For_2X(conn);
                }
                else if (major == 3)
                {
                    // Version 3 shares the 2.x script, so 2.x and 3.x databases get the identical
                    // ABImage table.
                    created = CreateImageDB_For_3X(conn);
                }
                else if (major >= 4)
                {
                    // Any major version of 4 or above, for example "7.1" giving 7, recreates
                    // ABFullSizeImage and ABThumbnailImage. It also recreates their unique
                    // indexes: one on record_id, the other on record_id with format.
                    created = CreateImageDB_For_4x(conn);
                }
            }
            // Stays false when no branch ran, e.g. for major 0 from a failed parse.
            return created;
        }
        /// <summary>
        /// 创建iOS1.x版本的ImageDB
        /// </summary>
        /// <returns>true创建成功，否则失败</returns>
        private bool CreateImageDB_For_1X(SQLiteConnection conn)
        {
            // Lets callers pass null and still reach the constructor's connection; the same
            // fallback appears in each creator.
            if (conn == null)
            {
                conn = ImgConn;
            }
            try
            {
                // The two-argument ExecuteNonQuery opens the connection if it is closed, then runs
                // the whole multi-statement script as one command.
                ExecuteNonQuery(conn, CreateDBSql1X);
                return true;
            }
            catch
            {
                // Any SQLite error while dropping or creating becomes false; the exception itself
                // is not kept.
                return false;
            }
        }

        /// <summary>
        /// 创建iOS2.x版本的ImageDB
        /// </summary>
        /// <returns>true创建成功，否则失败</returns>
        private bool CreateImageDB_For_2X(SQLiteConnection conn)
        {
            if (conn == null)
            {
                conn = ImgConn;
            }
            try
            {
                ExecuteNonQuery(conn, CreateDBSql2X);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建iOS3.x版本的ImageDB
        /// </summary>
        /// <returns>true创建成功，否则失败</returns>
        private bool CreateImageDB_For_3X(SQLiteConnection conn)
        {
            if (conn == null)
            {
                conn = ImgConn;
            }
            try
            {
                // Deliberately the 2.x script; see CreateImageDB.
                ExecuteNonQuery(conn, CreateDBSql2X);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建iOS4.x版本的ImageDB
        /// </summary>
        /// <returns>true创建成功，否则失败</returns>
        private bool CreateImageDB_For_4x(SQLiteConnection conn)
        {
            if (conn == null)
            {
                conn = ImgConn;
            }
            try
            {
                // Runs the drops and creates for both tables and both unique indexes in one
                // command.
                ExecuteNonQuery(conn, CreateDBSql4x);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取一个试图中指定格式的照片
        /// </summary>
        /// <param name="record_id">record_id</param>
        /// <param name="type">希望得到的大小</param>
        /// <returns>照片。没有则返回null</returns>
        public Photo GetPhoto(int record_id, PhotoFormats type)
        {
            // ImgConn is not null after construction, so this overload always takes the
            // sqlite_master check in the next method rather than the VersionNumber test.
            return GetPhoto(record_id, type, ImgConn);
        }

        /// <summary>
        /// 2011年11月29日15:45:40 修改获取缩略图逻辑，以兼容4s/4 的情况
        /// </summary>
        /// <param name="record_id"></param>
        /// <param name="type"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public Photo GetPhoto(int record_id, PhotoFormats type, SQLiteConnection conn)
        {
            // The layout is chosen in two ways. With a null conn it follows the device version
            // (400 or more means the split tables). With a given conn it looks for a table named
            // ABThumbnailImage in that database, so the same code can read a file from either
            // layout.
            bool isIos4;
            if (conn == null)
            {
                conn = ImgConn;
                if (ndMobile.VersionNumber < 400)
                {
                    isIos4 = false;
                }
                else
                {
                    isIos4 = true;//4x头像处理
                }
            }
            else
            {
                // CheckHasData returns true when the sqlite_master query yields a row. A query
                // error also counts as false, which sends the read to ABImage.
                isIos4 = CheckHasData(Isios4ImageDBSql, conn);
            }
            this.m_state = PriviZo.Mobile.iPhone.DBStates.Locked;


            // Stays null when no row matches, and that null is what the caller receives for "no
            // photo".
            Photo rel = null;
            if (!isIos4)
            {

                // The record_id and the enum's integer value are formatted into the SQL. The query
                // reads format, crop_x, crop_y, crop_width, crop_height and data from ABImage, in
                // the order the GetInt32 indexes below expect.
                using (SQLiteCommand cmd = new SQLiteCommand(string.Format(SelectOnePersonPhotoSql, record_id, (int)type), conn))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())//自动索猫测试改造
                    {
                        // If several rows match, each one replaces rel, so the last row read is
                        // returned.
                        while (reader.Read())
                        {
                            rel = new Photo();
                            rel.Format = (PhotoFormats)reader.GetInt32(0);
                            rel.InnerX = reader.GetInt32(1);
                            rel.InnerY = reader.GetInt32(2);
                            rel.InnerWidth = reader.GetInt32(3);
                            rel.InnerHeight = reader.GetInt32(4);
                            // The Bitmap is built over the MemoryStream from GetDataStream and
                            // keeps reading from it, so the stream is left undisposed here.
                            rel.Data = new System.Drawing.Bitmap(GetDataStream(reader, 5));
                        }
                    }
                }
            }
            else
            {
                // Any type other than these three cases runs no query and returns null.
                switch (type)
                {
                    //原图
                    case PhotoFormats.Original:
                        // ABFullSizeImage has one row per record_id (unique index), so the format
                        // is not part of the query.
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format(SelectPersonSourcePhotoSql4x, record_id), conn))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())//自动索猫测试改造
                            {
                                while (reader.Read())
                                {
                                    // Only three crop values exist in the full-size table, so
                                    // InnerHeight is not assigned in this branch.
                                    rel = new Photo();
                                    rel.Format = PhotoFormats.Original;
                                    rel.InnerX = reader.GetInt32(0);
                                    rel.InnerY = reader.GetInt32(1);
                                    rel.InnerWidth = reader.GetInt32(2);
                                    // Column 3 is data, the fourth column of
                                    // SelectPersonSourcePhotoSql4x.
                                    rel.Data = new System.Drawing.Bitmap(GetDataStream(reader, 3));
                                }
                            }
                        }
                        break;

                    //缩略图
                    case PhotoFormats.Thumbnail:
                    case PhotoFormats.Medium:
                        // The thumbnail query first looks for a row with the requested format
                        // number ({1}) and non-null data. If there is none and {1} is 1, it reads
                        // format 4 instead. For example, with record_id 12 and no format-1 row, it
                        // returns the format-4 row of record 12, the number UpdatePhoto writes for
                        // Medium on "iPhone3,1".
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format(SelectPersonThumbPhotoSqlIos4, record_id, (int)type), conn))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())//自动索猫测试改造
                            {
                                while (reader.Read())
                                {
                                    rel = new Photo();
                                    // Format is set to the requested type even when the format-4
                                    // fallback row supplied the data.
                                    rel.Format = type;
                                    // The query selects only data, so column 0 is the image and no
                                    // crop values are set.
                                    rel.Data = new System.Drawing.Bitmap(GetDataStream(reader, 0));
                                }
                            }
                        }
                        break;
                }
            }
            // Marks the database idle again once the reader and command have been disposed.
            m_state = PriviZo.Mobile.iPhone.DBStates.Free;

            return rel;
        }


        /// <summary>
        /// 获取SQL赛选区图片流
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnIndex">字段索引</param>
        /// <returns>数据流</returns>
        static MemoryStream GetDataStream(SQLiteDataReader reader, int columnIndex)
        {
            // Copies the blob column into memory 2 KB at a time. GetBytes returns how many bytes
            // it copied from fieldOffset, and 0 once the offset reaches the end. A 5000-byte blob,
            // for example, is read as 2048, 2048, 904, then 0.
            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            MemoryStream stream = new MemoryStream();

            while ((bytesRead = reader.GetBytes(columnIndex, fieldOffset, buffer, 0, buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, (int)bytesRead);
                // Moving the offset by the bytes just copied makes the next GetBytes continue
                // where this one stopped.
                fieldOffset += bytesRead;
            }
            // The stream is returned at its start, where the Bitmap built from it reads, and is not
            // disposed here. The Bitmap keeps using it.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// 更新一个联系人的照片
        /// </summary>
        /// <param name="record_id">record_id</param>
        /// <param name="srcImg">源照片，要求用于photo的带时间的宽为50高为73，原图的不带预览区，为75</param>
        /// <returns>true成功，否则失败</returns>
        public bool UpdatePhoto(int record_id, Photo srcImg)
        {
            // Uses the constructor's connection and, through the next overload, JPEG encoding.
            return UpdatePhoto(record_id, srcImg, ImgConn);
        }

        public bool UpdatePhoto(int record_id, Photo srcImg, SQLiteConnection conn)
        {
            // JPEG is the default encoding for the stored bytes.
            return UpdatePhoto(record_id, srcImg, conn, ImageFormat.Jpeg);
        }

        /// <summary>
        /// 更新一个联系人的照片
        /// </summary>
        /// <param name="record_id">record_id</param>
        /// <param name="srcImg">源照片，要求用于photo的带时间的宽为50高为73，原图的不带预览区，为75</param>
        /// <returns>true成功，否则失败</returns>
        public bool UpdatePhoto(int record_id, Photo srcImg, SQLiteConnection conn, ImageFormat imgType)
        {
            // A null conn falls back to ImgConn. Unlike GetPhoto, the layout here always comes
            // from ndMobile.VersionNumber, never from inspecting the given database.
            if (conn == null)
            {
                conn = ImgConn;
            }
            // Set before any work; the finally block below returns it to Free on success and on
            // failure.
            m_state = PriviZo.Mobile.iPhone.DBStates.Locked;

            bool state;
            try
            {
                // Below 400 the photo goes into ABImage with all four crop values.
                if (ndMobile.VersionNumber < 400)
                {
                    List<SQLiteParameter> parms = new List<SQLiteParameter>();
                    SQLiteParameter p0 = new SQLiteParameter();
                    p0.DbType = DbType.Binary;
                    // The parameter name, e.g. "@MEDIUM" for Medium, must equal the text placed
                    // into the SQL as {6} so the blob binds to it.
                    p0.ParameterName = formatsDic[srcImg.Format];
                    // The Image is encoded with imgType through a temporary file; see GetImgByte.
                    p0.Value = GetImgByte(srcImg.Data, imgType);
                    parms.Add(p0);
                    // UpdateContactPhotoSql deletes any row for this record_id and format, then
                    // inserts the new one. Formatting {6} as the parameter name leaves, for
                    // example, "@ORIGINAL" in the VALUES list, where SQLite substitutes p0's
                    // bytes.
                    this.ExecuteNonQuery(conn, string.Format(UpdateContactPhotoSql,
                        record_id,
                        (int)srcImg.Format,
                        srcImg.InnerX, srcImg.InnerY, srcImg.InnerWidth, srcImg.InnerHeight, formatsDic[srcImg.Format]), parms);
                }
                else
                {
                    // The format number written to ABThumbnailImage is set explicitly below rather
                    // than taken from the enum value.
                    int format = 0;
                    switch (srcImg.Format)
                    {
                        //原图
                        case PhotoFormats.Original:
                            // The full-size row keeps crop_x, crop_y and crop_width; InnerHeight
                            // is not stored because that table has no crop_height column.
                            List<SQLiteParameter> parms1 = new List<SQLiteParameter>();
                            SQLiteParameter p1 = new SQLiteParameter();
                            p1.DbType = DbType.Binary;
                            p1.ParameterName = formatsDic[srcImg.Format];
                            p1.Value = GetImgByte(srcImg.Data, imgType);
                            parms1.Add(p1);
                            // Deletes the record's ABFullSizeImage row and inserts the new one.
                            // {4} becomes the parameter name, so data binds to p1.
                            this.ExecuteNonQuery(conn, string.Format(UpdateContactSourcePhotoSql4x,
                           record_id,
                           srcImg.InnerX,
                           srcImg.InnerY,
                           srcImg.InnerWidth, formatsDic[srcImg.Format]), parms1);
                            break;

                        //缩略图
                        case PhotoFormats.Thumbnail:
                        case PhotoFormats.Medium:
                            // Both thumbnail sizes share the delete-then-insert script on
                            // ABThumbnailImage keyed by record_id and format.
                            string sql = UpdateContactThumbPhotoSql4x;

                            // Thumbnail is stored as format 0 and Medium as format 1 on every
                            // device except the one tested next.
                            if (srcImg.Format == PhotoFormats.Thumbnail)
                            {
                                format = 0;
                            }
                            else if (srcImg.Format == PhotoFormats.Medium)
                            {
                                format = 1;
                            }

                            // When DeviceType is exactly "iPhone3,1", Medium is stored as format
                            // 4. GetPhoto finds it through its fallback from 1 to 4. Thumbnail
                            // stays 0.
                            if (ndMobile.DeviceType == "iPhone3,1")
                            {
                                if (srcImg.Format == PhotoFormats.Medium)
                                {
                                    format = 4;
                                }
                                else if (srcImg.Format == PhotoFormats.Thumbnail)
                                {
                                    format = 0;
                                }
                            }

                            List<SQLiteParameter> parms = new List<SQLiteParameter>();
                            SQLiteParameter p0 = new SQLiteParameter();
                            p0.DbType = DbType.Binary;
                            p0.ParameterName = formatsDic[srcImg.Format];
                            p0.Value = GetImgByte(srcImg.Data, imgType);
                            parms.Add(p0);
                            // For example, Medium for record_id 12 on "iPhone3,1" runs "DELETE ...
                            // record_id = 12 AND format = 4" and then inserts (12, 4, @MEDIUM),
                            // with @MEDIUM bound to p0's bytes.
                            this.ExecuteNonQuery(conn, string.Format(sql, record_id, format, formatsDic[srcImg.Format]), parms);
                            break;
                    }
                }
                // Reached only when encoding and SQL raised nothing.
                state = true;
            }
            catch
            {
                // Any exception counts as failure: a null photo or image, a format missing from
                // formatsDic, an encoding error, a closed connection or an SQL error. The
                // exception itself is dropped.
                state = false;
            }
            finally
            {
                m_state = PriviZo.Mobile.iPhone.DBStates.Free;
            }
            return state;
        }


        /// <summary>
        /// 删除一个记录中的图片
        /// </summary>
        /// <param name="record_id">record_id</param>
        /// <returns>true成功，否则失败</returns>
        public bool DeletePhoto(int record_id)
        {
            // Deletes on the constructor's connection.
            return DeletePhoto(record_id,ImgConn);
        }

        public bool DeletePhoto(int record_id,SQLiteConnection conn)
        {
            if (conn == null)
            {
                conn = ImgConn;
            }
            // Set before the delete; the finally block restores Free on both success and failure.
            m_state = PriviZo.Mobile.iPhone.DBStates.Locked;
            try
            {
                // As in UpdatePhoto, the layout comes from VersionNumber. Below 400 only ABImage
                // rows go, for every format of the record.
                if (ndMobile.VersionNumber < 400)
                {
                    ExecuteNonQuery(conn, string.Format(DeleteContactImgSql, record_id));
                }
                else
                {
                    // Removes the record from both the full-size and the thumbnail table in one
                    // command.
                    ExecuteNonQuery(conn, string.Format(DeleteContactImgSql4x, record_id));
                }
                // A record_id with no rows still returns true, because a DELETE that matches
                // nothing does not fail.
                return true;
            }
            catch
            {
                // Only an exception from the SQL (or from opening the connection) gives false.
                return false;
            }
            finally
            {
                m_state = PriviZo.Mobile.iPhone.DBStates.Free;
            }
        }
        /// <summary>
        /// 获取图片库中所有指定大小的图片
        /// 提醒调用者使用完在释放
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>

        public SortedList<int, System.Drawing.Image> GetAllImg(PhotoFormats type)
        {
            // Reads on the constructor's connection.
            return GetAllImg(type, ImgConn);
        }

        /// <summary>
        /// Returns one decoded image per record_id for the given format, keyed and ordered by
        /// record_id. It always queries ABImage, whatever the device version.
        /// </summary>
        public SortedList<int, System.Drawing.Image> GetAllImg(PhotoFormats type, SQLiteConnection conn)
        {
            if (conn == null)
            {
                conn = ImgConn;
            }
            // Locked for the whole read and decode; the finally block resets it.
            m_state = PriviZo.Mobile.iPhone.DBStates.Locked;
            SortedList<int, System.Drawing.Image> list = new SortedList<int, System.Drawing.Image>();
            try
            {
                // A fresh GUID without hyphens (32 hex digits) names the temporary table, so
                // repeated or overlapping calls never reuse a name. The script copies ABImage rows
                // of the requested format into it, selects them and drops it.
                DataTable rs = ExecuteDataTable(conn, string.Format(SelectAllSql, System.Guid.NewGuid().ToString().Replace("-", ""), (int)type));
                // ExecuteDataTable passes SQL errors on, so a failed query gives null below.
                foreach (DataRow dr in rs.Rows)
                {
                    // A NULL data column cannot be cast to byte[]; the resulting exception is
                    // handled by the catch below.
                    byte[] data = (byte[])dr["data"];
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(data);

                    // The MemoryStream stays open for as long as the bitmap exists, which needs
                    // its source stream.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ms);


                    // SortedList.Add throws on a repeated record_id. The catch below then returns
                    // null for the whole call and disposes the bitmaps already listed.
                    list.Add(Convert.ToInt32(dr["record_id"]), bitmap);
                }
                // An empty list, not null, means the query succeeded but no row had this format.
                return list;
            }
            catch
            {
                // Callers own the returned Bitmaps and must dispose them; null means the query,
                // decoding or adding failed.
                foreach (System.Drawing.Image image in list.Values)
                {
                    // Bitmaps already decoded before the failure are released here, so a failed
                    // call leaves no partial results.
                    image.Dispose();
                }
                return null;
            }
            finally
            {
                // Runs after both the normal return and the null return.
                m_state = PriviZo.Mobile.iPhone.DBStates.Free;
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void Close()
        {
            // Skipped when already closed, so it can be called any number of times.
            if (ImgConn != null && ImgConn.State != ConnectionState.Closed)
            {
                ImgConn.Close();
            }
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public void Open()
        {
            // Reopens the connection after Close or Dispose; it does nothing when already open.
            if (ImgConn != null && ImgConn.State != ConnectionState.Open)
            {
                ImgConn.Open();
            }
        }

        #region private

        /// <summary>
        /// 执行一个查询并返回单格结果
        /// </summary>
        /// <param name="commandText">sql</param>
        /// <returns>结果</returns>
        object ExecuteScalar(SQLiteConnection conn, string commandText)
        {
            // Returns the first column of the first row, or null when the query yields no rows.
            // The connection must already be open.
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = commandText;
            object val = cmd.ExecuteScalar();
            cmd.Dispose();
            return val;
        }

        /// <summary>
        /// Loads every row of the query's last result set into a new DataTable.
        /// </summary>
        DataTable ExecuteDataTable(SQLiteConnection conn, string sql)
        {
            SQLiteDataAdapter adapter = null;
            DataTable rel = new DataTable();

            try
            {
                // DbDataAdapter.Fill opens a closed connection itself and closes it again
                // afterwards, so this works whether or not ImgConn is open.
                adapter = new SQLiteDataAdapter(sql, conn);

                adapter.Fill(rel);
            }
            catch
            {
                // A failed query is passed on, so the caller can tell it from no rows.
                throw;
            }
            finally
            {
                if (adapter != null)
                {
                    // The adapter is disposed on both success and rethrow.
                    adapter.Dispose();
                }
            }
            // A query with no rows gives an empty table.
            return rel;
        }
        /// <summary>
        /// 执行一个没有返回结果的sql
        /// </summary>
        /// <param name="commandText">sql</param>
        /// <returns>影响行数</returns>
        private int ExecuteNonQuery(SQLiteConnection conn, string commandText)
        {
            // Used for schema scripts and deletes, so it opens a closed connection instead of
            // failing.
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = commandText;
            if (conn.State == ConnectionState.Closed) conn.Open();
            // The result is the affected-row count SQLite reports for the command.
            int rel = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return rel;
        }

        /// <summary>
        /// Unlike the two-argument overload, this one does not open the connection, so it needs an
        /// open conn; UpdatePhoto catches the error otherwise.
        /// </summary>
        private int ExecuteNonQuery(SQLiteConnection conn, string commandText, List<SQLiteParameter> parms)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = commandText;
            // Each parameter's name must match a token such as "@MEDIUM" in commandText for its
            // value to be used.
            foreach (SQLiteParameter parm in parms)
            {
                cmd.Parameters.Add(parm);
            }
            int rel = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return rel;
        }

        /// <summary>
        /// 图片保存成为byte
        /// </summary>
        /// <param name="srcImg">待保存图片</param>
        /// <param name="imgType">需要保存的图片模式</param>
        /// <returns>byte</returns>
        private byte[] GetImgByte(Image srcImg, ImageFormat imgType)
        {
            // The image is encoded through a temporary file and read back into memory as the byte
            // array that is stored. The file is deleted afterwards.
            string tempfile = System.IO.Path.GetTempFileName();
            try
            {
                // GetTempFileName has already created an empty file; Save overwrites it with the
                // image encoded as imgType.
                srcImg.Save(tempfile, imgType);
                using (FileStream fs = new FileStream(tempfile, FileMode.Open, FileAccess.Read))
                {
                    // The array is sized to the encoded file, so it holds exactly the bytes that
                    // Save wrote.
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, (int)fs.Length);
                    fs.Close();
                    return bytes;
                }
            }
            finally
            {
                // The finally block deletes the temporary file even when Save or the read throws.
                File.Delete(tempfile);
            }
        }

        /// <summary>
        /// 判断查询结果是否为空
        /// </summary>
        /// <param name="sql">sql</param>
        /// <param name="conn">con</param>
        private bool CheckHasData(string sql, SQLiteConnection conn)
        {
            // Answers "did the query return at least one row". Any error while running or reading
            // it is swallowed and gives false.
            bool rel = false;
            SQLiteCommand com = new SQLiteCommand(sql, conn);
            IDataReader reader = null;
            try
            {
                // With Isios4ImageDBSql this yields a row only if the database has a table named
                // ABThumbnailImage.
                reader = com.ExecuteReader();
                if (reader.Read())
                {
                    rel = true;
                }
            }
            catch { }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed before the command is disposed, and only when
                    // ExecuteReader succeeded.
                    reader.Close();
                    reader.Dispose();
                }
                com.Dispose();
            }
            // false covers both "no rows" and "the query failed".
            return rel;
        }

        #endregion
    }
}
