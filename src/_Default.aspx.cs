/*
 * Page code-behind with an empty Page_Load, so loading it runs no code.
 */
using System;

namespace WebApplication1
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
