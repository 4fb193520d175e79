/*
 * Reads and writes watermark settings in the WaterMarkSettings table, keyed by Name. Template
 * holds the settings as JSON text, BeUsed marks a setting as in use, and Sort sets the display
 * order. The entry with Sort = 0 acts as the default: InsertDefault seeds it and Delete turns it
 * back on. SelectAll runs its query on a thread-pool thread and returns the list ordered by Sort.
 */
using AViewer.Entitys;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace AViewer.DAL
{
    internal class WaterMarkSettingDAL
    {
        internal async Task<List<WaterMarkSetting>> SelectAll()
        {
            List<WaterMarkSetting> entities = new List<WaterMarkSetting>();
            // Task.Run keeps the synchronous query off the calling (UI) thread. An exception
            // thrown by Select is raised again at the await.
            await Task.Run(() =>
            {
                List<Dictionary<string, object>> dicts = SQLiteHelper.Select("SELECT * FROM WaterMarkSettings");
                foreach (var item in dicts)
                {
                    WaterMarkSetting entity = new WaterMarkSetting
                    {
                        Name = item["Name"].ToString(),
                        Template = item["Template"].ToString(),
                        BeUsed = Convert.ToBoolean(item["BeUsed"]),
                        Sort= Convert.ToInt32(item["Sort"])
                    };

                    entities.Add(entity);
                }
            });
            // OrderBy is stable, so entries with equal Sort values keep the order the database
            // returned them in.
            return entities.OrderBy(f => f.Sort).ToList();
        }

        internal void UpdateUse(WaterMarkSetting setting)
        {
            // Changes only the row with this name; every other row keeps its BeUsed value.
            string sql = "UPDATE WaterMarkSettings SET BeUsed = @BeUsed WHERE Name=@Name;";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@BeUsed", DbType.Int16) { Value = setting.BeUsed },
                new SqliteParameter("@Name", DbType.String) { Value = setting.Name ?? string.Empty },
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        internal void Save(WaterMarkSetting entity)
        {
            // Sort is not part of the insert, so a new row gets the column's default. A row with
            // an existing name keeps its Sort and gets only Template and BeUsed replaced.
            string sql = "INSERT INTO WaterMarkSettings (Name, Template, BeUsed) VALUES (@Name, @Template, @BeUsed) " +
                "ON CONFLICT(Name) DO UPDATE SET Template=excluded.Template, BeUsed=excluded.BeUsed;";

            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@Name", DbType.String) { Value= entity.Name},
                new SqliteParameter("@Template", DbType.Int16) { Value = entity.Template },
                new SqliteParameter("@BeUsed", DbType.Int16) { Value = entity.BeUsed },
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Seeds the default template: a text watermark using the localized name and text, shown at
        /// the centre position, with BeUsed = 1 and Sort = 0. The values are inserted directly into
        /// the SQL text, so a quote in a resource string would break the statement.
        /// </summary>
        internal void InsertDefault()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("INSERT INTO WaterMarkSettings (Name, Template, BeUsed, Sort) VALUES ('{0}',",
            Application.Current.Resources["Text.DefaultName"]));
            // Doubled braces are string.Format escapes: "{{" becomes a literal "{", while "{0}" is
            // replaced by the localized default text.
            sb.Append(string.Format("'{{\"WaterMarkType\":0,\"TextContent\":\"{0}\",\"FontName\":\"微软雅黑\",\"FontSize\":\"20\",\"TextColor\":\"#FFE60012\",\"ImageFileName\":\"\",\"ImageScale\":100,\"Angle\":-30.0,\"Opacity\":50,\"PositionType\":0,\"Position\":{{\"P11\":false,\"P12\":false,\"P13\":false,\"P21\":false,\"P22\":true,\"P23\":false,\"P31\":false,\"P32\":false,\"P33\":false}}}}',",
                Application.Current.Resources["Text.DefaultTextContent"]));
            sb.Append("1, 0);");
            SQLiteHelper.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// After deleting a setting, the Sort = 0 entry is marked in use when no other one is, so a
        /// default stays selected when the deleted one was active.
        /// </summary>
        internal void Delete(WaterMarkSetting waterMarkSetting)
        {
            // The DELETE has to run first so that NOT EXISTS checks only the remaining rows. For
            // example, deleting the only active entry leaves no BeUsed = 1 row, so the Sort = 0
            // entry is switched on.
            string sql = "DELETE FROM WaterMarkSettings WHERE Name = @Name;UPDATE WaterMarkSettings SET BeUsed = 1 WHERE Sort=0 AND NOT EXISTS (SELECT 1 FROM WaterMarkSettings WHERE BeUsed = 1);";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@Name", DbType.String) { Value = waterMarkSetting.Name ?? string.Empty },
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }
    }
}
