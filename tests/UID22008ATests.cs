/*
 * Each test drives screen UID22008A through Open, which points HttpContext.Current at a request
 * built from a query string and then calls OnInit, Process and Render on a new page, returning the
 * rendered HTML. Assertions check that markup and, for search and preview, the files written under
 * the application folder's Temp. HttpContext.Current and the AppDomain data set in the constructor
 * are process-wide, so parallel test runs are turned off. Dispose deletes the folder, and the next
 * constructor overwrites the AppDomain data.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Ixlelin.UserPanel;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs screen UID22008A as its host does, on a new database made from db/IXLELIN.sql
// and an application folder holding the printable-document config, adapter and template.
public class UID22008ATests : IDisposable
{
    /// <summary>
    /// Four levels above the test binaries' folder; src/upload/... and db/IXLELIN.sql are read
    /// relative to it, so the output folder must sit at that depth.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../"));
    /// <summary>
    /// A fresh folder per test instance, ending in a slash because every later path is built by
    /// plain concatenation, as in AppPath + "App_Data".
    /// </summary>
    private readonly string AppPath = Path.Combine(Path.GetTempPath(), "UID22008A-" + Guid.NewGuid().ToString("N")) + "/";

    public UID22008ATests()
    {
        foreach (string folder in new[] { "App_Data", "cfg", "Layouts/Default", "System/Extensions" }) Directory.CreateDirectory(AppPath + folder);
        foreach (string file in new[] { "web.config", "cfg/PrintableDocument.xml", "Layouts/Default/UID22008A.lst" }) File.Copy(Root + "src/upload/" + file, AppPath + file);
        // The adapter goes where the existing PrintableDocument comment says adapters are loaded
        // from, System/Extensions under the application folder.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LLDocument.dll"), AppPath + "System/Extensions/LLDocument.dll");
        // StreamContext joins this DataDirectory value with dbName + ".db", so every StreamContext
        // opened by the screen lands on the same App_Data/IXLELIN.db file that Sql writes to.
        AppDomain.CurrentDomain.SetData("DataDirectory", AppPath + "App_Data");
        // What ASP.NET's host sets up, so that web.config under AppPath is read.
        AppDomain.CurrentDomain.SetData(".appPath", AppPath);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        // The schema and seed rows must exist before any Open, because the session, rights,
        // captions and query definitions are all read from this database.
        Sql(File.ReadAllText(Root + "db/IXLELIN.sql"));
    }

    public void Dispose() { Directory.Delete(AppPath, true); }

    /// <summary>
    /// Opens a new connection on each call and runs the whole text in one command, so rows a test
    /// inserts here are visible to the StreamContext connections opened later in Open.
    /// </summary>
    private void Sql(string sql)
    {
        using (var connection = new SqliteConnection("Data Source=" + AppPath + "App_Data/IXLELIN.db"))
        {
            connection.Open();
            new SqliteCommand(sql, connection).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Every call makes a new request and a new page, so the only state that carries over between
    /// calls is what sits in the database or in files under AppPath, such as the Temp cache.
    /// </summary>
    private string Open(string query)
    {
        // Must come before OnInit, since XStatus and ZZGeneral.XRequest read their values from the
        // current request.
        HttpContext.Current = new HttpContext(new HostRequest(AppPath, query));
        var page = new UID22008AUI { APP_PATH = AppPath };
        page.OnInit(HttpContext.Current);
        page.Process();
        var html = new StringWriter();
        page.Render(new HtmlTextWriter(html));
        return html.ToString();
    }

    /// <summary>
    /// The virtual root is "/" and the page is UPl/UID22008A.ashx under AppPath. MapPath strips the
    /// leading slash first, because Path.Combine with a rooted second part would drop AppPath:
    /// "/cfg/PrintableDocument.xml" becomes AppPath + "cfg/PrintableDocument.xml".
    /// </summary>
    private class HostRequest : SimpleWorkerRequest
    {
        private readonly string _AppPath;
        public HostRequest(string appPath, string query) : base("/", appPath, "UPl/UID22008A.ashx", query, TextWriter.Null) { _AppPath = appPath; }
        public override string MapPath(string virtualPath) { return Path.Combine(_AppPath, virtualPath.TrimStart('/')); }
    }

    [Fact]
    public void OpenShowsToolbarFilterFormAndEmptyGrid()
    {
        // The empty grid string is what WebCells gives for a Wxf with no columns and no rows:
        // "<table border=\"1\"><tr>", with no headers and no loop passes, then "</tr></table>" and
        // "<p>Records: 0</p>".
        string html = Open("ZZLiveBlock=DEMO");
        foreach (string part in new[] { "<h1>Vendor Items</h1>", ">Search</button>", ">Preview</button>", ">Cancel</button>",
            "<td>Vendor</td>", "<td>Item No.</td>", "<td>Vendor Item No.</td>", "<td>Category</td>", "<td>Screen</td>", ">UID22008A</td>",
            "name=\"Txt_VENITEM_VEN_CODE\"", "name=\"Txt_VENITEM_ITEM_NO\"", "name=\"Txt_VENITEM_VEN_ITEM_NO\"", "name=\"Txt_PARTBLM_CAT_CODE\"",
            "<table border=\"1\"><tr></tr></table><p>Records: 0</p>" })
            Assert.Contains(part, html);

        // With the layout template file gone, the test expects the screen to offer Search but no
        // Preview; dbToolbar adds PREVIEW only when ODTP_STATUS_CODE is PRN.
        File.Delete(AppPath + "Layouts/Default/UID22008A.lst");
        html = Open("ZZLiveBlock=DEMO");
        Assert.Contains(">Search</button>", html);
        Assert.DoesNotContain(">Preview</button>", html);
    }

    [Fact]
    public void RefusesWithoutSessionEndedSessionOrAccessRight()
    {
        // ENDED is meant as an inactive session and GUEST as an active one without the access
        // right; NOPE has no row at all.
        Sql("INSERT INTO ZZLIVEM VALUES ('ENDED', 'ADMIN', 'en', 0), ('GUEST', 'GUEST', 'en', 1)");
        foreach (var refusal in new[] { new[] { "NOPE", "Your session has timed out" }, new[] { "ENDED", "This session has ended" },
            new[] { "GUEST", "You have no access right" } })
        {
            // SEARCH is posted so that each refusal is also shown to stop the search: there is no
            // filter form and no V00 row.
            string html = Open("ZZLiveBlock=" + refusal[0] + "&ZZEventStatus=SEARCH");
            Assert.Contains("<p class=\"message\">" + refusal[1], html);
            Assert.DoesNotContain("Txt_VENITEM_VEN_CODE", html);
            Assert.DoesNotContain("<td>V00", html);
        }
    }

    [Fact]
    public void SearchShowsOnlyTheMatchingRowsAndCachesThem()
    {
        // The empty item filter adds no condition, because AddXWhereClause skips empty values, so
        // only VEN_CODE = 'V001' narrows the rows.
        string html = Open("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_VENITEM_VEN_CODE=V001&Txt_VENITEM_ITEM_NO=");
        Assert.Contains("<th>Vendor</th><th>Item No.</th><th>Item Name</th><th>Vendor Item No.</th><th>Category</th>", html);
        Assert.Contains("<td>V001</td><td>P100</td><td>Hex bolt M8</td><td>A-8100</td><td>FAST</td>", html);
        Assert.DoesNotContain("<td>V002</td>", html);
        Assert.Contains("Records: 3", html);
        // The posted filter comes back in its box, since WebBox.Value falls back to the request
        // when Text is empty.
        Assert.Contains("value=\"V001\"", html);

        // The cache key is taken from the preview link, whose ampersands are HTML-encoded as
        // &amp;. The same key names the Temp/<key>.xml file that XDataCache.Write saves and the
        // hidden Txt_LOGON_CACHE input.
        string cache = Regex.Match(html, "PrintableDocument.ashx\\?Txt_LOGON_CACHE=(\\w+)&amp;Txt_UID_CODE=UID22008A&amp;l=en&amp;d=IXLELIN&amp;").Groups[1].Value;
        Assert.Contains("A-8200", File.ReadAllText(AppPath + "Temp/" + cache + ".xml"));
        Assert.Contains("name=\"Txt_LOGON_CACHE\" value=\"" + cache + "\"", html);

        // A quote in a filter value is doubled: the query still runs and finds the one row.
        html = Open("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_VENITEM_VEN_ITEM_NO=" + HttpUtility.UrlEncode("A'300"));
        Assert.Contains("<td>P300</td>", html);
        Assert.Contains("Records: 1", html);
    }

    [Fact]
    public void MissingQueryDefinitionShowsTheMessage()
    {
        // Without a ZUREFXM row, ZZRefx.Refx throws LogisticException("lbl_NoQueryDefinition",
        // "ZUREFXM", UGET_CODE). MessageInfo shapes the text as caption + " (" + "ZUREFXM" + " " +
        // "QDD22008A" + ")", which is the paragraph expected below.
        Sql("DELETE FROM ZUREFXM");
        string html = Open("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH");
        Assert.Contains("<p class=\"message\">The definition of this query is missing. (ZUREFXM QDD22008A)</p>", html);
        Assert.Contains("Records: 0", html);
    }

    [Fact]
    public void FilterFormFollowsTheMetadata()
    {
        // Expected effects of these rows: each datetime column gets _FM and _TO date boxes, except
        // on the VARIABLE table, where only _FM appears. AMT's 2 decimals give step 0.01, as 10^-2
        // in WebDigitBox. The KIND options, inserted X before S, come out S first because XOption
        // sorts by ORDINAL. RELY_VIEW and RELY_DEFAULT give an onblur refresh and a browse button.
        Sql(@"INSERT INTO ZUPRGDTM (UID_CODE, ORDINAL, TABLE_NAME, COLUMN_NAME, COLUMN_TP_CODE, COLUMN_CLASS_CODE, OPT_CODE, RELY_VIEW, RELY_DEFAULT) VALUES
              ('UID22008A', 50, 'VENITEM', 'T_DATE', 'datetime', '', '', '', ''),
              ('UID22008A', 51, 'VARIABLE', 'T_ASOF', 'datetime', '', '', '', ''),
              ('UID22008A', 52, 'VENITEM', 'T_PRICE', '', 'AMT', '', '', ''),
              ('UID22008A', 53, 'VENITEM', 'T_OK', 'boolean', '', '', '', ''),
              ('UID22008A', 54, 'VENITEM', 'T_KIND', '', '', 'KIND', '', ''),
              ('UID22008A', 55, 'VENITEM', 'T_LOOK', '', '', '', 'QVLOOK', 'QDDLOOK');
            INSERT INTO ZUCOLUTM VALUES ('VENITEM', 'T_PRICE', 'decimal', 0);
            INSERT INTO ZTCLASSM VALUES ('AMT', 2);
            INSERT INTO ZZOPTM VALUES ('KIND', 2, 'X', 'Special'), ('KIND', 1, 'S', 'Standard');");
        string html = Open("ZZLiveBlock=DEMO");
        foreach (string part in new[] { "type=date name=\"Txt_VENITEM_T_DATE_FM\"", "type=date name=\"Txt_VENITEM_T_DATE_TO\"",
            "type=date name=\"Txt_VARIABLE_T_ASOF_FM\"", "type=number step=0.01 name=\"Txt_VENITEM_T_PRICE\"",
            "type=checkbox name=\"Txt_VENITEM_T_OK\"",
            "<select name=\"Txt_VENITEM_T_KIND\"><option value=\"S\">Standard</option><option value=\"X\">Special</option></select>",
            "onblur=\"RefreshData(&#39;QVLOOK&#39;,&#39;VIEW&#39;,&#39;Txt_VENITEM_T_LOOK&#39;);\"><button type=button onclick=\"Browse('QDDLOOK'",
            "onblur=\"RefreshData(&#39;QDDVENDOR&#39;,&#39;XREF&#39;,&#39;Txt_VENITEM_VEN_CODE&#39;);\"><button type=button onclick=\"Browse('QDDVENDOR','VENITEM.VEN_CODE'",
            "name=\"Txt_VENITEM_VEN_ITEM_NO\" value=\"\" size=\"40\" onblur=\"\"></td>" })
            Assert.Contains(part, html);
        Assert.DoesNotContain("Txt_VARIABLE_T_ASOF_TO", html);
    }

    [Fact]
    public void PreviewWritesTheDocumentThroughTheAdapter()
    {
        // The script passes the URL-encoded path of the HTML file LLDocument.Execute wrote under
        // APP_PATH/Temp, so the path is decoded before the file is read back.
        string html = Open("ZZLiveBlock=DEMO&ZZEventStatus=PREVIEW&Txt_VENITEM_VEN_CODE=V002");
        string file = HttpUtility.UrlDecode(Regex.Match(html, "<script>llViewer\\('','UID22008A','([^']+)'\\);</script>").Groups[1].Value);
        Assert.StartsWith(AppPath + "Temp/", file);
        string document = File.ReadAllText(file);
        Assert.Contains("<h1>Vendor Items</h1>", document);
        Assert.Contains("<td>V002</td><td>P400</td><td>Cable tie</td><td>B-400</td><td>MISC</td>", document);
        Assert.DoesNotContain("<td>V001</td>", document);

        // With lnk_FILE_Viewer=Y, the test expects a frame pointing at PrintableDocument.ashx with
        // the cache key and the file's URL instead of the viewer script.
        html = Open("ZZLiveBlock=DEMO&ZZEventStatus=PREVIEW&lnk_FILE_Viewer=Y");
        Assert.Matches("<iframe src=\"PrintableDocument.ashx\\?Txt_LOGON_CACHE=\\w+&amp;Txt_UID_CODE=UID22008A&amp;Txt_FileURL=[^\"]+UID22008A_\\w+.html", html);
    }

    [Fact]
    public void CancelGivesTheScreenBackWithoutRows()
    {
        // XStatus writes back every key the page used as a hidden input, so the cancel status
        // shows up there even though the V001 filter was posted and no rows are listed.
        string html = Open("ZZLiveBlock=DEMO&ZZEventStatus=CANCEL&Txt_VENITEM_VEN_CODE=V001");
        Assert.Contains("<input type=\"hidden\" name=\"ZZVIEW_STATUS_CODE\" value=\"CANCEL\">", html);
        Assert.Contains("Records: 0", html);
    }

    [Fact]
    public void LinkOpensTheScreenWithItsFilters()
    {
        // The test expects a parameter with the lnk_ prefix to fill the filter box with the same
        // table and column name.
        Assert.Contains("name=\"Txt_VENITEM_VEN_CODE\" value=\"V001\"", Open("ZZLiveBlock=DEMO&lnk_VENITEM_VEN_CODE=V001"));
    }
}
