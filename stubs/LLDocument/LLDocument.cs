// Stand-in for the List & Label printable-document adapter (a renderer, not rebuilt): it writes
// the data set's title, the columns' captions and every row as an HTML file under APP_PATH/Temp/.
using System.IO;
using System.Web;
using Ixlelin.Framework;
using Ixlelin.Framework.Util;

public class LLDocument : PrintableDocument
{
    public override void Execute()
    {
        string folder = Path.Combine(APP_PATH, "Temp");
        Directory.CreateDirectory(folder);
        FileUrl = Path.Combine(folder, UID_CODE + "_" + ZZGeneral.XUID() + ".html");
        File.WriteAllText(FileUrl, "<html><body><h1>" + HttpUtility.HtmlEncode(WXFLite.Variables["Variables.ZZUID_TITLE"]) + "</h1>"
            + WXFLite.HtmlTable(int.MaxValue) + "</body></html>");
    }
}
