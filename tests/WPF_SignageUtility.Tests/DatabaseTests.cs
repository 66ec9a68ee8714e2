/*
 * Runs API.DB against a live MariaDB, with test parallelism turned off for the whole assembly
 * because every test writes and deletes rows of the same c_device table. xUnit builds a new
 * DatabaseTests for each test, so the constructor connects and removes the DbTest rows before
 * every test runs.
 */
using System.Collections.Specialized;
using System.Data;
using WPF_SignageUtility.API;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPF_SignageUtility.Tests
{
    /// <summary>API.DB against the MariaDB of System.ini (schema.sql loaded).</summary>
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            DB.DBConnInfo();
            DB.UpdateDB(" delete from c_device where AliasName like 'DbTest%' /*Without Msg*/ ", new ListDictionary());
        }

        private static DataTable Device(string alias)
        {
            return DB.SelectDB(" select IP, Port from c_device where AliasName=@AliasName ", new ListDictionary { { "AliasName", alias } });
        }

        [Fact]
        public void BatchImportUpsertKeepsOneRowPerAlias()
        {
            // The statement the device batch import builds (MainWindow.Devices.cs), row index 0.
            string sql = " insert into c_device set AliasName=@AliasName0, Description=@Description0, IP=@IP0, "
                + " Port=@Port0, Account=@Account0, Password=@Password0 on DUPLICATE key update "
                + " AliasName=@AliasName0, Description=@Description0, IP=@IP0, Port=@Port0, Account=@Account0, Password=@Password0; /*Without Msg*/ ";
            ListDictionary row = new ListDictionary { { "AliasName0", "DbTest_1" }, { "Description0", "" }, { "IP0", "127.0.0.9" }, { "Port0", "80" }, { "Account0", "admin" }, { "Password0", "123456" } };

            // Both calls use the same alias. The second call should leave a single row holding the
            // new IP, which holds only if the table's unique key turns that insert into an update.
            Assert.True(DB.UpdateDB(sql, row));
            row["IP0"] = "127.0.0.10";
            Assert.True(DB.UpdateDB(sql, row));

            DataTable dt = Device("DbTest_1");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("127.0.0.10", dt.Rows[0]["IP"]);
        }

        [Fact]
        public void FailedBatchIsRolledBackAndFailedSelectIsEmpty()
        {
            string sql = " insert into c_device set AliasName=@AliasName, IP='127.0.0.11'; "
                + " insert into c_device set NoSuchColumn=1; /*Without Msg*/ ";

            // The second statement names a column that does not exist, so the call fails. The
            // empty lookup that follows shows the first insert was undone as well.
            Assert.False(DB.UpdateDB(sql, new ListDictionary { { "AliasName", "DbTest_2" } }));
            Assert.Equal(0, Device("DbTest_2").Rows.Count);
            // A failing select is expected to give an empty table rather than throw.
            Assert.Equal(0, DB.SelectDB(" select NoSuchColumn from c_device /*Without Msg*/ ", new ListDictionary()).Rows.Count);
        }
    }
}
