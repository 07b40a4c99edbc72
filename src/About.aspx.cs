/*
 * Code-behind for a page whose Page_Load is empty, so nothing runs on load.
 */
using System;
using System.Data.SqlClient;

namespace WebApplication1
{
    public partial class About : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
