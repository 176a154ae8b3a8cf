// Stand-in for the Ixlelin framework (Ixlelin.Framework): the business task, the query
// definitions, captions, sessions and rights, only what screen UID22008A calls, on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using Dot.StreamObject;
using Ixlelin.Framework.UI;

namespace Ixlelin.Framework
{
    public abstract class BBTask
    {
        public string ZZLiveBlock { get; set; }
        public string ZZLOGON_ID { get; set; }
        public string UID_CODE { get; set; }
        public StreamContext Trans { get; set; }
        public abstract void OnInit();
        public abstract void Process();
    }

    public class ZZDataPermission { }

    public class XConvert
    {
        public string ZZLiveBlock { get; set; }
        public StreamContext Trans { get; set; }
    }

    public class LogisticException : Exception
    {
        public LogisticException(string name, string logistic, string refx) : base(name + ": " + logistic + " " + refx)
        {
            Name = name;
            Logistic = logistic;
            Refx = refx;
        }

        public string Name { get; private set; }
        public string Logistic { get; private set; }
        public string Refx { get; private set; }
    }

    public class AttributeMapping
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    public class ZZMapping
    {
        public string TABLE_NAME { get; set; }
        public string COLUMN_NAME { get; set; }
        public string ACCESS_TABLE_NAME { get; set; }
        public string ACCESS_COLUMN_NAME { get; set; }
    }

    // The data set of a query: variables, declared columns and rows.
    public class Wxf
    {
        private DataRow _Row;
        public DataTable Table { get; } = new DataTable("Wxf");
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();
        public int RecordCount { get { return Table.Rows.Count; } }

        public void XDeclareStart()
        {
            Table.Clear();
            Table.Columns.Clear();
            Variables.Clear();
        }

        public void Variable(string name, string value, string type = "string") { Variables[name] = value; }
        public void XDeclare(AttributeMapping mapping) { Table.Columns.Add(mapping.Name).Caption = mapping.Caption; }
        public void XDeclareFinal() { } // the columns are declared as they come
        public void AddNew() { _Row = Table.NewRow(); }
        public object this[string name] { set { _Row[name] = value; } }
        public void Update() { Table.Rows.Add(_Row); }

        // The columns' captions and at most maxRows rows as an HTML table (the grid and the document).
        public string HtmlTable(int maxRows)
        {
            var html = new StringBuilder("<table border=\"1\"><tr>");
            foreach (DataColumn column in Table.Columns) html.Append("<th>" + HttpUtility.HtmlEncode(column.Caption) + "</th>");
            for (int i = 0; i < Math.Min(maxRows, RecordCount); i++)
            {
                html.Append("</tr><tr>");
                foreach (object value in Table.Rows[i].ItemArray) html.Append("<td>" + HttpUtility.HtmlEncode(value) + "</td>");
            }
            return html + "</tr></table>";
        }
    }

    public class ZZQLite
    {
        private readonly List<string> _Where = new List<string>();
        internal string SQLText;
        public string ZZLiveBlock { get; set; }
        public List<AttributeMapping> AttributeMappings { get; } = new List<AttributeMapping>();
        public string SQLStatement { get; private set; }

        public void AddXWhereClause(string table, string column, string value)
        {
            if (!string.IsNullOrEmpty(value)) _Where.Add(table + "." + column + " = " + QueryRows.Quote(value));
        }

        public void Make()
        {
            SQLStatement = SQLText + (_Where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", _Where));
        }
    }

    public class ZZSQLStatement
    {
        public StreamContext Trans { get; set; }
        public string ZZLiveBlock { get; set; }
        public string UID_CODE { get; set; }
        public ZZQLite oZZQLite { get; private set; }

        public void Process(string usqlCode)
        {
            QueryRows rows = QueryRows.Run(Trans, "SELECT SQL_TEXT FROM ZUSQLM WHERE USQL_CODE = " + QueryRows.Quote(usqlCode));
            if (rows.EOF) throw new LogisticException("lbl_NoQueryDefinition", "ZUSQLM", usqlCode);
            oZZQLite = new ZZQLite { SQLText = rows.getValue("SQL_TEXT") };
            for (rows = QueryRows.Run(Trans, "SELECT * FROM ZUSQLDT WHERE USQL_CODE = " + QueryRows.Quote(usqlCode) + " ORDER BY ORDINAL"); !rows.EOF; rows.MoveNext())
                oZZQLite.AttributeMappings.Add(new AttributeMapping { Name = rows.getValue("ATTRIBUTE_NAME"), Caption = rows.getValue("LABEL_ID") });
        }
    }

    public class ZZRefx
    {
        public string UGET_CODE { get; set; }
        public StreamContext Trans { get; set; }
        public string USQL_CODE { get; private set; }
        public List<ZZMapping> Ref_Mapping { get; } = new List<ZZMapping>();

