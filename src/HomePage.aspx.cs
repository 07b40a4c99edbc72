/*
 * On load, reads column h1 of the first row of test1 through PDB with the POS connection string,
 * shows it in lblH1 and closes the connection.
 */
using System;
using System.Data.SqlClient;

namespace WebApplication1
{
    public partial class HomePage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            SqlConnection Conn = new SqlConnection();
            PDB Pdb = new PDB("POS");
            string sql = "select h1 from test1";
            string result = Pdb.FirstCol(ref Conn, sql);
            lblH1.Text = result;
            Pdb.CloseConn(ref Conn);

        }
    }
}
