/*
 * Drives the running site over HTTP with one cookie-keeping HttpClient per test, so a sign-in from
 * registering or logging in carries into later requests until the client is replaced. Every
 * response passes through Read, which records the URL that finally answered, so tests can check
 * where redirects ended. Forms are filled by copying the hidden fields of the page last fetched,
 * matching visible fields by the end of their generated names and posting the result to the given
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace WebApplication1.Tests
{
    /// <summary>
    /// The pages over HTTP, as test.sh serves them with start.sh; forms are posted with the page's
    /// own hidden fields, as a browser does.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Every relative URL below resolves against this base, and the Url checks compare against
        /// it.
        /// </summary>
        const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// Assigning a new client drops the cookies and so signs the user out.
        /// </summary>
        HttpClient Client = NewClient();
        /// <summary>
        /// The absolute URL of the last response read, after any redirects the handler followed.
        /// </summary>
        string Url;

        static HttpClient NewClient()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = new Uri(Site), Timeout = TimeSpan.FromMinutes(3) };
        }

        string Get(string url)
        {
            return Read(Client.GetAsync(url).Result);
        }

        string Read(HttpResponseMessage response)
        {
            // The response's request message is the last one sent, so this is where redirects
            // ended, not the URL first asked for.
            Url = response.RequestMessage.RequestUri.AbsoluteUri;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the form of page, each field named by the end of its input's name.</summary>
        string Post(string url, string page, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            // Hidden inputs match only when their attributes come in the order type, name, id,
            // value.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            // fields alternates suffix and value, so its length must be even. Each suffix must
            // follow a $, so the control's container prefix doesn't matter, and the first input
            // whose name ends that way is the one filled; an unmatched suffix yields an empty
            // field name.
            for (int i = 0; i < fields.Length; i += 2)
                form[Regex.Match(page, "name=\"([^\"]*\\$" + fields[i] + ")\"").Groups[1].Value] = fields[i + 1];
            return Read(Client.PostAsync(url, new FormUrlEncodedContent(form)).Result);
        }

        string Register(string user, string returnUrl)
        {
            // Encoding keeps the return URL's slashes and query characters inside one parameter
            // value.
            string url = "Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl);
            // Every new user gets the password secret1, which the log-in and change-password tests
            // rely on.
            return Post(url, Get(url), "UserName", user, "Password", "secret1", "ConfirmPassword", "secret1", "StepNextButtonButton", "Create User");
        }

        string LogIn(string user, string password)
        {
            return Post("Account/Login.aspx", Get("Account/Login.aspx"), "UserName", user, "Password", password, "LoginButton", "Log In");
        }

        static string Welcome(string user)
        {
            // A regex, since the span may carry attributes; the user name goes in unescaped, which
            // works because NewUser yields only letters and digits.
            return "Welcome <span[^>]*>" + user + "</span>!";
        }

        static string NewUser()
        {
            // Twelve hex digits of a new Guid keep user names distinct across runs against the
            // same store.
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Fact]
        public void TheMasterHeaderAndPlainPagesRender()
        {
            string page = Get("Default.aspx");
            Assert.Contains("Welcome to ASP.NET!", page);
            Assert.Matches("<a [^>]*href=\"Account/Login.aspx\">Log In</a>", page);
            Assert.Matches("<a [^>]*href=\"About.aspx\">About</a>", page);
            Assert.Contains("<h2>About</h2>", Get("About.aspx"));
        }

        [Fact]
        public void RegisterSignsInAndReturnsOnlyToALocalUrl()
        {
            string user = NewUser();
            string page = Register(user, "/About.aspx");
            // A local return path is followed after registration.
            Assert.Equal(Site + "About.aspx", Url);
            Assert.Matches(Welcome(user) + "\\s*\\[ <a [^>]*>Log Out</a>", page);

            Client = NewClient();
            // A protocol-relative return URL is not followed, and registration ends at the site
            // root instead.
            Register(NewUser(), "//elsewhere");
            Assert.Equal(Site, Url);
        }

        [Fact]
        public void LogInChecksThePassword()
        {
            string user = NewUser();
            Register(user, "/");
            Client = NewClient();
            Assert.Contains("Your login attempt was not successful.", LogIn(user, "wrong1"));
            Assert.Matches(Welcome(user), LogIn(user, "secret1"));
        }

        [Fact]
        public void ChangePasswordNeedsASignedInUserAndChangesThePassword()
        {
            // Without a sign-in, the page redirects to the login page with a ReturnUrl.
            Get("Account/ChangePassword.aspx");
            Assert.StartsWith(Site + "Account/Login.aspx?ReturnUrl=", Url);

            string user = NewUser();
            // Registering with this page as the return lands on its form, so that page's fields
            // are posted directly.
            string page = Register(user, "/Account/ChangePassword.aspx");
            page = Post("Account/ChangePassword.aspx", page, "CurrentPassword", "secret1", "NewPassword", "secret2", "ConfirmNewPassword", "secret2", "ChangePasswordPushButton", "Change Password");
            // The Continue button of the success step posts back and redirects to the success
            // page.
            page = Post("Account/ChangePassword.aspx", page, "ContinuePushButton", "Continue");
            Assert.Equal(Site + "Account/ChangePasswordSuccess.aspx", Url);
            Assert.Contains("Your password has been changed successfully.", page);
            Client = NewClient();
            Assert.Matches(Welcome(user), LogIn(user, "secret2"));
        }

        [Fact]
        public void HomePageShowsTheH1OfTest1()
        {
            PDB Pdb = new PDB();
            SqlConnection Conn = null;
            // test1 is emptied first so the page can only show the one row inserted here.
            Pdb.ExecuteSQl(ref Conn, "delete from test1");
            Pdb.ExecuteSQl(ref Conn, "insert into test1 (h1) values ('Read from POS')");
            Pdb.CloseConn(ref Conn);
            // The span's id may carry a prefix, so only its end is matched.
            Assert.Matches("<span id=\"[^\"]*lblH1\">Read from POS</span>", Get("HomePage.aspx"));
        }

        [Fact]
        public void TheStataMembershipFormRendersItsFields()
        {
            string page = Get("Stata/Membership.aspx");
            Assert.Matches("<form [^>]*id=\"form1\"", page);
            Assert.Matches("<input [^>]*name=\"txtName\"", page);
            Assert.Matches("<input [^>]*type=\"password\"[^>]*name=\"txtPass\"|<input [^>]*name=\"txtPass\"[^>]*type=\"password\"", page);
            // Exactly two submit inputs, Button1 and Button2.
            Assert.Equal(2, Regex.Matches(page, "<input type=\"submit\" name=\"Button[12]\"").Count);
        }
    }
}