        public void Refx()
        {
            QueryRows rows = QueryRows.Run(Trans, "SELECT USQL_CODE FROM ZUREFXM WHERE UGET_CODE = " + QueryRows.Quote(UGET_CODE));
            if (rows.EOF) throw new LogisticException("lbl_NoQueryDefinition", "ZUREFXM", UGET_CODE);
            USQL_CODE = rows.getValue("USQL_CODE");
            for (rows = QueryRows.Run(Trans, "SELECT * FROM ZUREFXDT WHERE UGET_CODE = " + QueryRows.Quote(UGET_CODE)); !rows.EOF; rows.MoveNext())
                Ref_Mapping.Add(new ZZMapping
                {
                    TABLE_NAME = rows.getValue("TABLE_NAME"),
                    COLUMN_NAME = rows.getValue("COLUMN_NAME"),
                    ACCESS_TABLE_NAME = rows.getValue("ACCESS_TABLE_NAME"),
                    ACCESS_COLUMN_NAME = rows.getValue("ACCESS_COLUMN_NAME")
                });
        }
    }

    // Captions of ZZCAPTM: the screen's first, then the shared ones (UID_CODE ''), else the label itself;
    // in LOGON_LANG, else the live session's language, else language '' (no session).
    public class ZZCaptions
    {
        private Dictionary<string, string> _Captions;
        public string ZZLiveBlock { get; set; }
        public string DbName { get; set; }
        public string LOGON_LANG { get; set; }

        public void LoadCaption()
        {
            _Captions = new Dictionary<string, string>();
            QueryRows rows = QueryRows.Run(new StreamContext(DbName), "SELECT * FROM ZZCAPTM WHERE LOGON_LANG = COALESCE(NULLIF("
                + QueryRows.Quote(LOGON_LANG) + ", ''), (SELECT LOGON_LANG FROM ZZLIVEM WHERE ZZLiveBlock = " + QueryRows.Quote(ZZLiveBlock) + "), '')");
            for (; !rows.EOF; rows.MoveNext()) _Captions[rows.getValue("UID_CODE") + "|" + rows.getValue("LABEL_ID")] = rows.getValue("CAPTION");
        }

        public string Caption(string label) { return Caption("", label); }

        public string Caption(string uid, string label)
        {
            if (_Captions == null) LoadCaption();
            string caption;
            return _Captions.TryGetValue(uid + "|" + label, out caption) || _Captions.TryGetValue("|" + label, out caption) ? caption : label;
        }
    }

    public class MessageInfo
    {
        public string DbName { get; set; }
        public StreamContext Trans { get; set; }
        public string ZZLiveBlock { get; set; }

        public string XMessageInfo(string uid, string name, string logistic, string refx)
        {
            return new ZZCaptions { ZZLiveBlock = ZZLiveBlock, DbName = DbName }.Caption(uid, name) + " (" + logistic + " " + refx + ")";
        }
    }

    // Live sessions: a row of ZZLIVEM is a signed-in session (sign-in itself is not rebuilt).
    public class XLiveManagement
    {
        private static readonly XLiveManagement _Instance = new XLiveManagement();
        public static XLiveManagement getInstance() { return _Instance; }
        public string DbName { get; set; }

        public VContexts this[string zzLiveBlock]
        {
            get
            {
                var live = new VContexts();
                QueryRows rows = QueryRows.Run(new StreamContext(DbName), "SELECT * FROM ZZLIVEM WHERE ZZLiveBlock = " + QueryRows.Quote(zzLiveBlock));
                if (!rows.EOF)
                {
                    live["LOGON_ID"] = rows.getValue("LOGON_ID");
                    live["LOGON_LANG"] = rows.getValue("LOGON_LANG");
                }
                return live;
            }
        }

        public bool CheckValidRequest(string zzLiveBlock)
        {
            return !QueryRows.Run(new StreamContext(DbName), "SELECT 1 FROM ZZLIVEM WHERE ACTIVE_BIT <> 0 AND ZZLiveBlock = " + QueryRows.Quote(zzLiveBlock)).EOF;
        }
    }

    public class ZZDocsPermission
    {
        public string ZZLiveBlock { get; set; }
        public StreamContext Trans { get; set; }

        public bool AccessRight(string uid, string logonId, string right)
        {
            return !QueryRows.Run(Trans, "SELECT 1 FROM ZZDOCSPM WHERE UID_CODE = " + QueryRows.Quote(uid)
                + " AND LOGON_ID = " + QueryRows.Quote(logonId) + " AND RIGHT_CODE = " + QueryRows.Quote(right)).EOF;
        }
    }

    // The rows of CONTEXT, kept under LOGON_CACHE as APP_PATH/Temp/<LOGON_CACHE>.xml.
    public class XDataCache
    {
        public string LOGON_CACHE { get; set; }
        public string APP_PATH { get; set; }
        public string ZZLOGON_ID { get; set; }
        public string ZZLiveBlock { get; set; }
        public string UID_CODE { get; set; }
        public string IPAddress { get; set; }
        public string DbName { get; set; }
        public Wxf CONTEXT { get; set; }

