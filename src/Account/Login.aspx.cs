/*
 * On every load, sets the register link to Register.aspx with this request's ReturnUrl,
 * URL-encoded, as its own ReturnUrl.
 */
using System;
using System.Data.SqlClient;
using WebApplication1;
using System.Web.UI;

namespace WebApplication1.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }
    }
}
