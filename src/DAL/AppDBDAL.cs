/*
 * Creates and versions the local SQLite settings database. CheckDatabase reads the DBVersion row
 * from Configs. If no value comes back, it runs InitializeDatabase, which builds every table and
 * seeds the default settings as one command text. If the stored number is below dbVersion, it
 * calls UpdateDatabase instead. The version row is written with group 0, which keeps it out of the
 * list that AppConfigDAL.SelectAll returns.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Text;

namespace AViewer.DAL
{
    /// <summary>
    /// 本地数据库文件相关SQL
    /// </summary>
    class AppDBDAL
    {
        /// <summary>
        /// This schema version is written into the DBVersion row at creation and compared with the
        /// stored value on each check. Raising it sends existing databases to UpdateDatabase.
        /// </summary>
        private readonly int dbVersion = 1;

        /// <summary>
        /// 检查数据库是否已经初始化，返回true表示初始化完成，false则表示尚未初始化
        /// </summary>
        /// <returns></returns>
        internal bool CheckDatabase()
        {
            // The result is true only when the database was just created here. An existing
            // database returns false, whether or not it was upgraded.
            bool result = false;
            string sql = @"SELECT ConValue FROM Configs WHERE ConKey = @ConKey;";
            SqliteParameter[] commandParams = { new SqliteParameter("ConKey", "DBVersion") };
            var version = SQLiteHelper.ExecuteScalar(sql, commandParams);
            // A missing DBVersion row is taken to mean the schema was never built, so every table
            // is created and seeded.
            if (version == null)
            {
                InitializeDatabase();
                result = true;
            }
            else
            {
                // Convert.ToInt32 parses the stored text. For example, '1' compared with dbVersion
                // 1 leaves the database as it is.
                if (Convert.ToInt32(version) < dbVersion)
                {
                    UpdateDatabase();
                }
            }
            return result;
        }

        /// <summary>
        /// 初始化本地设置数据库
        /// </summary>
        private void InitializeDatabase()
        {
            StringBuilder sql = new StringBuilder();
            // ConKey is the primary key, so the seed INSERTs below would fail on duplicate keys
            // against an already seeded table. They run only on the path where no version row was
            // found.
            sql.AppendLine(@"CREATE TABLE IF NOT EXISTS Configs (
                                ConKey                 VARCHAR (32) PRIMARY KEY,
                                ConValue               NVARCHAR (32),
                                ConGroup               NVARCHAR (32)
                            );");
            //系统
            int group = 0;
            // Values are formatted straight into the SQL text. For example, dbVersion 1 and group
            // 0 give VALUES ('DBVersion','1','0').
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('DBVersion','{0}','{1}');", dbVersion, group));
            //基本设置
            group = 1;
            // The group variable stays the same for every INSERT of a block until it is reassigned
            // before the next block.
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('AppLanguage','中文','{0}');", group));
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('HistoryLimit','2','{0}');", group));
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('SaveFileInFolderTree','true','{0}');", group));
            //阅读器相关
            group = 2;
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('ZoomModeOnOpen','0','{0}');", group));
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('ShowNavigate','false','{0}');", group));
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('JumpToClose','true','{0}');", group));
            // 60 is written unquoted, unlike the other values. Because NVARCHAR gives the column
            // text affinity, SQLite still stores it as text.
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('ZoomPercentage',60,'{0}');", group));
            //加密相关
            group = 3;
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('Algorithm','0','{0}');", group));
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('ReceiverFolder','true','{0}');", group));
            //协同管理
            group = 4;
            sql.AppendLine(string.Format(@"INSERT INTO Configs (ConKey, ConValue, ConGroup) VALUES ('AutoAddContact','true','{0}');", group));

            // Users holds one row per UserID. Text columns default to an empty string, IsContact
            // defaults to 1, and JoinDate defaults to SQLite's current date().
            sql.AppendLine(@"CREATE TABLE IF NOT EXISTS Users (
                                UserID                 VARCHAR (32) PRIMARY KEY,
                                IDName                 VARCHAR (12) DEFAULT '',
                                UserChainID            VARCHAR (32) DEFAULT '',
                                RealName               NVARCHAR (50) DEFAULT '',
                                NickName               NVARCHAR (50) DEFAULT '',
                                MobileNumber           VARCHAR (13) DEFAULT '',
                                Email                  NVARCHAR (50) DEFAULT '',
                                Comment                NVARCHAR (32) DEFAULT '',
                                Face                   BLOB,
                                IsContact              INTEGER       DEFAULT (1),
                                JoinDate               DATE          DEFAULT (date()),
                                LicenseExpiration      DATE,
                                PublicKey              VARCHAR (410) DEFAULT ''
                            );");

            // LinkOrgs has no primary key, so the same user and organization pair can be stored
            // more than once.
            sql.AppendLine(@"CREATE TABLE IF NOT EXISTS LinkOrgs (
                                UserID                 VARCHAR (32) DEFAULT '',
                                OrgID                  VARCHAR (32) DEFAULT '',
                                OrgName                NVARCHAR (50) DEFAULT '',
                                ParentOrgID            VARCHAR (32) DEFAULT '',
                                JoinDate               DATE          DEFAULT (date())
                            );");

            // RecentFiles is keyed by full path, which the ON CONFLICT(FullName) upsert in
            // RecentFileDAL.Save relies on.
            sql.AppendLine(@"CREATE TABLE RecentFiles (
                                FullName          NVARCHAR (1100) PRIMARY KEY,
                                IsCollected       INTEGER (1)     DEFAULT (0),
                                UnShow            INTEGER (1)     DEFAULT (1),
                                FileCoverImage    BLOB,
                                LeaveAt           DOUBLE,
                                ZoomPercentage    INTEGER,
                                LastOpenTime      DATE
                            );");

            // Watermark templates are keyed by Name, with BeUsed defaulting to 0 and Sort to 1.
            sql.AppendLine(@"CREATE TABLE WaterMarkSettings (
                                Name       NVARCHAR (50)  PRIMARY KEY,
                                Template   NVARCHAR (1000),
                                BeUsed     INTEGER (1)    DEFAULT (0),
                                Sort       INTEGER        DEFAULT (1)
                            );");

            // Every statement built above goes to SQLiteHelper as a single command text, so
            // creation and seeding happen in one call.
            SQLiteHelper.ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// 本地数据库升级处理
        /// </summary>
        private void UpdateDatabase()
        {
        }
    }
}
