// Stand-in for the web controls of the Ixlelin framework (Ixlelin.Framework.UI):
// the page, its toolbar, form boxes and grid as plain HTML, only what screen UID22008A calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Text;
using Dot.StreamObject;
using Ixlelin.Framework.Util;

namespace Ixlelin.Framework.UI
{
    // What the boxes of a form share: a caption and an input named Name showing Text, or else the posted value.
    public class WebBox
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public string STATUS_CODE { get; set; }
        public string OnBlurEvents { get; set; }
        public int Length { get; set; }
        public int Height { get; set; }
        public int Decimal_Point { get; set; }
        public int COLSPAN { get; set; }
        public int ROWSPAN { get; set; }
        public int Index { get; set; }
        public bool Compulsory { get; set; }
        public bool NEW_LINE { get; set; }
        public bool NEW_CELL { get; set; }
        public bool LINE_REVEAL { get; set; }

        protected string Value { get { return string.IsNullOrEmpty(Text) ? ZZGeneral.XRequest(Name) : Text; } }

        protected virtual string Input() { return Input("text"); }

        protected string Input(string type)
        {
            return "<input type=" + type + " name=\"" + E(Name) + "\" value=\"" + E(Value) + "\" size=\"" + Length + "\" onblur=\"" + E(OnBlurEvents) + "\">";
        }

        internal virtual void Render(TextWriter writer)
        {
            writer.Write("<td>" + E(Caption) + "</td><td colspan=\"" + COLSPAN + "\">" + Input() + "</td>");
        }

