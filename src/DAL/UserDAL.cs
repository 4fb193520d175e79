/*
 * Stores User entities in the Users table through SQLiteHelper. Rows with IsContact = 1 are
 * contacts, and rows with IsContact = 0 hold the registered user of the application. Every read
 * goes through ExecuteReader, maps rows with SetUser and closes the reader afterwards, which also
 * releases its connection. When several rows match, each one overwrites the previous result, so
 * the last row read is returned.
 */
using AViewer.Entitys;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace AViewer.DAL
{
    internal class UserDAL
    {
        /// <summary>
        /// Inserts a new row or updates the existing one with the same UserID. A conflicting row
        /// keeps its stored IDName and RealName, because the update list leaves those two columns
        /// out.
        /// </summary>
        internal void SaveUser(User user)
        {
            if (string.IsNullOrEmpty(user.UserID))
            {
                // The new id is written back into the passed object, so the caller sees the key
                // the row was saved under.
                user.UserID = Guid.NewGuid().ToString();
            }

            string sql = "INSERT INTO Users (UserID, IDName, UserChainID, RealName, MobileNumber, Email, Comment, Face, LicenseExpiration, IsContact, PublicKey) " +
                "VALUES (@UserID, @IDName, @UserChainID, @RealName, @MobileNumber, @Email, @Comment, @Face, @LicenseExpiration, @IsContact, @PublicKey) " +
                "ON CONFLICT(UserID) DO UPDATE SET " +
                "UserChainID=excluded.UserChainID, MobileNumber=excluded.MobileNumber, Email=excluded.Email, Comment=excluded.Comment, Face=excluded.Face, LicenseExpiration=excluded.LicenseExpiration, IsContact=excluded.IsContact, PublicKey=excluded.PublicKey;";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@UserID", DbType.String) { Value= user.UserID},
                new SqliteParameter("@IDName", DbType.String) { Value = user.IDName },
                new SqliteParameter("@UserChainID", DbType.Binary) { Value = user.UserChainID },
                new SqliteParameter("@RealName", DbType.String) { Value = user.RealName},
                new SqliteParameter("@MobileNumber", DbType.String) { Value = user.MobileNumber },
                new SqliteParameter("@Email", DbType.String) { Value = user.Email },
                new SqliteParameter("@Comment", DbType.String) { Value = user.Comment },
                new SqliteParameter("@Face", DbType.Binary) { Value = user.Face },
                new SqliteParameter("@JoinDate", DbType.Date) { Value = user.JoinDate },
                new SqliteParameter("@LicenseExpiration", DbType.Date) { Value = user.LicenseExpiration},
                new SqliteParameter("@IsContact", DbType.Int16) { Value = user.IsContact },
                new SqliteParameter("@PublicKey", DbType.String) { Value = user.PublicKey }
            };
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        internal void DeleteUser(User user)
        {
            string sql = string.Empty;
            SqliteParameter[] parameters = new SqliteParameter[0];
            // A contact is removed by its UserID. For a non-contact user the statement has no
            // WHERE clause, so every row in Users is deleted, contacts included.
            if (user.IsContact)
            {
                sql = "DELETE FROM Users WHERE UserID = @UserID;";
                parameters = new SqliteParameter[]
                {
                    new SqliteParameter("@UserID", DbType.String) { Value = user.UserID ?? string.Empty },
                };
            }
            else
            {
                sql = "DELETE FROM Users";
            }
            SQLiteHelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Returns the passed object unchanged when no row matches.
        /// </summary>
        internal User ReloadContact(User contact)
        {
            string sql = "SELECT * FROM Users Where UserID = @UserID;";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@UserID", DbType.String) { Value= contact.UserID},
            };

            SqliteDataReader query = SQLiteHelper.ExecuteReader(sql, parameters);
            while (query.Read())
            {
                // A freshly built object replaces the reference, so the caller must use the return
                // value; the passed instance itself is never updated.
                contact = SetUser(query);
            }
            query.Close();
            return contact;
        }

        /// <summary>
        /// Returns null when no row matches. A null id is sent as an empty string, which matches
        /// only a row stored with an empty UserID.
        /// </summary>
        internal User GetUser(string userID)
        {
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@UserID", DbType.String) { Value = userID ?? string.Empty },
            };
            SqliteDataReader query = SQLiteHelper.ExecuteReader("SELECT * FROM Users Where UserID = @UserID;", parameters);
            User user = null;
            while (query.Read())
            {
                user = SetUser(query);
            }
            query.Close();
            return user;
        }

        internal User GetRegistedUser()
        {
            SqliteDataReader query = SQLiteHelper.ExecuteReader("SELECT * FROM Users Where IsContact = 0;");
            User user = null;
            while (query.Read())
            {
                user = SetUser(query);
            }
            // The reader is closed before SaveUser opens its own connection to insert the missing
            // user.
            query.Close();
            if (user == null)
            {
                // On an empty table the first call creates the registered user and stores it with
                // a fresh GUID, so later calls find that row.
                user = new User { IsContact = false };
                SaveUser(user);
            }

            return user;
        }

        internal ObservableCollection<User> SelectContacts()
        {
            // Returns an empty collection when there are no contacts. Rows come back in whatever
            // order SQLite returns them.
            SqliteDataReader query = SQLiteHelper.ExecuteReader("SELECT * FROM Users WHERE IsContact = 1 ");

            ObservableCollection<User> contacts = new ObservableCollection<User>();
            while (query.Read())
            {
                contacts.Add(SetUser(query));
            }
            query.Close();
            return contacts;
        }

        /// <summary>
        /// Reads each column by name, so the result must include all of these columns. Face must
        /// hold a blob, because a SQL NULL (DBNull) cannot be cast to byte[].
        /// </summary>
        private User SetUser(SqliteDataReader query)
        {
            User user = new User
            {
                UserID = query["UserID"].ToString(),
                IDName = query["IDName"].ToString(),
                UserChainID = query["UserChainID"].ToString(),
                RealName = query["RealName"].ToString(),
                MobileNumber = query["MobileNumber"].ToString(),
                Email = query["Email"].ToString(),
                Comment = query["Comment"].ToString(),
                Face = (byte[])query["Face"],
                IsContact = Convert.ToInt32(query["IsContact"]) == 1 ? true : false,
                PublicKey = query["PublicKey"].ToString(),
                JoinDate = Convert.ToDateTime(query["JoinDate"]),
            };
            // A NULL column becomes DBNull, whose text is empty. In that case LicenseExpiration
            // keeps the value User gives it, and any other text is parsed with the current
            // culture.
            string expirtime = query["LicenseExpiration"].ToString();
            if (expirtime.Length > 0)
            {
                user.LicenseExpiration = DateTime.Parse(expirtime);
            }
            return user;
        }

        /// <summary>
        /// Looks for a contact row by UserChainID and returns null when none matches.
        /// </summary>
        internal User GetContact(User contact)
        {
            string sql = "SELECT * FROM Users Where IsContact = 1 AND UserChainID = @UserChainID;";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@UserChainID", DbType.String) { Value = contact.UserChainID },
            };

            SqliteDataReader query = SQLiteHelper.ExecuteReader(sql, parameters);
            User user = null;

            while (query.Read())
            {
                user = SetUser(query);
            }
            query.Close();

            return user;
        }

        internal int CountContacts(User contact)
        {
            string sql = "SELECT COUNT(*) FROM Users Where IsContact = 1 AND MobileNumber=@MobileNumber;";
            SqliteParameter[] parameters = new SqliteParameter[]
            {
                new SqliteParameter("@MobileNumber", DbType.String) { Value = contact.MobileNumber },
            };
            // If the query fails, ExecuteScalar returns null and Convert.ToInt32(null) gives 0, so
            // an error reads as "no contact with this number".
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar(sql, parameters));
        }
    }
}
