/*
 * Keeps the reading history in the RecentFiles table, one row per full file path. Save upserts a
 * file's state. SelectAll first deletes entries older than a cutoff, then loads the rest as
 * FileModel objects with file existence and cover image resolved. Delete, UnShowFiles and
 * UpdateCollectFiles paste their fullNames argument directly into an IN (...) clause, so the
 * caller passes the names already quoted and comma-separated.
 */
using AViewer.Entitys;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AViewer.DAL
{
    /// <summary>
    /// 最近浏览的文件SQL
    /// </summary>
    class RecentFileDAL
    {
        internal void Delete(string fullNames)
        {
            // fullNames is inserted as it stands. For example, 'a.pdf','b.pdf' gives IN
            // ('a.pdf','b.pdf').
            string sql = @"DELETE FROM RecentFiles WHERE FullName IN (" + fullNames + ");";
            SQLiteHelper.ExecuteNonQuery(sql);
        }
        internal void DeleteAll()
        {
            string sql = @"DELETE FROM RecentFiles;";
            SQLiteHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 保存或更新浏览历史
        /// </summary>
        /// <param name="entity"></param>
        internal void Save(FileModel entity)
        {
            // On an existing path every column except FileCoverImage is overwritten, so the cover
            // stored by the first insert is kept.
            string sql = @"INSERT INTO RecentFiles (FullName, IsCollected, UnShow, FileCoverImage, LeaveAt, ZoomPercentage, LastOpenTime) VALUES (@FullName, @IsCollected, @UnShow, @FileCoverImage, @LeaveAt, @ZoomPercentage, @LastOpenTime) ON CONFLICT(FullName) DO UPDATE SET IsCollected=excluded.IsCollected, UnShow=excluded.UnShow, LeaveAt=excluded.LeaveAt, ZoomPercentage=excluded.ZoomPercentage, LastOpenTime=excluded.LastOpenTime;";
            SqliteParameter[] parameters = {
                new SqliteParameter("@FullName",DbType.String){Value=entity.FileInfo.FullName},
                new SqliteParameter("@IsCollected",DbType.Int16){Value=entity.IsCollected},
                new SqliteParameter("@UnShow",DbType.Int16){Value=entity.UnShow},
                new SqliteParameter("@FileCoverImage",DbType.Binary){Value=entity.CoverImage==null?new byte[0]:entity.CoverImage},
                new SqliteParameter("@LeaveAt",DbType.Int32){Value=entity.LeaveAt},
                new SqliteParameter("@ZoomPercentage",DbType.Int32){Value=entity.ZoomPercentage},
                new SqliteParameter("@LastOpenTime",DbType.DateTime){Value=entity.LastOpenTime}
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// 获取文件的历史记录条数
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal int Count(string filename)
        {
            string sql = @"SELECT COUNT(*) FROM RecentFiles WHERE FullName = @FullName;";
            SqliteParameter[] commandParams =
            {
                new SqliteParameter("@FullName",DbType.String){Value=filename }
            };
            // FullName is the primary key, so this count is 0 or 1.
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar(sql, commandParams));
        }

        /// <summary>
        /// 查询并整理浏览历史
        /// </summary>
        /// <returns></returns>
        internal List<FileModel> SelectAll(DateTime date)
        {
            //查询所有浏览历史文件
            string sql = @"DELETE FROM RecentFiles WHERE LastOpenTime < @LastOpenTime;SELECT * FROM RecentFiles ORDER BY LastOpenTime DESC;";
            SqliteParameter[] commandParams =
            {
                new SqliteParameter("@LastOpenTime",DbType.DateTime){Value=date }
            };
            // One command both prunes rows whose LastOpenTime is before date and selects what
            // remains, so reading the history also trims it. The rows returned come from the
            // SELECT, because the DELETE yields no result set.
            var datas = SQLiteHelper.Select(sql, commandParams);

            var fileModels = new List<FileModel>();
            foreach (var data in datas)
            {
                string filename = data["FullName"].ToString();
                FileModel fileModel = new FileModel()
                {
                    FileInfo = new System.IO.FileInfo(filename),
                    IsCollected = Convert.ToBoolean(data["IsCollected"]),
                    LeaveAt = Convert.ToInt32(data["LeaveAt"]),
                    ZoomPercentage = Convert.ToInt32(data["ZoomPercentage"]),
                    UnShow = Convert.ToBoolean(data["UnShow"]),
                    LastOpenTime = DateTime.Parse(data["LastOpenTime"].ToString()),
                    CoverImage = (byte[])data["FileCoverImage"],
                };
                fileModel.Exists = fileModel.FileInfo.Exists;
                if (fileModel.CoverImage.Length != 0) fileModel.Cover = BackgroundAction.BytesToBitmapImage(fileModel.CoverImage);
                fileModels.Add(fileModel);
            }
            // The SQL already orders by LastOpenTime, but sorting again here orders by the parsed
            // DateTime value rather than by the stored text.
            return fileModels.OrderByDescending(f => f.LastOpenTime).ToList();
        }

        internal void UnShowFiles(string fullNames)
        {
            // Hidden files are only flagged with UnShow = 1 and remain in the table.
            string sql = @"UPDATE RecentFiles SET UnShow = 1 WHERE FullName IN (" + fullNames + ");";
            SQLiteHelper.ExecuteNonQuery(sql);
        }
        internal void UpdateCollectFiles(bool collect, string fullNames)
        {
            // bool formats as True or False, which SQLite reads as the keywords TRUE and FALSE,
            // that is 1 and 0.
            string sql = string.Format(@"UPDATE RecentFiles SET IsCollected = {0} WHERE FullName IN ({1});", collect, fullNames);
            SQLiteHelper.ExecuteNonQuery(sql);
        }
    }
}