        internal static string E(string text) { return HttpUtility.HtmlEncode(text); }
    }

    public class WebBrowser
    {
        public string UGET_CODE { get; set; }
        public string Data_Viewer { get; set; }
        public string ACTIVE_FIELD { get; set; }
    }

    public class WebTextBox : WebBox
    {
        public WebBrowser Browser { get; set; }
        public string UGET_CODE { get; set; }

        // With a Browser, a browse button beside the box.
        protected override string Input()
        {
            return base.Input() + (Browser == null ? "" : "<button type=button onclick=\"Browse('" + E(Browser.UGET_CODE) + "','"
                + E(Browser.ACTIVE_FIELD) + "','" + E(Name) + "')\">...</button>");
        }
    }

    public class WebDateBox : WebBox
    {
        protected override string Input() { return Input("date"); }
    }

    public class WebDigitBox : WebBox
    {
        protected override string Input() { return Input("number step=" + Math.Pow(10, -Decimal_Point).ToString(CultureInfo.InvariantCulture)); }
    }

    public class WebCheckBox : WebBox
    {
        protected override string Input() { return "<input type=checkbox name=\"" + E(Name) + "\" value=\"1\"" + (Value == "1" ? " checked" : "") + ">"; }
    }

    public class WebOption : WebBox
    {
        public List<KeyValuePair<string, string>> Option { get; set; }

        protected override string Input()
        {
            var html = new StringBuilder("<select name=\"" + E(Name) + "\">");
            foreach (var option in Option)
                html.Append("<option value=\"" + E(option.Key) + "\"" + (option.Key == Value ? " selected" : "") + ">" + E(option.Value) + "</option>");
            return html + "</select>";
        }
    }

    public class WebCaption : WebBox
    {
        protected override string Input() { return E(Text); }
    }

    public class WebHideBox : WebBox
    {
        internal override void Render(TextWriter writer) { writer.Write(Input("hidden")); }
    }

    public class WebPanels
    {
        public string Title { get; set; }
    }

    public class WebBTNS
    {
        public List<KeyValuePair<string, string>> Buttons { get; } = new List<KeyValuePair<string, string>>();
    }

    public class XForm
    {
        private readonly List<WebBox> _Objects = new List<WebBox>();
        private readonly List<VContexts> _XFuns = new List<VContexts>();
        public string ZZLiveBlock { get; set; }
        public string UID_CODE { get; set; }
        public string LOGON_LANG { get; set; }
        public StreamContext Trans { get; set; }

        public void AddObject(WebBox box) { _Objects.Add(box); }
        public void AuthObject(WebCaption caption) { _Objects.Add(caption); }
        public void AddXFuns(VContexts function) { _XFuns.Add(function); }

        internal void Render(TextWriter writer)
        {
            writer.Write("<table><tr>");
            foreach (WebBox box in _Objects)
            {
                if (box.NEW_LINE) writer.Write("</tr><tr>");
                box.Render(writer);
            }
            writer.Write("</tr></table>");
            foreach (VContexts function in _XFuns)
                writer.Write("<button type=button id=\"" + WebBox.E(function.getValue("BUTTON_ID")) + "\" onclick=\""
                    + WebBox.E(function.getValue("XEVENT_CODE")) + "\">" + WebBox.E(function.getValue("Caption")) + "</button>");
        }
    }

    // The grid: the columns' captions of WXFLite, at most PageSize rows and the record count; empty before a search.
    public class WebCells
    {
        internal string Html { get; private set; }
        public Wxf WXFLite { get; set; }
        public string Name { get; set; }
        public string LOGON_LANG { get; set; }
        public string LOGON_CACHE { get; set; }
        public string ZZLiveBlock { get; set; }
        public string OperationMode { get; set; }
        public string DbName { get; set; }
        public string STATUS_CODE { get; set; }
        public string VIEW_STATUS_CODE { get; set; }
        public bool CHECKBOX { get; set; }
        public bool Wxf_LLViewer { get; set; }
        public bool PickUp { get; set; }
        public bool AsyncWxfPage { get; set; }
        public int PageSize { get; set; }
        public StreamContext Trans { get; set; }

        public void Process()
        {
            Wxf rows = WXFLite ?? new Wxf();
            Html = "<div id=\"" + WebBox.E(Name) + "\">" + rows.HtmlTable(PageSize) + "<p>Records: " + rows.RecordCount + "</p></div>";
        }
    }

    public class WebDocViewer
    {
        public string FileUrl { get; set; }

        public void Render(TextWriter writer)
        {
            writer.Write("<iframe src=\"" + WebBox.E(FileUrl) + "\" width=\"100%\" height=\"100%\"></iframe>");
        }
    }

    // The page: the status's hidden inputs, the panels' titles, the messages, the toolbar, the forms, the grids and the script.
    public class Window
    {
        private readonly List<string> _Messages = new List<string>();
        private readonly List<WebPanels> _Panels = new List<WebPanels>();
        private readonly List<WebBTNS> _ToolBars = new List<WebBTNS>();
        private readonly List<XForm> _Forms = new List<XForm>();
        private readonly List<WebCells> _Grids = new List<WebCells>();
        public string ZZLiveBlock { get; set; }
        public string DbName { get; set; }
        public string VIEW_STATUS_CODE { get; set; }
        public string UID_CODE { get; set; }
        public string LOGON_LANG { get; set; }
        public string APP_PATH { get; set; }
        public string Template { get; set; }
        public string Java_Script { get; set; }
        public XStatus WindowsStatus { get; set; }
        public StreamContext Trans { get; set; }

        public void MessageBox(string message) { _Messages.Add(message); }
        public void AddPanels(WebPanels panels) { _Panels.Add(panels); }
        public void AddToolBar(WebBTNS buttons) { _ToolBars.Add(buttons); }
        public void AddWebForm(XForm form) { _Forms.Add(form); }
        public void AddWxfPanel(WebCells cells) { _Grids.Add(cells); }
        public void OnInit(HttpContext context) { } // nothing to prepare in the stand-in

        public void Render(TextWriter writer)
        {
            writer.Write("<html><head><title>" + WebBox.E(UID_CODE) + "</title></head><body><form method=\"post\">");
            WindowsStatus.CodeBlock(writer);
            foreach (WebPanels panels in _Panels) writer.Write("<h1>" + WebBox.E(panels.Title) + "</h1>");
            foreach (string message in _Messages) writer.Write("<p class=\"message\">" + WebBox.E(message) + "</p>");
            foreach (WebBTNS buttons in _ToolBars)
                foreach (var button in buttons.Buttons)
                    writer.Write("<button type=submit onclick=\"this.form.ZZEventStatus.value='" + button.Key + "'\">" + WebBox.E(button.Value) + "</button>");
            foreach (XForm form in _Forms) form.Render(writer);
            foreach (WebCells cells in _Grids) writer.Write(cells.Html);
            CodeBlock(writer);
            writer.Write("</form></body></html>");
        }

        public void CodeBlock(TextWriter writer) { writer.Write("<script>" + Java_Script + "</script>"); }
    }
}
