/*
 * Runs SQL against the app.db SQLite file in the application data folder. Each call opens its own
 * connection from the shared connection string and closes it before returning. ExecuteReader is
 * the exception: it passes the open connection to the returned reader. Select turns every row into
 * a dictionary keyed by column name, while ExecuteNonQuery and ExecuteScalar return the
 * affected-row count and the first cell. Error handling differs by method: Select, ExecuteNonQuery
 * and ExecuteReader throw a new Exception carrying the original message, ExecuteScalar returns
 * null, and ExecuteNonQueryAsync writes the failure to the log.
 */
using CALRONOR.Tools;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace AViewer.DAL
{
    /// <summary>
    /// Stateless static helpers, so the data-access classes can call them from any thread without
    /// setup.
    /// </summary>
    internal class SQLiteHelper
    {
        /// <summary>
        /// Built once when the type is first used, by direct concatenation, so AppPath has to end
        /// with a path separator for the file to land inside that folder.
        /// </summary>
        private static readonly string database = "Data Source=" + AViewer.Service.Data.AppData.AppPath + "app.db";
        /// <summary>
        /// Because the method is async void, callers cannot await it or see failures. The
        /// connection opens synchronously, and only the statement itself runs asynchronously.
        /// </summary>
        internal static async void ExecuteNonQueryAsync(string sqlCommand)
        {

            using (var connection = new SqliteConnection(database))
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    try
                    {
                        connection.Open();

                        command.CommandText = sqlCommand;
                        await command.ExecuteNonQueryAsync();
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged here and not rethrown, because an exception escaping
                        // an async void method could not be caught by the caller.
                        Logger.WriteLog("本地数据库访问异常", ex.Message, ex.StackTrace);
                    }
                    finally
                    {
                        command.Dispose();
                        if (connection != null && connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
                connection.Dispose();
            }
        }

        /// <summary>
        /// 获取行列表
        /// </summary>
        /// <param name="sqlCommand">sql指令</param>
        /// <param name="parameters">参数集合</param>
        /// <returns>数据行集合</returns>
        internal static List<Dictionary<string, object>> Select(string sqlCommand, params SqliteParameter[] parameters)
        {
            // Stays empty and is returned as an empty list when the query matches no rows.
            var lstRecords = new List<Dictionary<string, object>>();
            using (var connection = new SqliteConnection(database))
            {
                using (var command = connection.CreateCommand())
                {
                    try
                    {
                        connection.Open();
                        command.CommandText = sqlCommand;
                        command.Parameters.AddRange(parameters);
                        // CloseConnection makes disposing the reader close the connection as well.
                        // The finally block closes it too if it is somehow still open.
                        using (var query = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (query.Read())
                            {
                                var record = new Dictionary<string, object>();
                                for (int i = 0; i < query.FieldCount; i++)
                                {
                                    // Values are the raw provider objects, so SQL NULL arrives as
                                    // DBNull. A result with two columns of the same name makes Add
                                    // throw, and that surfaces through the catch below.
                                    record.Add(query.GetName(i), query[i]);
                                }

                                lstRecords.Add(record);
                            }
                        }
                        return lstRecords;
                    }
                    catch (Exception ex)
                    {
                        // Callers get a plain Exception holding only the message text, whatever
                        // the provider's exception type was.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        if (connection != null && connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 执行SQL返回影响行数
        /// </summary>
        internal static int ExecuteNonQuery(string sqlCommand, params SqliteParameter[] parameters)
        {
            using (var connection = new SqliteConnection(database))
            {
                using (var command = connection.CreateCommand())
                {
                    try
                    {
                        connection.Open();
                        command.CommandText = sqlCommand;
                        command.Parameters.AddRange(parameters);
                        // The number of rows the statement changed, so an UPDATE matching nothing
                        // returns 0.
                        return command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        if (connection != null && connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 返回首行首列
        /// </summary>
        internal static object ExecuteScalar(string sqlCommand, params SqliteParameter[] parameters)
        {
            using (var connection = new SqliteConnection(database))
            {
                using (var command = connection.CreateCommand())
                {
                    try
                    {
                        connection.Open();
                        command.CommandText = sqlCommand;
                        command.Parameters.AddRange(parameters);
                        // Returns the first column of the first row, or null when the query yields
                        // no rows.
                        return command.ExecuteScalar();
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (connection != null && connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            // Reached only after a failure, so null means either that no row came back or that the
            // statement failed.
            return null;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it; closing the reader also closes
        /// the connection.
        /// </summary>
        internal static SqliteDataReader ExecuteReader(string sqlCommand, params SqliteParameter[] parameters)
        {
            // Declared outside the try so the catch block can release whatever was created before
            // the failure.
            SqliteConnection connection = null;
            SqliteCommand command = null;
            try
            {
                connection = new SqliteConnection(database);
                command = connection.CreateCommand();

                connection.Open();
                command.CommandText = sqlCommand;
                command.Parameters.AddRange(parameters);

                // On success the connection stays open and belongs to the returned reader, which
                // must be closed to release it.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // On failure nothing is handed out, so the command and connection are released
                // here before the error is rethrown.
                command?.Dispose();
                if (connection != null)
                {
                    connection.Close();
                }
                throw new Exception(ex.Message);
            }
        }
    }
}
