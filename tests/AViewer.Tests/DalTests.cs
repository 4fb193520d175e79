using System;
using System.IO;
using System.Linq;
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Service.Data;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// The local database through the program's DAL, as start-up, settings, contacts and the
    /// recent-file list use it.
    /// </summary>
    public class DalTests
    {
        public DalTests()
        {
            TestEnvironment.Init();
            // xUnit builds a new instance for each test, so the schema is made sure of before
            // every test.
            new AppDBDAL().CheckDatabase();
        }

        [Fact]
        public void StartCreatesTheSchemaOnceWithDefaultSettings()
        {
            // Pooled connections can hold app.db open, which would block the delete.
            SqliteConnection.ClearAllPools();
            File.Delete(AppData.AppPath + "app.db");

            // True only for the call that creates the database. A second call on the existing file
            // gives false.
            Assert.True(new AppDBDAL().CheckDatabase());
            Assert.False(new AppDBDAL().CheckDatabase());
            Configs configs = new Configs(new AppConfigDAL().SelectAll());
            Assert.Equal("中文", configs["AppLanguage"].ToString());
            Assert.Equal("2", configs["HistoryLimit"].ToString());
            Assert.Equal("true", configs["AutoAddContact"].ToString());
            Assert.Equal("中文", new AppConfigDAL().Get("AppLanguage"));
            // The schema version must not show among the settings that SelectAll gives.
            Assert.DoesNotContain(configs.Items, c => c.Key == "DBVersion");
        }

        [Fact]
        public void ChangedSettingsAreSavedAndReadBack()
        {
            AppData.Configs = new Configs(new AppConfigDAL().SelectAll());
            AppData.Configs["ZoomPercentage"] = 150;
            // A bool reads back as "False", the .NET form of the value, while the default
            // AutoAddContact reads "true". The text is kept as written.
            AppData.Configs["ReceiverFolder"] = false;
            new AppConfigDAL().Update();

            Configs read = new Configs(new AppConfigDAL().SelectAll());
            Assert.Equal("150", read["ZoomPercentage"].ToString());
            Assert.Equal("False", read["ReceiverFolder"].ToString());
        }

        [Fact]
        public void RegisteredUserAndContactsAreKeptApart()
        {
            UserDAL dal = new UserDAL();
            User registered = dal.GetRegistedUser();
            Assert.False(registered.IsContact);
            Assert.Equal(registered.UserID, dal.GetRegistedUser().UserID);

            User first = new User { RealName = "Alice", MobileNumber = "13800000001", UserChainID = "chain-a", PublicKey = "key-a" };
            User second = new User { RealName = "Bob", MobileNumber = "13800000002", UserChainID = "chain-b" };
            dal.SaveUser(first);
            dal.SaveUser(second);

            User found = dal.GetContact(new User { UserChainID = "chain-a" });
            Assert.Equal("Alice", found.RealName);
            Assert.Equal("key-a", found.PublicKey);
            Assert.Equal(1, dal.CountContacts(new User { MobileNumber = "13800000001" }));
            Assert.Equal(2, dal.SelectContacts().Count(c => c.UserChainID.StartsWith("chain-")));

            dal.DeleteUser(first);
            Assert.Null(dal.GetContact(first));
            Assert.NotNull(dal.GetContact(second));

            // Deleting the registered user also empties the contacts here, and GetRegistedUser
            // then makes a new user with another id.
            dal.DeleteUser(registered);
            Assert.Empty(dal.SelectContacts());
            Assert.NotEqual(registered.UserID, dal.GetRegistedUser().UserID);
        }

        [Fact]
        public void RecentFilesAreRecordedHiddenStarredAndRemoved()
        {
            RecentFileDAL dal = new RecentFileDAL();
            string name = Path.Combine(AppData.AppPath, "Recent.pdf");
            FileModel file = new FileModel(name) { LeaveAt = 12.5, ZoomPercentage = 80, LastOpenTime = DateTime.Now };
            dal.Save(file);
            Assert.Equal(1, dal.Count(name));

            // These DAL methods take names already quoted for SQL, as in 'a','b'.
            string list = $"'{name}'";
            dal.UnShowFiles(list);
            dal.UpdateCollectFiles(true, list);
            var row = SQLiteHelper.Select("SELECT UnShow, IsCollected FROM RecentFiles WHERE FullName = @F;", new SqliteParameter("@F", name)).Single();
            // SQLite gives integers back as long, hence 1L.
            Assert.Equal(1L, row["UnShow"]);
            Assert.Equal(1L, row["IsCollected"]);

            dal.Delete(list);
            Assert.Equal(0, dal.Count(name));
        }
    }
}
