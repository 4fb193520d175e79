/*
 * Reads and writes the key/value rows of the Configs table through SQLiteHelper. SelectAll turns
 * each row whose ConGroup is not 0 into an AppConfig, so group 0 system rows such as the schema
 * version stay out of the list. Get and the single-key Update touch one row by key. The
 * parameterless Update writes every item held in AppData.Configs back in one batch.
 */
using AViewer.Entitys;
using AViewer.Service.Data;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace AViewer.DAL
{
    /// <summary>
    /// 存储AViewer通用参数的相关SQL
    /// </summary>
    class AppConfigDAL
    {
        /// <summary>
        /// 获取设置数据表中的所有通用配置
        /// </summary>
        /// <returns></returns>
        internal List<AppConfig> SelectAll()
        {
            // Group 0 holds system rows, so they are excluded, and ordering by ConGroup keeps the
            // settings of one group together.
            string sql = @"SELECT * FROM Configs WHERE ConGroup <> 0 ORDER BY ConGroup;";
            var data = SQLiteHelper.Select(sql);
            List<AppConfig> configs = new List<AppConfig>();
            foreach (var row in data)
            {
                AppConfig config = new AppConfig()
                {
                    Key = row["ConKey"].ToString(),
                    Value = row["ConValue"],
                    Group = System.Convert.ToInt16(row["ConGroup"])
                };
                configs.Add(config);
            }
            return configs;
        }

        /// <summary>
        /// Returns whatever SQLiteHelper.ExecuteScalar yields for the ConValue column, and the
        /// caller converts it to the type it needs.
        /// </summary>
        internal object Get(string configKey)
        {
            string sql = @"SELECT ConValue FROM Configs Where ConKey = @ConKey;";
            SqliteParameter[] parameters = { new SqliteParameter("@ConKey", DbType.String) { Value = configKey } };
            return SQLiteHelper.ExecuteScalar(sql, parameters);
        }

        /// <summary>
        /// 更新单个通用配置参数
        /// </summary>
        /// <param name="configKey"></param>
        /// <param name="configValue"></param>
        internal void Update(string configKey, object configValue)
        {
            string sql = @"UPDATE Configs SET ConValue = @ConValue WHERE ConKey = @ConKey;";
            SqliteParameter[] parameters =
            {
                new SqliteParameter("@ConValue", configValue?.ToString() ?? string.Empty),
                new SqliteParameter("@ConKey", configKey ?? string.Empty)
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// 保存通用配置参数
        /// </summary>
        internal void Update()
        {
            StringBuilder sql = new StringBuilder();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            int index = 0;
            foreach (var config in AppData.Configs.Items)
            {
                // Each statement gets its own numbered parameter names, so all statements can
                // share one parameter array in a single command. For example, the third item uses
                // @ConValue2 and @ConKey2.
                sql.AppendLine(string.Format(@"UPDATE Configs SET ConValue = @ConValue{0} WHERE ConKey = @ConKey{0};", index));
                parameters.Add(new SqliteParameter("@ConValue" + index, config.Value?.ToString() ?? string.Empty));
                parameters.Add(new SqliteParameter("@ConKey" + index, config.Key ?? string.Empty));
                index++;
            }
            SQLiteHelper.ExecuteNonQuery(sql.ToString(), parameters.ToArray());
        }

        internal void UpdateToDefault()
        {
            // Only AppLanguage is reset, and it gets the same value that
            // AppDBDAL.InitializeDatabase seeds.
            Update("AppLanguage", "中文");
        }
    }
}
