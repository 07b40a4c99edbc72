/*
 * Exercises PDB from the caller's side: it opens and closes connections, reads rows back in four
 * shapes, and writes through single statements, lists and transactions. It also builds INSERTs
 * from a typed DataTable, quotes values and renders the HTML pager. Each database test starts its
 * SqlConnection variable at null, passes it by ref through every PDB call, and ends with
 * CloseConn.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace WebApplication1.Tests
{
    /// <summary>
    /// PDB as a caller uses it, against the SQL Server stand-in that test.sh starts; each test keeps
    /// to a table of its own.
    /// </summary>
    public class PDBTests
    {
        /// <summary>
        /// xUnit builds a new PDBTests instance for each test, so each test gets its own PDB from
        /// this field; the first test makes its own PDB with a constructor argument instead.
        /// </summary>
        readonly PDB Pdb = new PDB();

        /// <summary>
        /// Makes sure the table exists and is empty, so rows from earlier runs can't change the
        /// counts; Conn starts null, the first ExecuteSQl fills it through ref, and the returned
        /// connection is what the test keeps passing to PDB.
        /// </summary>
        SqlConnection Table(string create, string table)
        {
            SqlConnection Conn = null;
            Pdb.ExecuteSQl(ref Conn, create);
            Pdb.ExecuteSQl(ref Conn, "delete from " + table);
            return Conn;
        }

        [Fact]
        public void AnEmptyKeyOpensThePOSDatabase()
        {
            PDB Pdb = new PDB("");
            SqlConnection Conn = null;
            // The connection goes through NewConn, OpenConn and CloseConn in that order, and its
            // State is checked after the last two.
            Pdb.NewConn(ref Conn);
            Pdb.OpenConn(ref Conn);
            Assert.Equal(ConnectionState.Open, Conn.State);
            Pdb.CloseConn(ref Conn);
            Assert.Equal(ConnectionState.Closed, Conn.State);
        }

        [Fact]
        public void ReadsReturnTheRowsWithTheirTypes()
        {
            SqlConnection Conn = Table("create table if not exists reads (id int, name nvarchar(20))", "reads");
            Pdb.ExecuteSQl(ref Conn, "insert into reads values (1, 'one'), (2, 'two')");
            // Two inserted rows must come back as two rows in the first table of the DataSet.
            Assert.Equal(2, Pdb.GetDataSet(ref Conn, "select * from reads").Tables[0].Rows.Count);
            DataTable dt = Pdb.GetDataTable(ref Conn, "select id, name from reads order by id");
            // GetDataTable keeps the SQL column types, so id comes back as int, not text.
            Assert.Equal(typeof(int), dt.Columns["id"].DataType);
            Assert.Equal("two", dt.Rows[1]["name"]);
            // The using block disposes the reader before the next query goes over the same
            // connection.
            using (SqlDataReader Dr = Pdb.GetReader(ref Conn, "select name from reads where id = 1"))
            {
                Assert.True(Dr.Read());
                Assert.Equal("one", Dr.GetString(0));
            }
            Assert.Equal("two", Pdb.FirstCol(ref Conn, "select name from reads where id = 2"));
            // FirstCol gives an empty string, not null, when the query returns no row.
            Assert.Equal("", Pdb.FirstCol(ref Conn, "select name from reads where id = 3"));
            Pdb.CloseConn(ref Conn);
        }

        [Fact]
        public void ExecuteListKeepsWhatPrecedesAFailureAndExecuteTransactionKeepsNothing()
        {
            SqlConnection Conn = Table("create table if not exists writes (id int)", "writes");
            // ExecuteSQl returns the affected-row count: 2 for a two-row insert.
            Assert.Equal(2, Pdb.ExecuteSQl(ref Conn, "insert into writes values (1), (2)"));
            ArrayList list = new ArrayList { "insert into writes values (3)", "insert into nowhere values (4)" };
            // The second statement fails on a missing table, and ExecuteList lets the SqlException
            // reach the caller with that table named in its message.
            Assert.Contains("nowhere", Assert.Throws<SqlException>(() => Pdb.ExecuteList(ref Conn, list)).Message);
            // The two earlier rows plus the one insert that ran before the failure make 3.
            Assert.Equal("3", Pdb.FirstCol(ref Conn, "select count(*) from writes"));
            // Run as a transaction, the same failing list also undoes its first insert, so the
            // count stays 3.
            Assert.Throws<SqlException>(() => Pdb.ExecuteTransaction(ref Conn, list));
            Assert.Equal("3", Pdb.FirstCol(ref Conn, "select count(*) from writes"));
            list[1] = "insert into writes values (4)";
            // With both statements valid the transaction commits; the expected return is 1, while
            // the count rises by two to 5.
            Assert.Equal(1, Pdb.ExecuteTransaction(ref Conn, list));
            Assert.Equal("5", Pdb.FirstCol(ref Conn, "select count(*) from writes"));
            Pdb.CloseConn(ref Conn);
        }

        [Fact]
        public void InsertTableWritesTheRowsOfAFormattedTable()
        {
            SqlConnection Conn = Table("create table if not exists goods (id int, price decimal(10,2), name nvarchar(20), made datetime)", "goods");
            // Builds an empty table named after the database table, with the listed columns typed
            // from it, so price is decimal.
            DataTable dt = Pdb.GetDataTableFormat(ref Conn, "goods", "id,price,name,made");
            Assert.Equal("goods", dt.TableName);
            Assert.Equal(typeof(decimal), dt.Columns["price"].DataType);
            Pdb.RowAdd(ref dt, new ArrayList { 1, 2.5m, "Bob's", new DateTime(2024, 1, 2) });
            // RowAdd with fewer values than columns leaves the rest unset, and they read back as
            // DBNull.
            Pdb.RowAdd(ref dt, new ArrayList { 2 });
            // The expected return is 1 although both rows are written, as the read-back below
            // shows.
            Assert.Equal(1, Pdb.InsertTable(ref Conn, dt));
            DataTable back = Pdb.GetDataTable(ref Conn, "select * from goods order by id");
            // The apostrophe in Bob's survives the round trip because text is quoted with inner
            // quotes doubled.
            Assert.Equal(new object[] { 1, 2.5m, "Bob's", new DateTime(2024, 1, 2) }, back.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, DBNull.Value, DBNull.Value, DBNull.Value }, back.Rows[1].ItemArray);

            // A hand-built table with bool, short, byte and Guid columns checks that InsertTable
            // writes these types too.
            Pdb.ExecuteSQl(ref Conn, "create table if not exists flags (shown bit, small smallint, tiny tinyint, code uniqueidentifier)");
            DataTable flags = new DataTable("flags");
            flags.Columns.Add("shown", typeof(bool));
            flags.Columns.Add("small", typeof(short));
            flags.Columns.Add("tiny", typeof(byte));
            flags.Columns.Add("code", typeof(Guid));
            Guid code = Guid.NewGuid();
            flags.Rows.Add(true, (short)3, (byte)5, code);
            Assert.Equal(1, Pdb.InsertTable(ref Conn, flags));
            // The Guid is compared as a quoted string literal.
            Assert.Equal("1", Pdb.FirstCol(ref Conn, "select count(*) from flags where small = 3 and tiny = 5 and code = '" + code + "'"));
            Pdb.CloseConn(ref Conn);
        }

        [Fact]
        public void GetValueQuotesTextAndLeavesNumbersRaw()
        {
            // Text is wrapped in single quotes with inner quotes doubled, numbers pass through as
            // given, and DBNull becomes the keyword null.
            Assert.Equal("'Bob''s'", Pdb.GetValue(typeof(string), "Bob's"));
            Assert.Equal("2.5", Pdb.GetValue(typeof(decimal), "2.5"));
            Assert.Equal("null", Pdb.GetValue(typeof(DBNull), ""));
        }

        [Fact]
        public void PageListShowsThreePagesEachSideOfTheCurrentOne()
        {
            // With 10 per page, 95 rows make 10 pages. On page 1 the leading controls are grey
            // glyphs rather than links, and the numbered links run to page 4, three past the
            // current one.
            string first = Pdb.PageList(10, "go", 95, 1);
            Assert.StartsWith("<div id='pager'>分页：1/10页<font color=888888 face=webdings>9</font>", first);
            Assert.Contains("<font color='red'>[1]</font>&nbsp;<a href='#page.2' onclick='go(2)'>[2]</a>", first);
            // An ellipsis follows the last numbered link, and then comes a link to the next page,
            // here 2.
            Assert.Contains("[4]</a>&nbsp;... <a href='#page.2'", first);

            // For page 10 of 20, the numbered links run from 7 to 13, and the ellipsis after 13
            // leads to page 11.
            string middle = Pdb.PageList(10, "go", 200, 10);
            Assert.Contains("title='上页'><font face=webdings>7</font></a>...<a href='#page.7' onclick='go(7)'>[7]</a>", middle);
            Assert.Contains("[13]</a>&nbsp;... <a href='#page.11'", middle);
            // The final link points at the last page, 20.
            Assert.EndsWith("<a href='#page.20' onclick='go(20)' title='尾页'><font face=webdings>:</font></a></div>", middle);

            // 25 rows at 10 per page round up to 3 pages; on the last page the trailing controls
            // are grey glyphs instead of links.
            string last = Pdb.PageList(10, "go", 25, 3);
            Assert.StartsWith("<div id='pager'>分页：3/3页<a href='#page.1'", last);
            Assert.EndsWith("<font color='red'>[3]</font>&nbsp;<font color=888888 face=webdings>8</font></a><font color=888888 face=webdings>:</font></a></div>", last);
        }
    }
}
