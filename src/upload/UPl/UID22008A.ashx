<%@ WebHandler Language="C#" Class="UID22008AHandler" %>
// The host's part of the framework's request dispatcher: it runs screen UID22008A for the request.
using System.Web;
using System.Web.UI;

public class UID22008AHandler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        var page = new Ixlelin.UserPanel.UID22008AUI();
        page.APP_PATH = context.Request.PhysicalApplicationPath;
        page.OnInit(context);
        page.Process();
        page.Render(new HtmlTextWriter(context.Response.Output));
    }
}
