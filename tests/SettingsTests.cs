/*
 * Exercises Settings, which reads the test configuration file and a database table, plus
 * UTLDbContext and ConnectionTools. Settings.DataLocation is shared static state, and the other
 * tests expect Location.Local.
 */
using System.Data.SqlClient;
using Xunit;

namespace VELTADEX.UTL.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ReadsTheConfigFile()
        {
            Assert.Equal(Settings.Location.Local, Settings.DataLocation);
            Assert.Equal("127.0.0.1,14330", Settings.DataSource);
            Assert.Equal("2525", Settings.GetAppSetting("smtpPort"));
            // Missing keys give an empty string, not null, for app settings and connection strings
            // alike.
            Assert.Equal(string.Empty, Settings.GetAppSetting("naoExiste"));
            Assert.StartsWith("Data Source=.;Initial Catalog=HangFire;", Settings.GetConnectionString("HangFireDb"));
            Assert.Equal(string.Empty, Settings.GetConnectionString("naoExiste"));
        }

        [Fact]
        public void DataSourceFollowsTheLocationAndServerDropsTheInstance()
        {
            try
            {
                Settings.DataLocation = Settings.Location.Test;
                // Server keeps only the part before the backslash, so srvteste\SQLEXPRESS becomes
                // srvteste.
                Assert.Equal(@"srvteste\SQLEXPRESS", Settings.DataSource);
                Assert.Equal("srvteste", Settings.Server);
                Settings.DataLocation = Settings.Location.Remote;
                Assert.Equal("srvremoto", Settings.Server);
            }
            finally
            {
                // Restoring Local in finally stops a failed assertion from leaving Test or Remote
                // active for later tests.
                Settings.DataLocation = Settings.Location.Local;
            }
        }

        [Fact]
        public void ContextGetsTheConfiguredDataSourceAndChangesDatabase()
        {
            using (var context = new UTLDbContext())
            {
                var builder = new SqlConnectionStringBuilder(context.Database.Connection.ConnectionString);
                Assert.Equal("127.0.0.1,14330", builder.DataSource);
                Assert.Equal("VELTADEX", builder.InitialCatalog);

                // Only Initial Catalog changes; data source and user ID stay as configured.
                context.ChangeDatabase("Outra");

                builder = new SqlConnectionStringBuilder(context.Database.Connection.ConnectionString);
                Assert.Equal("Outra", builder.InitialCatalog);
                Assert.Equal("127.0.0.1,14330", builder.DataSource);
                Assert.Equal("sa", builder.UserID);
            }
        }

        [Fact]
        public void SetConfiguredDataSourceReplacesOnlyTheDot()
        {
            Assert.Equal("Data Source=srv;Initial Catalog=X", ConnectionTools.SetConfiguredDataSource("Data Source=.;Initial Catalog=X", "srv"));
            // The dot is rewritten only under "Data Source="; under "Server=" it is left alone,
            // and null gives null.
            Assert.Equal("Server=.;Initial Catalog=X", ConnectionTools.SetConfiguredDataSource("Server=.;Initial Catalog=X", "srv"));
            Assert.Null(ConnectionTools.SetConfiguredDataSource(null, "srv"));
        }

        [Fact]
        public void WritesAndChangesATypedSettingInTheDatabase()
        {
            Assert.True(Settings.SetAppSettingDB("Tentativas", 3));
            Assert.Equal(3, Settings.GetAppSettingDB<int>("Tentativas"));

            // A second write to the same key replaces the value, so the read gives 5.
            Assert.True(Settings.SetAppSettingDB("Tentativas", 5));
            Assert.Equal(5, Settings.GetAppSettingDB<int>("Tentativas"));
        }

        [Fact]
        public void DatabaseReadOfAnotherTypeOrAMissingKeyGivesTheDefault()
        {
            Assert.True(Settings.SetAppSettingDB("Limite", 7));
            // 7 was written as an int, so reading it as long gives the default 0, not a converted
            // value.
            Assert.Equal(0L, Settings.GetAppSettingDB<long>("Limite"));
            Assert.Null(Settings.GetAppSettingDB<string>("NuncaGravada"));
            // A 501-character value makes the write return false.
            Assert.False(Settings.SetAppSettingDB("Longa", new string('x', 501)));
        }
    }
}
