/*
 * Application class whose handlers for application start, end and error and for session start and
 * end all have empty bodies, so these events run none of its own code.
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace WebApplication1
{
    /// <summary>
    /// Global 的摘要说明。
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        private void Application_Start(object sender, System.EventArgs e)
        {

        }

        private void Application_End(object sender, System.EventArgs e)
        {

        }

        private void Application_Error(object sender, System.EventArgs e)
        {

        }

        private void Session_Start(object sender, System.EventArgs e)
        {

        }

        private void Session_End(object sender, System.EventArgs e)
        {

        }
    }
}
