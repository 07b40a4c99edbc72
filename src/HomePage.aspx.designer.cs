namespace WebApplication1
{
    public partial class HomePage
    {
        protected global::System.Web.UI.WebControls.Label lblH1;
    }
}
