/*
 * Produces a tabular result for one screen. It sets header variables on a Wxf writer, resolves a
 * stored query definition by code, and adds one filter per mapped column from request values. It
 * then runs the built SQL, declares one output column per attribute mapping, and copies every
 * result row into the writer. Process reads ZZLiveBlock, Trans, UID_CODE and ZZLOGON_ID from the
 * base BBTask and passes them into its helpers. The caller reads the filled writer back through
 * WXFLite.
 */
using System;
using Ixlelin.Framework;
using Ixlelin.Framework.Util;
using Dot.StreamObject;

namespace Ixlelin.UserPanel
{
    public class UID22008ABB : BBTask
    {

        private const string ZFILE_NAME = "UID22008ABB";
        /// <summary>
        /// Assigned from the statement builder inside Process, so it stays null until Process has
        /// run.
        /// </summary>
        ZZQLite objZZQLite;
        ZZDataPermission _DataPermission = new ZZDataPermission();
        /// <summary>
        /// Returned by the FileName property; Process itself never reads it.
        /// </summary>
        private string _FileName = "UID22008A";

        XConvert _Convert = new XConvert();

        private Wxf _WXFLite = new Wxf();
        ZZCaptions _Captions = new ZZCaptions();
        public UID22008ABB()
        {
        }

        public override void OnInit()
        {

        }

        public override void Process()
        {
            _Captions.ZZLiveBlock = ZZLiveBlock;
            _Captions.DbName = Trans.DbName;

            _Convert.ZZLiveBlock = ZZLiveBlock;
            _Convert.Trans = Trans;

            // The writer is driven in a fixed order: XDeclareStart, the Variable calls, one
            // XDeclare per column, XDeclareFinal, and only then AddNew and Update for each row.
            _WXFLite.XDeclareStart();
            _WXFLite.Variable("Variables.ZZCOMP_CODE", _Captions.Caption("lbl_ZZCOMP_CODE"));
            _WXFLite.Variable("Variables.ZZUID_CODE", "UID22008A");
            _WXFLite.Variable("Variables.ZZLOGON_ID", ZZLOGON_ID);
            _WXFLite.Variable("Variables.ZZDATE_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _WXFLite.Variable("Variables.ZZUID_TITLE", _Captions.Caption("lbl_UID22008A"));
            _WXFLite.Variable("Variables.ZZCONTINUE", _Captions.Caption("lbl_ZZCONTINUE"));
            _WXFLite.Variable("Variables.ZZFINISH", _Captions.Caption("lbl_ZZFINISH"));
            _WXFLite.Variable("Variables.ZZRANGE_FM", _Captions.Caption("lbl_ZZRANGE_FM"));
            _WXFLite.Variable("Variables.ZZRANGE_TO", _Captions.Caption("lbl_ZZRANGE_TO"));
            _WXFLite.Variable("Variables.ZZPRINT_DATE", _Captions.Caption("lbl_ZZPRINT_DATE"));
            _WXFLite.Variable("Variables.ZZPRINT_TIME", _Captions.Caption("lbl_ZZPRINT_TIME"));
            // The format puts a literal 1900 in front of MinValue's month and day, so the value is
            // "1900-01-01", declared with the datetime type.
            _WXFLite.Variable("Variables.DateTime_MinValue", DateTime.MinValue.ToString("1900-MM-dd"), "datetime");
            _WXFLite.Variable("XCaption.Page_No", _Captions.Caption(UID_CODE, "lbl_Page_No"));




            _WXFLite.Variable("ZZAsyncWxfPage", "True");

            #region 
            QueryRows queryRows = new QueryRows(Trans);
            ZZSQLStatement sql = new ZZSQLStatement();
            sql.Trans = Trans;
            sql.ZZLiveBlock = ZZLiveBlock;

            ZZRefx refx = new ZZRefx();
            refx.UGET_CODE = "QDD22008A";
            refx.Trans = Trans;
            // Refx fills USQL_CODE and Ref_Mapping for the code set above, and the lines below use
            // both.
            refx.Refx();
            ZZTrace.Debug(ZFILE_NAME, refx.USQL_CODE);

            sql.UID_CODE = UID_CODE; 
            sql.Process(refx.USQL_CODE);
            objZZQLite = sql.oZZQLite;
            objZZQLite.ZZLiveBlock = this.ZZLiveBlock;

            string _val = "";
            foreach (ZZMapping z in refx.Ref_Mapping)
            {
                // A mapping with access table ORD and column CUST reads request key
                // "Txt_ORD_CUST". The filter itself is keyed by TABLE_NAME and COLUMN_NAME, not by
                // the access names.
                _val = "Txt_" + z.ACCESS_TABLE_NAME + "_" + z.ACCESS_COLUMN_NAME;
                ZZTrace.Debug(ZFILE_NAME, _val);
                ZZTrace.Debug(ZFILE_NAME, z.COLUMN_NAME + ZZGeneral.XRequest(_val));
                string _ColVal = ZZGeneral.XRequest(_val);
                _WXFLite.Variable("XWhere." + z.TABLE_NAME + "." + z.COLUMN_NAME, ZZGeneral.XRequest(_val));

                objZZQLite.AddXWhereClause(z.TABLE_NAME, z.COLUMN_NAME, _ColVal);
            }


            // Runs after every where clause has been added, so the SQLStatement read next includes
            // all the filters.
            objZZQLite.Make();


            String sqlStatement = objZZQLite.SQLStatement;
            ZZTrace.Debug(ZFILE_NAME,sqlStatement);
            queryRows.CommandText = sqlStatement;
            queryRows.Open();




            _Captions.ZZLiveBlock = ZZLiveBlock;
            foreach(AttributeMapping m in objZZQLite.AttributeMappings)
            {
                // Overwrites each mapping's caption in place before it is declared.
                m.Caption = _Captions.Caption(UID_CODE, m.Caption);
                _WXFLite.XDeclare(m);
            }

            _WXFLite.XDeclareFinal();


            while (!queryRows.EOF)
            {

            _WXFLite.AddNew();
               

            int k = 0;
            foreach(AttributeMapping m in objZZQLite.AttributeMappings)
            {
                // Columns are matched by position, so the order of AttributeMappings must match
                // the column order of the query.
                _WXFLite[m.Name] = queryRows[k];
                k++;
            }
                _WXFLite.Update();

                // Without this advance EOF would never become true and the loop would not end.
                queryRows.MoveNext();
            }

            ZZTrace.Debug(ZFILE_NAME, "==**==");
            #endregion

        }

        public Wxf WXFLite
        {
            get { return _WXFLite; }
            set { _WXFLite = value; }
        }

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }


    }
}
