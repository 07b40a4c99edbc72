/*
 * Runs SQL Server commands for page code: each query and command method takes a caller-owned
 * SqlConnection by reference, creates it when null through NewConn, opens it with ConnStr when not
 * already open, and executes the SQL text exactly as given. ConnStr comes from an appSettings key
 * chosen at construction, with the POS key as default and as OpenConn's fallback when ConnStr is
 * empty. The query and command methods leave the connection open, so callers pair them with
 * CloseConn. InsertTable turns a DataTable into INSERT statements via GetValue and runs them
 * through ExecuteTransaction, while PageList only builds pager HTML.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Configuration;

public class PDB
{
    /// <summary>
    /// Read by OpenConn on every open; being public, callers can change it between calls, and it is
    /// null when the configured key is absent.
    /// </summary>
    public string ConnStr;
    //构造函数环境传送
    public PDB()
    {

        // Same result as PDB("POS").
        SetDefConnStr();
    }
    //构造函数环境传送
    public PDB(string str)
    {
        // A missing key leaves ConnStr null, and OpenConn then falls back to the POS key.
        ConnStr = ConfigurationSettings.AppSettings[str];
    }
    /// <summary>
    ///     默认是使用销售系统环境用
    /// </summary>
    private void SetDefConnStr()
    {
        // Shared by the parameterless constructor and OpenConn's fallback for an unset ConnStr.
        ConnStr = System.Configuration.ConfigurationSettings.AppSettings["POS"];
    }

    /// <summary>
    /// 打开连接对象
    /// </summary>
    /// <param name="Conn">连接对象</param>
    public void OpenConn(ref SqlConnection Conn)
    {
        try
        {
            // Checked on every open, so an unset or emptied ConnStr is replaced by the POS key; if
            // that key is missing too, ConnStr stays null and the open fails.
            if (ConnStr == "" || ConnStr == null)
            {
                SetDefConnStr();
            }
            // Setting ConnectionString on an already open SqlConnection throws, which is why every
            // caller checks the state before calling OpenConn.
            Conn.ConnectionString = ConnStr;
            if (Conn.State != ConnectionState.Open)
            {
                Conn.Open();
            }
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception carrying only the message; the original
            // type and inner exception are not kept.
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// 新连接对象实例化
    /// </summary>
    /// <param name="Conn">连接对象</param>
    public void NewConn(ref SqlConnection Conn)
    {
        try
        {
            // Only a null reference is replaced; an existing connection, open or closed, is left
            // as is, which is why Conn is passed by ref.
            if (Conn == null)
            {
                Conn = new SqlConnection();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// 关闭连接对象
    /// </summary>
    /// <param name="Conn">连接对象</param>
    public void CloseConn(ref SqlConnection Conn)
    {
        try
        {
            // Null or already closed connections are skipped, so a second call does nothing.
            if (Conn != null)
            {
                if (Conn.State == ConnectionState.Open)
                {
                    Conn.Close();
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
   

    /// <summary>
    /// 获取DataSet
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="sql">SqlString</param>
    /// <returns>DataSet</returns>
    public DataSet GetDataSet(ref SqlConnection Conn, string sql)
    {
        DataSet Ds = new DataSet();
        SqlDataAdapter da;
        try
        {
            NewConn(ref Conn);
            // Skipping OpenConn for an open connection avoids resetting its ConnectionString and
            // lets several calls share one open connection.
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            // Fill leaves a connection it did not open itself open, so Conn is still open
            // afterwards.
            da = new SqlDataAdapter(sql, Conn);
            // Each result set of the batch becomes its own table in Ds.
            da.Fill(Ds);
            return Ds;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// 获取DataTable
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="sql">SqlString</param>
    /// <returns>DataTable</returns>
    public DataTable GetDataTable(ref SqlConnection Conn, string sql)
    {
        DataSet Ds = new DataSet();
        try
        {
            NewConn(ref Conn);
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            SqlDataAdapter da = new SqlDataAdapter(sql, Conn);
            da.Fill(Ds);
            // Only the first result set is returned; SQL that yields no result set leaves Tables
            // empty and this index throws.
            return Ds.Tables[0];
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// 获取数据表格式
    /// </summary>
    /// <param name="Conn">连接</param>
    /// <param name="TableName">表</param>
    /// <param name="col">要获取的列，多列,单逗号分隔</param>
    /// <returns>DataTable</returns>
    public DataTable GetDataTableFormat(ref SqlConnection Conn, string TableName, string col)
    {
        DataSet Ds = new DataSet();
        try
        {
            NewConn(ref Conn);
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            string sql;
            SqlDataAdapter da;
            // The always-false condition returns no rows, so the table carries just the schema,
            // e.g. col "a,b" gives an empty table with columns a and b, ready for RowAdd and
            // InsertTable.
            sql = "select " + col + " from " + TableName + " where 1<>1";
            da = new SqlDataAdapter(sql, Conn);
            // Naming the table after TableName lets InsertTable use dt.TableName as its insert
            // target.
            da.Fill(Ds, TableName);
            return Ds.Tables[TableName];
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// 插入数据
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="dt">数据表</param>
    /// <returns>指示受影响行数</returns>
    public int InsertTable(ref SqlConnection Conn, DataTable dt)
    {
        int i, j;
        string sql;
        string head;
        ArrayList list = new ArrayList();
        try
        {
            // Columns are listed in dt.Columns order and values below follow the same order, so
            // each VALUES list lines up with this column list.
            head = "insert into " + dt.TableName + " (";
            for (j = 0; j <= dt.Columns.Count - 1; j++)
            {
                head = head + dt.Columns[j].ColumnName + ",";
            }
            // Drops the trailing comma, e.g. "insert into T (a,b," becomes "insert into T (a,b".
            head = head.Substring(0, head.Length - 1);
            head += ") Values(";
            // One statement per row, e.g. a row ("x", 5) in table T with columns a, b gives insert
            // into T (a,b) Values('x',5).
            for (i = 0; i <= dt.Rows.Count - 1; i++)
            {
                sql = head;
                for (j = 0; j <= dt.Columns.Count - 1; j++)
                {
                    // Each value goes through GetValue with its own type, so strings and dates are
                    // quoted, numbers are written as they stand and an empty cell (DBNull) as null.
                    sql = sql + GetValue(dt.Rows[i][j].GetType(), dt.Rows[i][j].ToString()) + ",";
                }
                sql = sql.Substring(0, sql.Length - 1);
                sql += ")";
                list.Add(sql);
            }
            // All rows run in one transaction, so a failing row rolls back every row; the return
            // is the count of the last statement only, or 0 when dt has no rows.
            return ExecuteTransaction(ref Conn, list);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
        }
    }
    /// <summary>
    /// 添加数据行
    /// </summary>
    /// <param name="dt">数据表</param>
    /// <param name="list">ArrayList</param>
    /// <returns>数据表</returns>
    public DataTable RowAdd(ref DataTable dt, ArrayList list)
    {
        try
        {
            int i;
            // Values are set by position, as strings that DataRow converts to each column's type;
            // a list longer than the column count throws, and columns past list.Count keep their
            // default.
            DataRow Dr = dt.NewRow();
            for (i = 0; i < list.Count; i++)
            {
                Dr[i] = list[i].ToString();
            }
            dt.Rows.Add(Dr);
            // dt is changed in place and also returned.
            return dt;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// 执行SQL语句返回第一列的数据，针对COUNT，Max，Min查询
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="sql">SQL语句</param>
    /// <returns>返回结果</returns>
    public string FirstCol(ref SqlConnection Conn, string sql)
    {
        object obj;
        SqlCommand Cmd = new SqlCommand();
        try
        {
            NewConn(ref Conn);
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            Cmd.Connection = Conn;
            Cmd.CommandText = sql;
            // ExecuteScalar yields the first column of the first row; no rows gives null, mapped
            // to "" here, while a SQL NULL arrives as DBNull, whose ToString is also "".
            obj = Cmd.ExecuteScalar();
            if (obj == null)
            {
                return "";
            }
            else
            {
                return obj.ToString();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            // Disposing the command does not close Conn; that stays with the caller.
            Cmd.Dispose();
        }
    }
    /// <summary>
    /// 执行单条SQL语句，返回状态
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="sql">SQL语句</param>
    /// <returns>返回状态</returns>
    public int ExecuteSQl(ref SqlConnection Conn, string sql)
    {
        int result;
        SqlCommand Cmd = new SqlCommand();
        try
        {
            NewConn(ref Conn);
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            Cmd.Connection = Conn;
            Cmd.CommandText = sql;
            // Rows affected for INSERT, UPDATE and DELETE, and -1 for statements that report no
            // count.
            result = Cmd.ExecuteNonQuery();
            return result;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            Cmd.Dispose();
        }
    }
    /// <summary>
    /// 执行单条SQL语句，返回结果集
    /// </summary>
    /// <param name="conn">连接对象</param>
    /// <param name="sql">SQL语句</param>
    /// <returns>返回结果集</returns>
    public SqlDataReader GetReader(ref SqlConnection Conn, string sql)
    {
        SqlDataReader Dr;
        SqlCommand Cmd = new SqlCommand();
        try
        {
            NewConn(ref Conn);
            if (Conn.State != ConnectionState.Open)
            {
                OpenConn(ref Conn);
            }
            Cmd.Connection = Conn;
            Cmd.CommandText = sql;
            // No CommandBehavior is passed, so closing the reader leaves Conn open; the caller
            // must close both, and Conn can run nothing else while the reader is open.
            Dr = Cmd.ExecuteReader();
            return Dr;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            Cmd.Dispose();
        }
    }
    /// <summary>
    /// 使用数据事务执行SQL语句
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="list">包含语句的Arraylist</param>
    /// <returns>返回状态</returns>
    public int ExecuteTransaction(ref SqlConnection Conn, ArrayList list)
    {
        SqlTransaction Trans;
        SqlCommand Cmd = new SqlCommand();
        NewConn(ref Conn);
        if (Conn.State != ConnectionState.Open) { OpenConn(ref Conn); }
        // Opening and BeginTransaction sit outside the try, so their failures propagate directly
        // with nothing to roll back.
        Trans = Conn.BeginTransaction();
        // SqlCommand must carry the pending transaction of its connection, otherwise
        // ExecuteNonQuery throws.
        Cmd.Transaction = Trans;
        int i;
        int result = 0;
        Cmd.Connection = Conn;
        try
        {
            for (i = 0; i < list.Count; i++)
            {
                Cmd.CommandText = list[i].ToString();
                // result is overwritten on each pass, e.g. counts 3 then 1 return 1; an empty list
                // commits nothing and returns 0.
                result = Cmd.ExecuteNonQuery();
            }
            Trans.Commit();
            return result;
            
        }
        catch (Exception ex)
        {
            // Undoes every statement already run in this transaction, then the caught exception is
            // rethrown.
            Trans.Rollback();
            throw ex;
           
        }
        finally
        {
            // Disposing the transaction after commit or rollback leaves Conn open for the caller.
            Trans.Dispose();
            Cmd.Dispose();
        }
    }
    /// <summary>
    /// 执行 SqlString数组
    /// </summary>
    /// <param name="Conn">连接对象</param>
    /// <param name="list">Sql语句对象</param>
    /// <returns>返回结果集</returns>
    public int ExecuteList(ref SqlConnection Conn, ArrayList list)
    {
        SqlCommand Cmd = new SqlCommand();
        int i = 0;
        int result = 0;
        NewConn(ref Conn);
        if (Conn.State != ConnectionState.Open) { OpenConn(ref Conn); }
        Cmd.Connection = Conn;
        try
        {
            // Same loop as ExecuteTransaction but with no transaction, so statements before a
            // failing one stay applied and the rest are not run.
            for (i = 0; i < list.Count; i++)
            {
                Cmd.CommandText = list[i].ToString();
                result = Cmd.ExecuteNonQuery();
            }
            return result;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            Cmd.Dispose();
        }

    }
    /// <summary>
    /// 根据数据类型把字段转换为可用的插入字段
    /// </summary>
    /// <param name="DataType">字段数据类型，Type</param>
    /// <param name="Value">字段值</param>
    /// <returns>插入的最后类容</returns>
    public string GetValue(Type DataType, string Value)
    {
        // InsertTable passes each cell's runtime type, so the branch follows the boxed value
        // rather than the column type, e.g. an int cell holding 5 gives 5 and an empty cell gives
        // null.
        if (DataType == Type.GetType("System.String") || DataType == Type.GetType("System.DateTime") || DataType == Type.GetType("System.Boolean") || DataType == Type.GetType("System.Guid"))
        {
            // Doubling single quotes keeps values inside the SQL string literal; DateTime is
            // quoted as text in the current culture format, bool as 'True' or 'False', which SQL
            // Server converts to bit.
            return "'" + (Value ?? "").Replace("'", "''") + "'";
        }
        else if (DataType == Type.GetType("System.DBNull"))
        {
            // DBNull.ToString() is empty, so Value is ignored and the SQL literal null is written.
            return "null";
        }
        else if (DataType == Type.GetType("System.Int32") || DataType == Type.GetType("System.Decimal") || DataType == Type.GetType("System.Int64") || DataType == Type.GetType("System.Double") || DataType == Type.GetType("System.Int16") || DataType == Type.GetType("System.Byte") || DataType == Type.GetType("System.Single"))
        {
            // Numbers are inserted as raw text.
            return Value;
        }
        else
        {
            // Types not listed, such as byte[], produce an empty value and the insert fails.
            return "";
        }
    }
    /// <summary>
    /// 数据分页
    /// </summary>
    /// <param name="size">每页大小</param>
    /// <param name="funClick">javascript类名</param>
    /// <param name="countNum">记录数</param>
    /// <param name="currentPage">当前页</param>
    /// <returns>分页内容</returns>
    public string PageList(int size, string funClick, int countNum, int currentPage)
    {
        int sumPage = 0;
        // Number of page links shown on each side of the current page.
        int sidePage = 3;
        int pageStart = 1;
        string list = "";
        int pageEnd;
        // Rounds the page count up, e.g. 25 records at 10 per page gives 3 pages, and no records
        // still give one page; a size of 0 throws.
        if (countNum % size == 0 && countNum > 0)
        {
            sumPage = countNum / size;
        }
        else
        {
            sumPage = countNum / size + 1;
        }

        // Header shows current over total, e.g. 5/12 for page 5 of 12 pages.
        list = "<div id='pager'>分页：" + currentPage + "/" + sumPage + "页";
        // The link window starts sidePage before the current page unless that reaches page 1, e.g.
        // current 5 gives start 2, current 4 gives start 1.
        if (currentPage - sidePage > 1)
        {
            pageStart = currentPage - sidePage;
        }
        pageEnd = sumPage;
        // The window ends sidePage after the current page, capped at sumPage, e.g. current 5 of 12
        // ends at 8, current 10 of 12 ends at 12.
        if (currentPage + sidePage < sumPage)
        {
            pageEnd = currentPage + sidePage;
        }

        // When the window reaches page 1, the first and previous controls are grey text on page 1
        // and links otherwise; when it does not, they are always links, followed by "..." for
        // skipped pages.
        if (pageStart == 1)
        {
            if (currentPage == 1)
            {
                list += "<font color=888888 face=webdings>9</font></a>";
                list += "<font color=888888 face=webdings>7</font></a> ";
            }
            else
            {
                list += "<a href='#page.1' onclick='" + funClick + "(1)' title='首页'><font face=webdings>9</font></a>";
                list += "<a href='#page." + Convert.ToString(currentPage - 1) + "' onclick='" + funClick + "(" + Convert.ToString(currentPage - 1) + ")' title='上页'><font face=webdings>7</font></a> ";
            }
        }
        else
        {
            list += "<a href='#page.1' onclick='" + funClick + "(1)' title='首页'><font face=webdings>9</font></a>";
            list += "<a href='#page." + Convert.ToString(currentPage - 1) + "' onclick='" + funClick + "(" + Convert.ToString(currentPage - 1) + ")' title='上页'><font face=webdings>7</font></a>...";
        }
        // The current page is shown in red without a link; other pages call funClick with their
        // number, e.g. funClick "go" gives onclick='go(6)'.
        for (int pageNO = pageStart; pageNO <= pageEnd; pageNO++)
        {
            if (pageNO == currentPage)
            {
                list += "<font color='red'>[" + pageNO + "]</font>&nbsp;";
            }
            else
            {
                list += "<a href='#page." + pageNO + "' onclick='" + funClick + "(" + pageNO + ")'>[" + pageNO + "]</a>&nbsp;";
            }
            if (pageNO == sumPage)
            {
                break;
            }

        }
        // Mirrors the start: next and last are grey on the last page and links otherwise, and
        // "..." comes before them when the window stops short of sumPage.
        if (pageEnd == sumPage)
        {
            if (sumPage == currentPage)
            {
                list += "<font color=888888 face=webdings>8</font></a>";
                list += "<font color=888888 face=webdings>:</font></a>";
            }
            else
            {
                list += "<a href='#page." + Convert.ToString(currentPage + 1) + "' onclick='" + funClick + "(" + Convert.ToString(currentPage + 1) + ")' title='下页'><font face=webdings>8</font></a>";
                list += "<a href='#page." + sumPage + "' onclick='" + funClick + "(" + sumPage + ")' title='尾页'><font face=webdings>:</font></a>";
            }

        }
        else
        {
            list += "... <a href='#page." + Convert.ToString(currentPage + 1) + "' onclick='" + funClick + "(" + Convert.ToString(currentPage + 1) + ")' title='下页'><font face=webdings>8</font></a>";
            list += "<a href='#page." + sumPage + "' onclick='" + funClick + "(" + sumPage + ")' title='尾页'><font face=webdings>:</font></a>";

        }
        list += "</div>";
        return list;
    }
}