        public void Write()
        {
            string folder = Path.Combine(APP_PATH, "Temp");
            Directory.CreateDirectory(folder);
            CONTEXT.Table.WriteXml(Path.Combine(folder, LOGON_CACHE + ".xml"), XmlWriteMode.WriteSchema);
        }
    }

    // The base of the printable-document adapters, loaded from System/Extensions/<adapter>.dll.
    public abstract class PrintableDocument
    {
        public string LOGON_LANG { get; set; }
        public string UID_CODE { get; set; }
        public string APP_PATH { get; set; }
        public string Template { get; set; }
        public StreamContext Trans { get; set; }
        public Wxf WXFLite { get; set; }
        public string FileUrl { get; protected set; }
        public abstract void Execute();
    }

    public class dbTab
    {
        public string ZZLiveBlock { get; set; }
        public StreamContext Trans { get; set; }
        public string LOGON_LANG { get; set; }
        public string UID_CODE { get; set; }
        public WebPanels Panels { get; private set; }

        public void Create()
        {
            var captions = new ZZCaptions { ZZLiveBlock = ZZLiveBlock, DbName = Trans.DbName, LOGON_LANG = LOGON_LANG };
            Panels = new WebPanels { Title = captions.Caption(UID_CODE, "lbl_" + UID_CODE) };
        }
    }

    // The query toolbar: SEARCH, PREVIEW (only for a printable screen, ODTP_STATUS_CODE PRN) and CANCEL.
    public class dbToolbar
    {
        public string ZZLiveBlock { get; set; }
        public string LOGON_LANG { get; set; }
        public string BTNS_CODE { get; set; }
        public string UID_CODE { get; set; }
        public string ODTP_STATUS_CODE { get; set; }
        public StreamContext Trans { get; set; }
        public WebBTNS XWebBTNS { get; private set; }

        public void Process()
        {
            var captions = new ZZCaptions { ZZLiveBlock = ZZLiveBlock, DbName = Trans.DbName, LOGON_LANG = LOGON_LANG };
            XWebBTNS = new WebBTNS();
            foreach (string button in ODTP_STATUS_CODE == "PRN" ? new[] { "SEARCH", "PREVIEW", "CANCEL" } : new[] { "SEARCH", "CANCEL" })
                XWebBTNS.Buttons.Add(new KeyValuePair<string, string>(button, captions.Caption(UID_CODE, "lbl_" + button)));
        }
    }

    public class XOption
    {
        public string ZZLiveBlock { get; set; }
        public string UID_CODE { get; set; }
        public string LOGON_LANG { get; set; }
        public string OPT_CODE { get; set; }
        public StreamContext Trans { get; set; }
        public List<KeyValuePair<string, string>> Option { get; private set; }

        public void Process()
        {
            Option = new List<KeyValuePair<string, string>>();
            for (QueryRows rows = QueryRows.Run(Trans, "SELECT * FROM ZZOPTM WHERE OPT_CODE = " + QueryRows.Quote(OPT_CODE) + " ORDER BY ORDINAL"); !rows.EOF; rows.MoveNext())
                Option.Add(new KeyValuePair<string, string>(rows.getValue("OPT_VALUE"), rows.getValue("CAPTION")));
        }
    }

    // The page's status: what was set, else the request's value; every key used goes back as a hidden input.
    public class XStatus
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        private HttpContext _Context;

        public void OnInit(HttpContext context) { _Context = context; }

        public string this[string key]
        {
            get
            {
                string value;
                if (!_Values.TryGetValue(key, out value)) _Values[key] = value = _Context.Request[key] ?? "";
                return value;
            }
            set { _Values[key] = value; }
        }

        public void CodeBlock(TextWriter writer)
        {
            foreach (var value in _Values)
                writer.Write("<input type=\"hidden\" name=\"" + HttpUtility.HtmlEncode(value.Key) + "\" value=\"" + HttpUtility.HtmlEncode(value.Value) + "\">");
        }
    }
}

namespace Ixlelin.Framework.Business
{
    public abstract class BaseAction
    {
        public string UID_CODE { get; set; }
        public string ZZLiveBlock { get; set; }
        public string ZZLOGON_ID { get; set; }
        public string ZZEventStatus { get; set; }
        public string ZZEventArgs { get; set; }
        public string ZZVIEW_STATUS_CODE { get; set; }
        public string LOGON_LANG { get; set; }
        public string DbName { get; set; }
        public string APP_PATH { get; set; }
        public StreamContext Trans { get; set; }

        public abstract void OnInit(HttpContext objHttpContext);
        public abstract void OnSearch();
        public abstract void OnPreview();
        public abstract void OnCancel();
        public abstract void Render(HtmlTextWriter objTextWriter);

        public virtual void Process()
        {
            switch (ZZEventStatus)
            {
                case "SEARCH": OnSearch(); break;
                case "PREVIEW": OnPreview(); break;
                case "CANCEL": OnCancel(); break;
            }
        }
    }
}
