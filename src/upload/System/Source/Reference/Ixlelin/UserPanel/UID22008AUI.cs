/*
 * Drives the UID22008A query screen. OnInit reads window status and session values, opens a
 * transaction on the resolved database, and then runs logon, request and access checks. When they
 * pass, it builds a toolbar, a search form whose fields come from ZUPRGDTM rows, a hidden
 * cache-key box and a read-only result grid. OnSearch and OnPreview run the query through oBB,
 * write its result to an XDataCache entry under a newly generated key, and add an export button
 * that opens PrintableDocument.ashx with that key; OnPreview also has a config-named adapter
 * assembly produce a document file. Render then emits either a bare viewer page for that file or
 * the normal window. OnInit must run first, because it creates the captions, form and transaction
 * the others use, and its cAUTH_CODE flag makes Process skip base processing; column type metadata
 * sits in a static dictionary shared by all instances.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using Dot.StreamObject;
using Ixlelin.Framework;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Util;
using Ixlelin.UserPanel;

namespace Ixlelin.UserPanel
{
    /// <summary>
    /// Page action for screen code UID22008A. The fields at the end of the class hold the widgets
    /// and per-request state that OnInit sets up, and the handlers and Render then read and change
    /// that state.
    /// </summary>
    public class UID22008AUI : Ixlelin.Framework.Business.BaseAction
    {
        /// <summary>
        /// Runs the query and caches its result like OnSearch does. If a printable-document config
        /// and its adapter DLL exist, the adapter then builds a document from the same result, and
        /// its file URL goes into ZZFILE_Url for Render and the startup script.
        /// </summary>
        public override void OnPreview()
        {
                // oBB is given the file name, session block, logon id and transaction before
                // Process. The WXFLite it produces feeds both the grid and the cache entry below.
                oBB.FileName = "UID22008A";

     
                oBB.ZZLiveBlock = this.ZZLiveBlock;
                oBB.ZZLOGON_ID = this.ZZLOGON_ID;
                oBB.Trans = this.Trans;
                oBB.Process();
                WebCells.WXFLite = oBB.WXFLite;

                WebCells.LOGON_LANG = this.LOGON_LANG;
                WebCells.CHECKBOX = false;
                // A fresh key is generated here so the grid and the cache record share it. It is
                // read back from oDC after Write, so the page carries whatever key the cache ends
                // up holding.
                WebCells.LOGON_CACHE =  Ixlelin.Framework.Util.ZZGeneral.XUID();


                // The cache record ties the query result to the key, logon, session block, screen
                // code, client IP address and database, so the export handler can find it later by
                // key.
                XDataCache oDC = new XDataCache();
                oDC.LOGON_CACHE = WebCells.LOGON_CACHE;
                oDC.APP_PATH = this.APP_PATH;
                oDC.ZZLOGON_ID = this.ZZLOGON_ID;
                oDC.ZZLiveBlock = this.ZZLiveBlock;
                oDC.UID_CODE = "UID22008A";
                oDC.IPAddress = Ixlelin.Framework.Util.ZZGeneral.IPAddress();
                oDC.CONTEXT = oBB.WXFLite;
                oDC.DbName = this.DbName;
                oDC.Write();
                WebCells.LOGON_CACHE = oDC.LOGON_CACHE;

                // The .xml file is preferred, and the .config name is tried only when the .xml
                // file is missing. If neither exists, no document is produced and ZZFILE_Url keeps
                // its value.
                string sPrintableDocument = this.APP_PATH + "cfg/PrintableDocument.xml";
                if (   !File.Exists(sPrintableDocument)  )
                {
                    sPrintableDocument  = this.APP_PATH + "cfg/PrintableDocument.config" ;
                }

                if (   File.Exists(sPrintableDocument)  )             
                {
                    StringBuilder sb = new StringBuilder();
                    if ( File.Exists(sPrintableDocument) )             
                    {
                        sb = ZZGeneral.ReadStream(sPrintableDocument);
                    }
                    // The config text is read as key/value pairs. DefaultPrintableDocument names a
                    // format key, and that key's value is the adapter name, used as both DLL base
                    // name and type name. For example, if the setting is xls and xls maps to
                    // XlsAdapter, System/Extensions/XlsAdapter.dll is loaded and a type named
                    // XlsAdapter is created.
                    VContexts Configs = new VContexts(sb.ToString());
                    string DefaultPrintableDocument = Configs.getValue("DefaultPrintableDocument");
                    {
                        // A missing or empty DefaultPrintableDocument setting falls back to the
                        // fixed key assigned below.
                        if (  string.IsNullOrEmpty(DefaultPrintableDocument) ) 
                        {
                            DefaultPrintableDocument = "ll" ;
                        }
                    }
                    string AdapterName = Configs.getValue(DefaultPrintableDocument) ;
                    string sAdapterFile = "";
                    // The adapter step below runs only when this DLL exists, so an unknown adapter
                    // name skips document generation without raising an error.
                    sAdapterFile = this.APP_PATH + "System/Extensions/" + AdapterName + ".dll" ;
                    if (  File.Exists(sAdapterFile) ) 
                    {
                        System.Reflection.Assembly oAssembly= Util.ReadAssembly(sAdapterFile);
                        // CreateInstance looks the type up by the adapter name, so the class name
                        // in the DLL must match the config value exactly. The instance is cast to
                        // PrintableDocument.
                        Ixlelin.Framework.PrintableDocument oPrintableDocument = (PrintableDocument)oAssembly.CreateInstance(AdapterName);
                        
                        // Unlike OnSearch and OnInit, this path uses only the default layout
                        // folder and never a language subfolder.
                        string sLLTemplate = this.APP_PATH + "Layouts/Default/UID22008A.lst" ;
                        if (  File.Exists(sLLTemplate) ) 
                        {
                            // Wxf_LLViewer is raised only when the template file exists. The
                            // template path is handed to the adapter whether or not the file
                            // exists.
                            WebCells.Wxf_LLViewer = true;
                        }
                        oPrintableDocument.LOGON_LANG = this.LOGON_LANG;
						oPrintableDocument.UID_CODE = "UID22008A";
						oPrintableDocument.APP_PATH = this.APP_PATH;
						oPrintableDocument.Trans = this.Trans;
						oPrintableDocument.Template = sLLTemplate;
                        oPrintableDocument.WXFLite = oBB.WXFLite;

                        // Execute must run after all the properties above are set. Its FileUrl is
                        // kept in ZZFILE_Url, which Render serves only if the file exists on disk.
                        oPrintableDocument.Execute();
                        ZZFILE_Url = oPrintableDocument.FileUrl ;
                        ZZTrace.Error(ZFILE_NAME,ZZFILE_Url);
                    }
                }
                    
                // The export button is added only when the cache key is non-empty. Its script
                // opens the document handler with the cache key, the screen code, and the encoded
                // language and database, asking for the xls format.
                if (  oDC.LOGON_CACHE != "") 
                {
                        VContexts vc = new VContexts();

                        vc["BUTTON_ID"] = "btn_" + this.UID_CODE;
                        vc["Caption"] = oZZCaptions.Caption(this.UID_CODE,"lbl_Export_Xls") ;
                        vc["BTN_ATVT_CODE"] = "javascript";
                        vc["STAGEU_STATUS"] = "";
                        vc["STATUS_CODE"] = "";
                        // Language and database go through ScriptUrlValue because they sit inside
                        // a single-quoted window.open argument within a URL.
                        vc["XEVENT_CODE"] = "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + oDC.LOGON_CACHE
                            + "&Txt_UID_CODE=" + this.UID_CODE + "&l=" + ScriptUrlValue(this.LOGON_LANG) + "&d=" + ScriptUrlValue(this.DbName) + "&lnk_DefaultPrintableDocument=xls');";
                        vc["MESSAGE_ID"] = "";
                        vc["STAGE_CODE"] = "";
                        vc["BTN_HK_CODE"] = "" ;
                        vc["TITLE_ID"] = "";
                        vc["ICON_CODE"] = "Xls.gif";
                    oXForm.AddXFuns(vc);
                }

                // The hidden box, named Txt_LOGON_CACHE in OnInit, posts the cache key back with
                // the form. Render also reads it to build the viewer URL.
                WebHideBox.Text     = WebCells.LOGON_CACHE;

                // The startup script hands the URL-encoded ZZFILE_Url to llViewer along with the
                // screen code.
                oWindow.Java_Script = string.Format("llViewer('','UID22008A','{0}');", ZZGeneral.XUrlEncode(ZZFILE_Url)) ;
        }
        /// <summary>
        /// Runs the same query-and-cache path as OnPreview but with no document step. Here the key
        /// is generated on oDC itself, the result's record count is traced, and the template check
        /// prefers a language-specific layout folder.
        /// </summary>
        public override void OnSearch()
        {
            				oBB.FileName = "UID22008A";

				oBB.ZZLiveBlock = this.ZZLiveBlock;
				oBB.ZZLOGON_ID = this.ZZLOGON_ID;
				oBB.Trans = this.Trans;
				oBB.Process();
				WebCells.WXFLite = oBB.WXFLite;

                WebCells.LOGON_LANG = this.LOGON_LANG;
                WebCells.CHECKBOX = false;

                XDataCache oDC = new XDataCache();
                // The key is created on the cache record first, and it is copied to the grid and
                // the hidden box only after Write and the button setup.
                oDC.LOGON_CACHE = Ixlelin.Framework.Util.ZZGeneral.XUID();
                oDC.APP_PATH = this.APP_PATH;
                oDC.ZZLOGON_ID = this.ZZLOGON_ID;
                oDC.ZZLiveBlock = this.ZZLiveBlock;
                oDC.DbName = this.DbName ;
                oDC.UID_CODE = "UID22008A";
                oDC.IPAddress = Ixlelin.Framework.Util.ZZGeneral.IPAddress();
                oDC.CONTEXT = oBB.WXFLite;
                
                // Traces the record count before Write, which helps match a cached entry to the
                // size of the result.
                ZZTrace.Debug(ZFILE_NAME,oBB.WXFLite.RecordCount);
                oDC.Write();
                string sLLTemplate = this.APP_PATH + "Layouts/Default/UID22008A.lst";

                // The language is used in a path only after IsLanguageFolder accepts it, and the
                // localized file is chosen only if it exists. For example, "en" with
                // Layouts/Default/en/UID22008A.lst present selects that file, while "../en" is
                // rejected and the default stays.
                if (this.LOGON_LANG != "" && IsLanguageFolder(this.LOGON_LANG)) 
                {
                    if (File.Exists(this.APP_PATH + "Layouts/Default/" + this.LOGON_LANG + "/UID22008A.lst")) 
                    {
                        sLLTemplate = this.APP_PATH + "Layouts/Default/" + this.LOGON_LANG + "/UID22008A.lst";
                    }
                }
                // Wxf_LLViewer tells the grid that a layout template is available for this screen.
                if (File.Exists(sLLTemplate)) 
                {
                    WebCells.Wxf_LLViewer = true;
                }
                // Builds the same xls export button as OnPreview, pointing at the key this search
                // just wrote.
                if (  oDC.LOGON_CACHE != "") 
                {
                    VContexts vc = new VContexts();

                    vc["BUTTON_ID"] = "btn_" + this.UID_CODE;
                    vc["Caption"] = oZZCaptions.Caption(this.UID_CODE,"lbl_Export_Xls") ;
                    vc["BTN_ATVT_CODE"] = "javascript";
                    vc["STAGEU_STATUS"] = "";
                    vc["STATUS_CODE"] = "";
                    vc["XEVENT_CODE"] = "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + oDC.LOGON_CACHE
                            + "&Txt_UID_CODE=" + this.UID_CODE + "&l=" + ScriptUrlValue(this.LOGON_LANG) + "&d=" + ScriptUrlValue(this.DbName) + "&lnk_DefaultPrintableDocument=xls');";
                    vc["MESSAGE_ID"] = "";
                    vc["STAGE_CODE"] = "";
                    vc["BTN_HK_CODE"] = "" ;
                    vc["TITLE_ID"] = "";
                    vc["ICON_CODE"] = "Xls.gif";
                    oXForm.AddXFuns(vc);
                }

                // Both the grid and the hidden form field receive the key the cache was written
                // under, so later requests and the export link refer to the same entry.
                WebCells.LOGON_CACHE = oDC.LOGON_CACHE;
                WebHideBox.Text     = oDC.LOGON_CACHE;


        }
        /// <summary>
        /// Copies the incoming event status into the view status. Render then stores it back into
        /// XStatus and passes it to the window and the grid.
        /// </summary>
        public override void OnCancel()
        {
            ZZVIEW_STATUS_CODE = ZZEventStatus;
        }
        /// <summary>
        /// cAUTH_CODE is 1 only when OnInit found no logon id or an invalid request. In that case
        /// base processing is skipped entirely.
        /// </summary>
        public override void Process()
        {
				if (cAUTH_CODE == 1) {
					return ;
				}
				// Exceptions from base processing are not rethrown. A LogisticException shows a
				// localized message built from its name, logistic code and reference, and is then
				// traced; a StreamException or any other exception is only traced. The specific
				// catches must come before Exception, or the code will not compile.
				try {
    		       base.Process();
                   
                } catch (LogisticException exp) {
                    MessageInfo oMessageInfo = new MessageInfo();
                    oMessageInfo.DbName = this.DbName;
                    oMessageInfo.Trans = this.Trans;
                    oMessageInfo.ZZLiveBlock = this.ZZLiveBlock;
                    
						oWindow.MessageBox(oMessageInfo.XMessageInfo("UID22008A",exp.Name,exp.Logistic,exp.Refx)) ;
						ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=[" + exp.Message + "]" +
			                                    "<HR>Source=[" + exp.Source + "]" +
			                                    "<HR>StackTrace=[" + exp.StackTrace + "]" +
			                                    "<HR>TargetSite=[" + exp.TargetSite + "]");

				} catch (StreamException exp) {
						ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=[" + exp.Message + "]" +
			                                    "<HR>Source=[" + exp.Source + "]" +
			                                    "<HR>StackTrace=[" + exp.StackTrace + "]" +
			                                    "<HR>TargetSite=[" + exp.TargetSite + "]");
				} catch (Exception exp) {
						ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=[" + exp.Message + "]" +
			                                    "<HR>Source=[" + exp.Source + "]" +
			                                    "<HR>StackTrace=[" + exp.StackTrace + "]" +
			                                    "<HR>TargetSite=[" + exp.TargetSite + "]");
				} finally {
					// Traced on every path, whether base processing ran cleanly or threw.
					ZZTrace.Debug(ZFILE_NAME,"Finally");
				}

        }

        /// <summary>
        /// Sets up each request: status and session values, database and transaction, and tabs,
        /// followed by the logon, request and access checks. The toolbar, search form, hidden box
        /// and grid are built only when all three checks pass. The window's OnInit and the link
        /// prefill always run at the end, whatever the checks decided.
        /// </summary>
        public override void OnInit(System.Web.HttpContext objHttpContext)
        {   
        	    UID_CODE = "UID22008A" ;
        	    // UID_CODE is set before anything else, because oBB, captions, tabs, toolbar and
        	    // form all take it from here.
        	    oBB.UID_CODE = UID_CODE;

                // XStatus is loaded from the HTTP context first. The screen and query codes are
                // then written into it, and the session block, event status and arguments, view
                // status and language are read from it.
                XStatus.OnInit(objHttpContext);

                XStatus["ZZXUID_CODE"] = UID_CODE;
                XStatus["ZZUSQL_CODE"] = "QID22008A" ;
                
                ZZLiveBlock = XStatus["ZZLiveBlock"];
                ZZEventStatus = XStatus["ZZEventStatus"];
                ZZEventArgs = XStatus["ZZEventArgs"];
                ZZVIEW_STATUS_CODE = XStatus["ZZVIEW_STATUS_CODE"];
                LOGON_LANG = XStatus["LOGON_LANG"];
                
                DbName = ZZGeneral.DbName();
                // This single StreamContext is the Trans shared by oBB, the permission checker,
                // tabs, toolbar, form, options, grid and the metadata queries below.
                Trans = new StreamContext(DbName);

                XLiveManagement objXLiveManagement = XLiveManagement.getInstance();
                objXLiveManagement.DbName = DbName ;
                
                // If status carries no language, the one stored for the session block is used and
                // written back into XStatus.
                if (  LOGON_LANG == "" ) 
                {
                    LOGON_LANG = objXLiveManagement[ZZLiveBlock].getValue("LOGON_LANG");
                    XStatus["LOGON_LANG"] = LOGON_LANG;
                }
                // An empty logon id here is what the first gate below treats as a timed-out
                // session.
                ZZLOGON_ID = objXLiveManagement[ZZLiveBlock].getValue("LOGON_ID");

                _DocsPermission.ZZLiveBlock = ZZLiveBlock;
                _DocsPermission.Trans = Trans;
                  
              oZZCaptions = new ZZCaptions();
              oZZCaptions.ZZLiveBlock = ZZLiveBlock;
              oZZCaptions.DbName = DbName;
              oZZCaptions.LOGON_LANG = LOGON_LANG;

              oWindow.ZZLiveBlock = ZZLiveBlock;

                // Tabs are created and added to the window before the checks, so they are present
                // even when an error message is shown.
                dbTab oTab = new dbTab();
                oTab.ZZLiveBlock = ZZLiveBlock;
                oTab.Trans = Trans;
                oTab.LOGON_LANG = LOGON_LANG;
                oTab.UID_CODE = UID_CODE;
                oTab.Create();
                objWebPanels = oTab.Panels;
                
                oWindow.DbName = DbName;
                oWindow.AddPanels(objWebPanels);

                        // The gates run in order: an empty logon id gives the session-timeout
                        // message, and a failed CheckValidRequest gives the invalid-login message.
                        // Both set cAUTH_CODE to 1. A denied ACCESS right only shows a message and
                        // leaves cAUTH_CODE at 0.
                        if (  ZZLOGON_ID.Equals("") ) 
                        {                     	
                        	cAUTH_CODE = 1;
				       		oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_SessionTimeOut")) ;
                        } else {
                            if ( !objXLiveManagement.CheckValidRequest(ZZLiveBlock) )
                            {
                               cAUTH_CODE = 1; 
                               oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_InValidLogin")) ;
                            } else {
                            

								if ( _DocsPermission.AccessRight(  UID_CODE ,
                                    ZZLOGON_ID,
                                    "ACCESS"
                                    )
								) {
									// Captions are loaded only once access is granted. The earlier
									// messages are fetched from oZZCaptions without this call.
									oZZCaptions.LoadCaption();
                                    
                                    dbToolbar oToolbar = new dbToolbar();
                                    oToolbar.ZZLiveBlock = ZZLiveBlock;
                                    oToolbar.LOGON_LANG = LOGON_LANG;
                                    oToolbar.BTNS_CODE = "QUERY";
									oToolbar.UID_CODE = UID_CODE;
									oToolbar.Trans = Trans;

                        			string sLLTemplate = this.APP_PATH   + "Layouts/Default/UID22008A.lst";

                                    if  (  LOGON_LANG != "" && IsLanguageFolder(LOGON_LANG)) 
                                    {
                                         if ( File.Exists(  this.APP_PATH   + "Layouts/Default/" + LOGON_LANG + "/UID22008A.lst" ) ) 
                                         {
                                            sLLTemplate  = this.APP_PATH   + "Layouts/Default/" + LOGON_LANG + "/UID22008A.lst";
                                         }
                                    }
                                    // PRN is chosen only when a layout template exists and the
                                    // client is not mobile, and QRY is chosen otherwise. The
                                    // template path is resolved the same way as in OnSearch,
                                    // preferring the language folder.
                                    if  ( File.Exists(sLLTemplate) && !Ixlelin.Framework.Util.ZZGeneral.IsMobile() ) 
                                    {
                                        oToolbar.ODTP_STATUS_CODE = "PRN";                       
                                    } else  {
                                        oToolbar.ODTP_STATUS_CODE = "QRY";
                                    }
                                    oToolbar.Process();
									objWebBTNS = oToolbar.XWebBTNS;
                               		oWindow.AddToolBar(objWebBTNS);

                              			// oXForm is created only on this access-granted path.
                              			// OnSearch and OnPreview later add their export button to
                              			// it.
                              			oXForm = new XForm();
                              			oXForm.ZZLiveBlock = XStatus["ZZLiveBlock"];
                              		
              							oXForm.Trans = Trans;
              							oXForm.UID_CODE = this.UID_CODE;
              							oXForm.LOGON_LANG = LOGON_LANG;

                                        // One XOption object is reused for every option field in
                                        // the loop below, so each row resets OPT_CODE and calls
                                        // Process before its list is copied.
                                        XOption objXOption = new XOption();
										objXOption.ZZLiveBlock = ZZLiveBlock;
              							objXOption.UID_CODE = this.UID_CODE;
              							objXOption.Trans = Trans;
              							objXOption.LOGON_LANG = LOGON_LANG;

                                        // The viewer mode is on only when the request flag is
                                        // exactly "Y". Render also requires an existing document
                                        // file before it shows the viewer page.
                                        if ( Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_FILE_Viewer") == "Y" )
                                        {
                                            FILE_Viewer = true;
                                        } else {
                                            FILE_Viewer = false;
                                        }
                                        // Each active ZUPRGDTM row for this screen becomes one
                                        // control, or two for a date range, in ORDINAL order.
                                        // UID_CODE in the SQL is the fixed screen code set above.
                                        QueryRows liveUPRGDT = new QueryRows(Trans);
                                        liveUPRGDT.CommandText = "SELECT * FROM ZUPRGDTM WHERE UID_CODE = '" + UID_CODE + 
                                        						"' AND ACTIVE_BIT<>0 ORDER BY ORDINAL" ;
				                        liveUPRGDT.Open();

                                        // Control indexes start at 10000 and rise by one for each
                                        // control added. For example, rows of type datetime then
                                        // text give 10000 (_FM), 10001 (_TO) and 10002.
                                        int Index = 10000 ;
                                        while (!liveUPRGDT.EOF) 
                                        {
                                            string TABLE_NAME = liveUPRGDT.getValue("TABLE_NAME");
                                            string COLUMN_NAME = liveUPRGDT.getValue("COLUMN_NAME");
                                            string STAGEU_STATUS = liveUPRGDT.getValue("STAGEU_STATUS");
                                            string BASE_COLUMN_NAME = liveUPRGDT.getValue("BASE_COLUMN_NAME");
                                            string BASE_TABLE_NAME = liveUPRGDT.getValue("BASE_TABLE_NAME");

                                            string COLUMN_CLASS_CODE = liveUPRGDT.getValue("COLUMN_CLASS_CODE");
                                            string COLUMN_TP_CODE = liveUPRGDT.getValue("COLUMN_TP_CODE");

                                            string DATA_VIEWER = liveUPRGDT.getValue("DATA_VIEWER");
                                            string RELY_DEFAULT = liveUPRGDT.getValue("RELY_DEFAULT");
                                            string RELY_VIEW = liveUPRGDT.getValue("RELY_VIEW");
                                            string OPT_CODE = liveUPRGDT.getValue("OPT_CODE");

                                            // The row flag is inverted here: this local, which
                                            // Compulsory receives, is true when the row's
                                            // COLUMN_NULLABLE is false.
                                            bool COLUMN_NULLABLE = !liveUPRGDT.getBoolean("COLUMN_NULLABLE");
                                            bool LINE_REVEAL = liveUPRGDT.getBoolean("LINE_REVEAL");
                                            bool NEW_LINE = liveUPRGDT.getBoolean("NEW_LINE");

                                            string LABEL_ID = liveUPRGDT.getValue("LABEL_ID");

                                            int COLS_SPAN = liveUPRGDT.getInteger("COLS_SPAN");
                                            int ROWS_SPAN = liveUPRGDT.getInteger("ROWS_SPAN");
                                            int COLUMN_HEIGHT = liveUPRGDT.getInteger("COLUMN_HEIGHT");

                                            int COLUMN_DECIMAL_POINT = 0;

                                            // COLUMN_FIELD joins table and column. For example,
                                            // PARTBLM and CAT_CODE give PARTBLM_CAT_CODE, which
                                            // appears in Txt_PARTBLM_CAT_CODE and in the request
                                            // key lnk_PARTBLM_CAT_CODE. The metadata key adds the
                                            // database name, so entries for different databases
                                            // stay apart.
                                            string COLUMN_FIELD  = TABLE_NAME + "_" + COLUMN_NAME;
                                            string METADATA_NAME = DbName   + "_" + "COLUMN_" + COLUMN_FIELD;

                                            // oData is static, so column type and decimals are
                                            // fetched at most once per key for all instances in
                                            // the process, and entries are never removed here.
                                            // When an entry is found, its type replaces the
                                            // COLUMN_TP_CODE that came from the ZUPRGDTM row.
                                            if ( oData.ContainsKey(METADATA_NAME) )
                                            {
                                                VContexts Local = oData[METADATA_NAME];
                                                COLUMN_TP_CODE = Local.getValue("COLUMN_TP_CODE");
                                                COLUMN_DECIMAL_POINT = Local.getInteger("DECIMAL_POINT");
                                            } else {
                                                QueryRows liveUCOLUMN = new QueryRows(Trans);
                                                VContexts Local = new VContexts();
                                                // Table and column names are quoted by doubling any
                                                // single quotes before they go into the SQL text.
                                                liveUCOLUMN.CommandText = "SELECT COLUMN_TP_CODE,DECIMAL_POINT FROM ZUCOLUTM " +
                                                                            "WHERE TABLE_NAME = '" + (TABLE_NAME ?? "").Replace("'", "''") + "' " +
                                                                            "AND COLUMN_NAME='" + (COLUMN_NAME ?? "").Replace("'", "''") + "'" ;
                                                liveUCOLUMN.Open();

                                                if (  !liveUCOLUMN.EOF ) 
                                                {
                                                    Local["COLUMN_TP_CODE"]=liveUCOLUMN.getValue("COLUMN_TP_CODE");
                                                    Local["DECIMAL_POINT"]=liveUCOLUMN.getInteger("DECIMAL_POINT");
                                                } else {
                                                    Local["COLUMN_TP_CODE"]=COLUMN_TP_CODE;
                                                    Local["DECIMAL_POINT"]=0;
                                                }
                                                liveUCOLUMN.Close();
                                                // The indexer overwrites existing entries. If two
                                                // requests miss the same key at once, both query the
                                                // database and the later write stays.
                                                oData[METADATA_NAME] = Local;

                                                COLUMN_TP_CODE = Local.getValue("COLUMN_TP_CODE");
                                                COLUMN_DECIMAL_POINT = Local.getInteger("DECIMAL_POINT");
                                            }

                                            // For decimal columns with a class code, the ZTCLASSM
                                            // decimal places override the column's own. This
                                            // lookup is not cached, so it runs for every such row
                                            // on every request.
                                            if (  COLUMN_TP_CODE == "decimal" && COLUMN_CLASS_CODE != "") 
                                            {
                                                    QueryRows rsZTCLASSM = new QueryRows(Trans);
                                                    rsZTCLASSM.CommandText = "SELECT DECIMAL_POINT FROM ZTCLASSM WHERE COLUMN_CLASS_CODE = '" + (COLUMN_CLASS_CODE ?? "").Replace("'", "''") + "'" ;
                                                    rsZTCLASSM.Open();
                                                    if ( !rsZTCLASSM.EOF )
                                                    {
                                                        COLUMN_DECIMAL_POINT = rsZTCLASSM.getInteger("DECIMAL_POINT");
                                                    }
                                                    rsZTCLASSM.Close();
                                            }
                                            // Datetime columns become a from/to pair named _FM and
                                            // _TO for a range search, except in table VARIABLE,
                                            // which gets only _FM. The _TO box never starts a new
                                            // line, so it sits beside _FM.
                                            if (COLUMN_TP_CODE == "datetime" ) 
                                            {
				                            	WebDateBox objWebDateBox = new WebDateBox() ;
                                    			objWebDateBox.Name     = "Txt_"    + COLUMN_FIELD + "_FM";
                                    			objWebDateBox.Length   = 40;
			                                    objWebDateBox.Height = COLUMN_HEIGHT ;
			                                    objWebDateBox.Decimal_Point = COLUMN_DECIMAL_POINT ;
				                        objWebDateBox.STATUS_CODE = STAGEU_STATUS;
                                    			objWebDateBox.Compulsory = COLUMN_NULLABLE;
                                                objWebDateBox.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                    			objWebDateBox.COLSPAN = COLS_SPAN;
                                    			objWebDateBox.ROWSPAN = ROWS_SPAN;
                                    			objWebDateBox.NEW_LINE = NEW_LINE;
                                    			objWebDateBox.NEW_CELL = true ;
                                    			objWebDateBox.LINE_REVEAL = LINE_REVEAL;

				                                objWebDateBox.Index = Index++;
                                    			oXForm.AddObject(objWebDateBox);

                                                if (  TABLE_NAME != "VARIABLE" ) 
                                                {
                                                    objWebDateBox = new WebDateBox() ;
                                                    objWebDateBox.Name     = "Txt_"    + COLUMN_FIELD + "_TO";
                                                    objWebDateBox.Length   = 40;
                                                    objWebDateBox.Height = COLUMN_HEIGHT ;
                                                    objWebDateBox.Decimal_Point = COLUMN_DECIMAL_POINT ;
                                        objWebDateBox.STATUS_CODE = STAGEU_STATUS;
                                                    objWebDateBox.Compulsory = COLUMN_NULLABLE;
                                                    objWebDateBox.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                                    objWebDateBox.COLSPAN = COLS_SPAN;
                                                    objWebDateBox.ROWSPAN = ROWS_SPAN;
                                                    objWebDateBox.NEW_LINE = false;
                                                    objWebDateBox.NEW_CELL = true ;
                                                    objWebDateBox.LINE_REVEAL = LINE_REVEAL;

                                                    objWebDateBox.Index = Index++;
                                                    oXForm.AddObject(objWebDateBox);
                                                }
                                            } else if (COLUMN_TP_CODE == "decimal" )  {
				                            	WebDigitBox objWebDigitBox = new WebDigitBox() ;
                                    			objWebDigitBox.Name     = "Txt_"    + COLUMN_FIELD;
                                    			objWebDigitBox.Length   = 8;
			                                    objWebDigitBox.Height = COLUMN_HEIGHT ;
			                                    objWebDigitBox.Decimal_Point = COLUMN_DECIMAL_POINT ;
				                        objWebDigitBox.STATUS_CODE = STAGEU_STATUS;
                                    			objWebDigitBox.Compulsory = COLUMN_NULLABLE;
                                                objWebDigitBox.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                    			objWebDigitBox.COLSPAN = COLS_SPAN;
                                    			objWebDigitBox.ROWSPAN = ROWS_SPAN;
                                    			objWebDigitBox.NEW_LINE = NEW_LINE;
                                    			objWebDigitBox.NEW_CELL = true ;
                                    			objWebDigitBox.LINE_REVEAL = LINE_REVEAL;

				                                objWebDigitBox.Index = Index++;
                                    			oXForm.AddObject(objWebDigitBox);
                                            } else if (COLUMN_TP_CODE == "boolean" )  {
				                            	WebCheckBox objWebCheckBox = new WebCheckBox() ;
                                    			objWebCheckBox.Name     = "Txt_"    + COLUMN_FIELD;
                                    			objWebCheckBox.Length   = 8;
			                                    objWebCheckBox.Height = COLUMN_HEIGHT ;
				                        objWebCheckBox.STATUS_CODE = STAGEU_STATUS;
                                    			objWebCheckBox.Compulsory = COLUMN_NULLABLE;
                                                objWebCheckBox.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                    			objWebCheckBox.COLSPAN = COLS_SPAN;
                                    			objWebCheckBox.ROWSPAN = ROWS_SPAN;
                                    			objWebCheckBox.NEW_LINE = NEW_LINE;
                                    			objWebCheckBox.NEW_CELL = true ;
                                    			objWebCheckBox.LINE_REVEAL = LINE_REVEAL;

				                                objWebCheckBox.Index = Index++;
                                    			oXForm.AddObject(objWebCheckBox);
                                            } else if (OPT_CODE != "" )  {
                                                    WebOption objWebOption = new WebOption() ;
                                                    objWebOption.Name     = "Txt_"    + COLUMN_FIELD;
                                                    objWebOption.Length   = 40;
                                                    objWebOption.Height = COLUMN_HEIGHT ;
                                                    objWebOption.Decimal_Point = COLUMN_DECIMAL_POINT ;
                                        objWebOption.STATUS_CODE = STAGEU_STATUS;
                                                    objWebOption.Compulsory = COLUMN_NULLABLE;
                                                objWebOption.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                                    objWebOption.COLSPAN = 4;
                                                    objWebOption.ROWSPAN = ROWS_SPAN;
                                                    objWebOption.NEW_LINE = NEW_LINE;
                                                    objWebOption.NEW_CELL = true ;
                                                    objWebOption.LINE_REVEAL = LINE_REVEAL;

                                                    objWebOption.Index = Index++;
 
                                                    objXOption.OPT_CODE = OPT_CODE;
                                                    objXOption.Process();
                                                    objWebOption.Option = objXOption.Option;

                                                    oXForm.AddObject(objWebOption);
                                            } else  {
                                                // Everything else becomes a text box that spans four
                                                // columns.
                                                WebTextBox objWebTextBox = new WebTextBox() ;

                                                objWebTextBox.Name     = "Txt_"    + COLUMN_FIELD;
                                                objWebTextBox.Length   = 40;
                                                objWebTextBox.Height = COLUMN_HEIGHT ;
                                                objWebTextBox.Decimal_Point = COLUMN_DECIMAL_POINT ;
                                    objWebTextBox.STATUS_CODE = STAGEU_STATUS;
                                                objWebTextBox.Compulsory = COLUMN_NULLABLE;
                                                objWebTextBox.Caption = oZZCaptions.Caption(UID_CODE,LABEL_ID);

                                                objWebTextBox.COLSPAN = 4;
                                                objWebTextBox.ROWSPAN = ROWS_SPAN;
                                                objWebTextBox.NEW_LINE = NEW_LINE;
                                                objWebTextBox.NEW_CELL = true ;
                                                objWebTextBox.LINE_REVEAL = LINE_REVEAL;

                                                objWebTextBox.Index = Index++;
                                                // Only text boxes are prefilled, from the request
                                                // key lnk_ followed by the field name; other control
                                                // types start empty.
                                                objWebTextBox.Text = Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_" + COLUMN_FIELD);
                                                // RELY_DEFAULT attaches a lookup browser whose
                                                // active field is the base table and column, and
                                                // DATA_VIEWER decides how the browser shows data.
                                                if (  RELY_DEFAULT != "" )
                                                {
                                                WebBrowser objWebBrowser = new WebBrowser();

                                                /*
                                                        According to UGET_CODE 
                                                */
                                                objWebBrowser.UGET_CODE = RELY_DEFAULT  ;
                                                objWebBrowser.Data_Viewer = DATA_VIEWER ;
                                                objWebBrowser.ACTIVE_FIELD = BASE_TABLE_NAME + "." + BASE_COLUMN_NAME ;

                                                /*
                                                        Redefine Text Box Browser
                                                */
                                                objWebTextBox.Browser = objWebBrowser ;
                                                }
                                                // RELY_VIEW takes precedence for the blur handler
                                                // and sends VIEW mode. Otherwise RELY_DEFAULT sends
                                                // XREF mode and also sets UGET_CODE. For example,
                                                // RELY_VIEW V1 on field X_Y gives
                                                // RefreshData('V1','VIEW','Txt_X_Y');.
                                                if (  RELY_VIEW != "" )
                                                {
                                                /*
                                                        RELY_VIEW: special event on blur of textbox,...
                                                            RELY_VIEW will override the setting of RELY_DEFAULT
                                                */
                                                    objWebTextBox.OnBlurEvents = "RefreshData('" + RELY_VIEW + "'" + ",'VIEW','Txt_" + COLUMN_FIELD + "');" ;
                                                } else if (  RELY_DEFAULT != "")  {
                                                    objWebTextBox.OnBlurEvents = "RefreshData('" + RELY_DEFAULT + "'" + ",'XREF','Txt_" + COLUMN_FIELD + "');" ;
                                                    objWebTextBox.UGET_CODE = RELY_DEFAULT ;
                                                }

                                                oXForm.AddObject(objWebTextBox);
                                            }
                                            // Every branch falls through to MoveNext, so each row
                                            // is handled exactly once.
                                            liveUPRGDT.MoveNext();
                                        }
                        		        liveUPRGDT.Close();

               			            // The screen-code caption is registered through AuthObject
               			            // rather than AddObject.
               			            objVENITEM_XUID_CODE.Name = "Txt_VENITEM_XUID_CODE";
               			            objVENITEM_XUID_CODE.Caption = oZZCaptions.Caption(this.UID_CODE,"lbl_XUID_CODE");
                                    objVENITEM_XUID_CODE.Text = "UID22008A";
               			            oXForm.AuthObject(objVENITEM_XUID_CODE);


                                    // This name matches the Txt_LOGON_CACHE parameter used by the
                                    // export script and the viewer URL.
                                    WebHideBox.Name = "Txt_LOGON_CACHE";
                                    oXForm.AddObject(WebHideBox);

                                    // The grid is named by the query code written into XStatus
                                    // earlier, and it is read-only with 20 rows per page.
                                    WebCells.Name = "QID22008A";
                                    WebCells.PickUp = false;

                                    WebCells.Trans = Trans;
                                    WebCells.ZZLiveBlock = ZZLiveBlock;
                                    WebCells.AsyncWxfPage = false;
									WebCells.OperationMode = "ReadOnly";
									WebCells.PageSize = 20;
                                    WebCells.DbName = DbName;
                                    WebCells.LOGON_LANG = LOGON_LANG;

                                    oWindow.AddWxfPanel(WebCells);
                        						oWindow.AddWebForm(oXForm);
        									
        									
                                    	} else {
				       								oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_AccessRight"));
                                    	}
                        	}
                        }
                // Runs whatever the checks decided, so the window is always initialized with
                // whatever panels, toolbar or messages were added.
                oWindow.OnInit(objHttpContext);

                // The link prefill runs last, after the form has been built, and on every path.
                this._Initialize(objHttpContext);     	
        }

        /// <summary>
        /// Copies each non-empty lnk_ request value into its matching text box and traces it. An
        /// empty or missing value leaves that box's text unchanged.
        /// </summary>
        private void _Initialize(System.Web.HttpContext objHttpContext)
        {
        	    if ( Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_CODE") != "" )
						{
							ZZTrace.Debug(ZFILE_NAME,"lnk_VENITEM_VEN_CODE=["   + Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_CODE") + "]");
							objVENITEM_VEN_CODE.Text = Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_CODE") ;
						}
			    if ( Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_ITEM_NO") != "" )
						{
							ZZTrace.Debug(ZFILE_NAME,"lnk_VENITEM_ITEM_NO=["   + Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_ITEM_NO") + "]");
							objVENITEM_ITEM_NO.Text = Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_ITEM_NO") ;
						}
			    if ( Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_ITEM_NO") != "" )
						{
							ZZTrace.Debug(ZFILE_NAME,"lnk_VENITEM_VEN_ITEM_NO=["   + Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_ITEM_NO") + "]");
							objVENITEM_VEN_ITEM_NO.Text = Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_VENITEM_VEN_ITEM_NO") ;
						}
			    if ( Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_PARTBLM_CAT_CODE") != "" )
						{
							ZZTrace.Debug(ZFILE_NAME,"lnk_PARTBLM_CAT_CODE=["   + Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_PARTBLM_CAT_CODE") + "]");
							objPARTBLM_CAT_CODE.Text = Ixlelin.Framework.Util.ZZGeneral.XRequest("lnk_PARTBLM_CAT_CODE") ;
						}
        }

        /// <summary>
        /// Emits a bare page holding the document viewer only when lnk_FILE_Viewer was "Y" and
        /// ZZFILE_Url names an existing file. In every other case it renders the normal window and
        /// grid.
        /// </summary>
        public override void Render(HtmlTextWriter objTextWriter)
        {
            bool bFileReady = false ;

            ZZTrace.Debug(ZFILE_NAME,ZZFILE_Url);

            // An empty ZZFILE_Url, meaning no document was produced in this request, skips the
            // existence check and keeps bFileReady false.
            if (   ZZFILE_Url != "" ) 
            {
               {
                     ZZTrace.Debug(ZFILE_NAME,ZZFILE_Url);
                     if (   File.Exists(ZZFILE_Url) ) 
                     {
                         bFileReady = true;
                     }
                }
            }
			

            if ( FILE_Viewer && bFileReady) 
            {
                objTextWriter.WriteLine("<html>");
                objTextWriter.WriteLine("<head>");
                objTextWriter.WriteLine("</head>");
                objTextWriter.WriteLine("<body bgcolor=#F3F6FC topmargin=0 leftmargin=2 marginwidth=0 marginheight=0 border=0 onload='javascript:ZZXWindow();'>");
                objTextWriter.WriteLine("<form name=frmGlobal method=post id=frmGlobal>");
                objTextWriter.WriteLine("</form>");
                // The viewer fetches the file through the handler, using the cache key from the
                // hidden box, the screen code, and the URL-encoded file URL and language.
                oWebDocViewer.FileUrl = "PrintableDocument.ashx?Txt_LOGON_CACHE=" + WebHideBox.Text + 
                                        "&Txt_UID_CODE=UID22008A" + 
                                        "&Txt_FileURL=" + ZZGeneral.XUrlEncode(ZZFILE_Url) + "&Txt_LOGON_LANG=" + HttpUtility.UrlEncode(LOGON_LANG ?? "") ;
                oWebDocViewer.Render(objTextWriter);
                objTextWriter.WriteLine("</body>");
                objTextWriter.WriteLine("</html>");
            } else  {
                // Status values are pushed into the window and grid before they process and
                // render. ZZVIEW_STATUS_CODE, which OnCancel may have changed, is also stored back
                // into XStatus.
                WebCells.ZZLiveBlock = ZZLiveBlock;
                oWindow.Trans = Trans;
                oWindow.VIEW_STATUS_CODE = ZZVIEW_STATUS_CODE;
                XStatus["ZZVIEW_STATUS_CODE"] = ZZVIEW_STATUS_CODE;
                WebCells.STATUS_CODE = "VIEW";
                WebCells.VIEW_STATUS_CODE = ZZVIEW_STATUS_CODE;

                WebCells.LOGON_LANG = LOGON_LANG;
                // The grid is processed in VIEW status, using the key and data set earlier by
                // OnSearch or OnPreview.
                WebCells.Process();
                WebCells.AsyncWxfPage = false;

                oWindow.WindowsStatus = XStatus;
                oWindow.UID_CODE      = "UID22008A" ;
                oWindow.LOGON_LANG   = LOGON_LANG ;
                oWindow.APP_PATH     = APP_PATH ;
                oWindow.Template = "";
                oWindow.Render(objTextWriter);

                StringBuilder  sb         = new  StringBuilder();    
                StringWriter   sw       = new  StringWriter(sb);  
                XStatus.CodeBlock(sw);
                oWindow.CodeBlock(sw);
            }
        }
        /// <summary>
        /// Null becomes an empty string, and the value is URL-encoded first and then escaped for a
        /// JavaScript string literal. For example, "a b" becomes "a+b", and a quote in the result
        /// is escaped so it cannot end the surrounding single-quoted argument.
        /// </summary>
        private static string ScriptUrlValue(string value)
        {
            return HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(value ?? ""));
        }

        /// <summary>
        /// Accepts only a non-empty name that contains no invalid file-name characters and is not
        /// "." or "..". Path separators count as invalid, so the name always refers to one folder
        /// directly under Layouts/Default. For example, "fr" passes, while "../x" and ".." fail.
        /// </summary>
        private static bool IsLanguageFolder(string lang)
        {
            return !string.IsNullOrEmpty(lang)
                && lang.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && lang != "." && lang != "..";
        }

        /// <summary>
        /// Source name passed to every ZZTrace call in this class.
        /// </summary>
        private const string ZFILE_NAME = "UID22008AUI";

        private XForm oXForm ;

                              		private WebPanels objWebPanels ;

                              		private ZZCaptions oZZCaptions ;

										/// <summary>
										/// The field shares its type's name. OnInit loads it from
										/// the HTTP context, and Render hands it to the window.
										/// </summary>
										private XStatus XStatus = new XStatus();
                              		/// <summary>
                              		/// The result grid. Its cache key and data are set by OnSearch
                              		/// or OnPreview, and it is processed in Render.
                              		/// </summary>
                              		private WebCells WebCells = new WebCells();
                                    private ZZDocsPermission _DocsPermission = new ZZDocsPermission();

										private Window oWindow = new Window();

										private WebBTNS objWebBTNS = new WebBTNS();
                                        private WebDocViewer oWebDocViewer = new WebDocViewer();

										/// <summary>
										/// Set from the request in OnInit and read by Render
										/// together with the file-existence check.
										/// </summary>
										private bool FILE_Viewer = false;
										/// <summary>
										/// Document file location returned by the adapter in
										/// OnPreview. It stays empty when no document was built.
										/// </summary>
										private string ZZFILE_Url = "";
										/// <summary>
										/// 1 blocks Process. It is set only for a missing logon id
										/// or an invalid request.
										/// </summary>
										private int cAUTH_CODE  = 0;
										/// <summary>
										/// Hidden form field that carries the cache key between the
										/// handlers, Render and the next post.
										/// </summary>
										private WebHideBox WebHideBox = new WebHideBox();
    		protected   WebCaption objVENITEM_XUID_CODE = new WebCaption();
    		/// <summary>
    		/// These boxes receive the lnk_ request values in _Initialize.
    		/// </summary>
    		private WebTextBox objVENITEM_VEN_CODE = new WebTextBox();
    		private WebBrowser objVENITEM_VEN_CODEBrw = new WebBrowser();
    		private WebTextBox objVENITEM_ITEM_NO = new WebTextBox();
    		private WebBrowser objVENITEM_ITEM_NOBrw = new WebBrowser();
    		private WebTextBox objVENITEM_VEN_ITEM_NO = new WebTextBox();
    		private WebTextBox objPARTBLM_CAT_CODE = new WebTextBox();
    		private WebBrowser objPARTBLM_CAT_CODEBrw = new WebBrowser();

                /// <summary>
                /// Query object shared by OnInit, which sets UID_CODE on it, and by OnSearch and
                /// OnPreview, which run it.
                /// </summary>
                private UID22008ABB oBB = new UID22008ABB();

                /// <summary>
                /// Column metadata cache keyed by database, table and column, shared across all
                /// instances and threads, with no eviction.
                /// </summary>
                private static System.Collections.Concurrent.ConcurrentDictionary<string,VContexts> oData = new   System.Collections.Concurrent.ConcurrentDictionary<string,VContexts>() ;
    }
}
