/*
 * Loads order-position data from an Oracle database for a report and fills in per-position yarn
 * lot details. Each query method builds a parameterised OracleCommand on the inherited OracleDB
 * connection and runs it through Connect2Proxy. It then renames the first result table, hands
 * chosen quantity columns to DivideBy100, re-reads text columns from their Latin-1 bytes as
 * GB2312, and merges the table into a new DataSet. BuildABPOS works on a detached copy of one
 * input row, calls GetVKPOS and GetZUTEI on it, then copies the values back and raises a progress
 * status. Query failures are logged through Tracer and give an empty or partial DataSet instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ReflectionStudio.Core.Events;
using FCMCL;

using System.Collections;
using System.Data;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    public class GB12Data : BaseFunction
    {
        /// <summary>
        /// Prefix for the ABPOS label built in BuildABPOS, so log lines from different workers can
        /// be told apart.
        /// </summary>
        public int ThreadCount = 0;
        public GB12Data()
            : base()
        { }

        public GB12Data(System.Collections.Generic.Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        { }

        /// <summary>
        /// Finalizer: closes the inherited connection when the object is collected, on the
        /// finalizer thread and at a time the caller does not control.
        /// </summary>
        ~GB12Data()
        {
            if (OracleDB != null)
            {
                OracleDB.Close();
            }
        }

        /// <summary>
        /// Returns open WB and PR positions joined to their GAAUF rows, filtered only by the
        /// ABPERLKZ value of the given row; on error or no result the returned DataSet has no
        /// tables.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();

                // LEFT JOIN on GSDAT keeps positions without a matching GSDAT row, with HLTNUM
                // then null; DISTINCT collapses duplicate rows from the joins.
                sqlCommand.CommandText = "SELECT DISTINCT ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPART, ABPVAR, ABPFARBE,0 as ABPRESMGE,P.ABPERLKZ,P.ABPERLDAT,GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7,GSAGARNNR AS HLTNUM FROM  ABPOS P JOIN GAAUF F ON P.ABPAUFART IN ('WB','PR') AND F.GAAUFKRS=P.ABPAUFKRS AND F.GAAUFLFD=P.ABPAUFLFD AND F.GAAUFPOS=P.ABPAUFPOS LEFT JOIN GSDAT B ON F.GAMANDANT = B.GSMANDANT AND F.GAART = B.GSART AND F.GAVAR = B.GSVAR  WHERE ABPMANDANT='00'  AND ABPERLKZ=:ABPERLKZ ORDER BY  1,2,3"; 

                // Only ABPERLKZ is read from the row, so any row with that column can drive the
                // query.
                sqlCommand.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                dsTmp = Connect2Proxy(sqlCommand);
                if (dsTmp.Tables.Count > 0)
                {
                    dt = dsTmp.Tables[0];
                    // Callers look the result up by the name "ABPOS", not by index.
                    dt.TableName = "ABPOS";

                    // All seven GAKG columns go to DivideBy100 in this order before the rows are
                    // touched.
                    Queue columnsInQueue = new Queue();

                    columnsInQueue.Enqueue("GAKG1");
                    columnsInQueue.Enqueue("GAKG2");
                    columnsInQueue.Enqueue("GAKG3");
                    columnsInQueue.Enqueue("GAKG4");
                    columnsInQueue.Enqueue("GAKG5");
                    columnsInQueue.Enqueue("GAKG6");
                    columnsInQueue.Enqueue("GAKG7");
                    DivideBy100(dt, columnsInQueue);
                    foreach (DataRow dr in dt.Rows)
                    {
                      // The text arrives with each GB2312 byte held as one Latin-1 character;
                      // encoding to ISO-8859-1 gets the raw bytes back, and decoding them as
                      // GB2312 gives the intended characters. Values are trimmed first.
                      byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["ABPFARBE"].ToString().Trim());
                      string temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                      dr["ABPFARBE"] = temp;

                      buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GAFARBE"].ToString().Trim());
                      temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                      dr["GAFARBE"] = temp;
                    }

                    // Merging into a new DataSet returns the renamed table without handing back
                    // the proxy's DataSet itself.
                    ds.Merge(dsTmp);

                }
            }

            catch (Exception x)
            {
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }

        /// <summary>
        /// Like GetABPOS but for VW positions: through ABAUFM it follows each VW position to the
        /// linked position W and returns W's order key, article and colour with the VW position's
        /// GAAUF yarn data.
        /// </summary>
        public DataSet GetVWABPOS(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();

                // GAKG3>0 and GAKG5=0 are tested on the stored values, before DivideBy100 runs on
                // the result, so the zero test is not affected by the scaling.
                sqlCommand.CommandText = "SELECT DISTINCT P.ABPAUFART,W.ABPAUFKRS,W.ABPAUFLFD,W.ABPAUFPOS,W.ABPART,0 as ABPRESMGE,W.ABPVAR, W.ABPFARBE, GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7  FROM  ABPOS P JOIN GAAUF F ON P.ABPAUFART IN ('VW') AND F.GAAUFKRS=P.ABPAUFKRS AND F.GAAUFLFD=P.ABPAUFLFD AND F.GAAUFPOS=P.ABPAUFPOS RIGHT JOIN ABAUFM MU ON P.ABPAUFKRS=MU.ABAAUFKRS AND P.ABPAUFLFD=MU.ABAAUFLFD AND P.ABPAUFPOS=MU.ABAAUFPOS RIGHT JOIN ABPOS W ON W.ABPAUFKRS=MU.ABAVKAUFKRS AND W.ABPAUFLFD=MU.ABAVKAUFLFD AND W.ABPAUFPOS=MU.ABAVKAUFPOS  WHERE P.ABPMANDANT='00'  AND P.ABPERLKZ=:ABPERLKZ AND GAKG3>0 AND GAKG5=0 ORDER BY  1,2,3";

                sqlCommand.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                
                dsTmp = Connect2Proxy(sqlCommand);
                if (dsTmp.Tables.Count > 0)
                {
                    dt = dsTmp.Tables[0];
                    // The same table name as GetABPOS, so either result can fill the same report
                    // table.
                    dt.TableName = "ABPOS";

                    Queue columnsInQueue = new Queue();

                    columnsInQueue.Enqueue("GAKG1");
                    columnsInQueue.Enqueue("GAKG2");
                    columnsInQueue.Enqueue("GAKG3");
                    columnsInQueue.Enqueue("GAKG4");
                    columnsInQueue.Enqueue("GAKG5");
                    columnsInQueue.Enqueue("GAKG6");
                    columnsInQueue.Enqueue("GAKG7");
                    DivideBy100(dt, columnsInQueue);

                    foreach (DataRow dr in dt.Rows)
                    {
                        byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["ABPFARBE"].ToString().Trim());
                        string temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                        dr["ABPFARBE"] = temp;

                        buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GAFARBE"].ToString().Trim());
                        temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                        dr["GAFARBE"] = temp;
                    }
                    ds.Merge(dsTmp);
                }
            }

            catch (Exception x)
            {
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }


        /// <summary>
        /// Gets the vkpos.
        /// </summary>
        /// <param name="dwABPOS">The dw ABPOS.</param>
        /// <returns></returns>
        public override DataSet GetVKPOS(DataRow dwABPOS)
        {
            // Only defers to the base implementation; BuildABPOS relies on it acting on the row it
            // is given.
            return base.GetVKPOS(dwABPOS);
        }

        /// <summary>
        /// Lists the positions linked through ABAUFM to the given order key, with their order type,
        /// reserved quantity and supplier name from LIEFDAT.
        /// </summary>
        private DataSet GetYARNUSAGE(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dt = null;
            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();

                // YUORDER glues the three key columns together with no separator. ABAAPOS>'0001'
                // is a string comparison, so it depends on the values being zero-padded to equal
                // width.
                sqlCommand.CommandText = "SELECT DISTINCT P.ABPAUFKRS||P.ABPAUFLFD||P.ABPAUFPOS AS YUORDER,P.ABPAUFART AS YUORDERTYPE,ABARESQTY AS MUQUANTITY,LSLIEFNA,LSNAME1 AS TPRODUCER  FROM ABAUFM M LEFT JOIN ABPOS P ON P.ABPAUFKRS=M.ABAVKAUFKRS AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR AND F.ABFMANDANT =L.LSMANDANT  WHERE  M.ABAAPOS>'0001' AND P.ABPAUFART in('DI','PR','VW')   AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";

                sqlCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                sqlCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                sqlCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                dsTmp = Connect2Proxy(sqlCommand);
                if (dsTmp.Tables.Count > 0)
                {
                    dt = dsTmp.Tables[0];
                    // The result is named "ABFOLGE" although it is built from several tables.
                    dt.TableName = "ABFOLGE";
                    Queue columnsInQueue = new Queue();
                    columnsInQueue.Enqueue("MUQUANTITY");
                    // Only MUQUANTITY is scaled; TPRODUCER is then re-decoded from Latin-1 bytes
                    // as GB2312, as in GetABPOS.
                    DivideBy100(dt, columnsInQueue);
                    foreach (DataRow dr in dt.Rows)
                    {
                        byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["TPRODUCER"].ToString().Trim());
                        string temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                        dr["TPRODUCER"] = temp;
                    }
                    ds.Merge(dsTmp);

                }
            }
            catch (Exception x)
            {
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }

        /// <summary>
        /// Returns the GAAUF yarn rows for one order key.
        /// </summary>
        private DataSet GetMATYARNINFO(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();

                sqlCommand.CommandText = "SELECT GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7 FROM ABPOS P LEFT JOIN GAAUF F ON P.ABPAUFKRS=F.GAAUFKRS AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS WHERE GAAUFKRS=:ABPAUFKRS AND  GAAUFLFD=:ABPAUFLFD AND GAAUFPOS=:ABPAUFPOS";

                sqlCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                sqlCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                sqlCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();


                dsTmp = Connect2Proxy(sqlCommand);
                if (dsTmp.Tables.Count > 0)
                {
                    dt = dsTmp.Tables[0];
                    dt.TableName = "GAAUF";
                    // Only GAKG1 and GAKG5 go to DivideBy100 here, unlike GetABPOS, so GAKG2 to
                    // GAKG4, GAKG6 and GAKG7 stay as stored.
                    Queue columnsInQueue = new Queue();
                    columnsInQueue.Enqueue("GAKG1");
                    columnsInQueue.Enqueue("GAKG5");
                    DivideBy100(dt, columnsInQueue);
                    foreach (DataRow dr in dt.Rows)
                    {
                        byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GAFARBE"].ToString().Trim());
                        string temp = Encoding.GetEncoding("gb2312").GetString(buffer);
                        dr["GAFARBE"] = temp;
                    }
                    ds.Merge(dsTmp);
                }
            }

            catch (Exception x)
            {
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }

        /// <summary>
        /// Reads yarn lot allocations for one order key and writes them into the given row as text:
        /// distinct lots in GPSPPART and distinct ZUEINTKG values, each one per line. ZUNEUDAT
        /// takes the value of the last row read. The row must already have those three columns, or
        /// the write throws and is logged.
        /// </summary>
        private DataSet GetZUTEI(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();
                sqlCommand.CommandText = " SELECT DISTINCT GPSPPART,ZUEINTKG,ZUNEUDAT FROM ZUTEI F LEFT JOIN GPDAT  ON ZUPARTIE=GPPARTIE WHERE ZUMANDANT='00'  AND  ZUAUFKRS=:ABFAUFKRS AND ZUAUFLFD=:ABFAUFLFD AND ZUAUFPOS=:ABFAUFPOS ";


                // Parameter names start with ABF but take their values from the ABP key columns of
                // the row.
                sqlCommand.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                sqlCommand.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                sqlCommand.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();


                dsTmp = Connect2Proxy(sqlCommand);
                if (dsTmp.Tables.Count > 0)
                {
                    dt = dsTmp.Tables[0];
                    dt.TableName = "ZUTEI";
                    Queue columnsInQueue = new Queue();
                    columnsInQueue.Enqueue("ZUEINTKG");
                    DivideBy100(dt, columnsInQueue);

                    // temppart and tempstr1 build ";"-terminated lists of distinct values; temp
                    // holds the current value with its ";".
                    string temp = "";
                    string temppart = "";
                    string tempstr1 = "";
                    foreach (DataRow dr in dt.Rows)
                    {
                      byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GPSPPART"].ToString().Trim());
                      string temppart1 = Encoding.GetEncoding("gb2312").GetString(buffer);

                      dr["GPSPPART"] = temppart1;
                      temp = temppart1 +";";

                      // Wrapping both sides in ";" matches whole entries only. Example: temppart
                      // "A;B;" and lot "A" gives ";A;B;" containing ";A;", so it is skipped; lot
                      // "AB" gives ";AB;", not found, so it is appended. An empty lot gives temp
                      // ";" and is never added.
                      if (!(";" + temppart).Contains(";" + temp) && temp!=";")
                      {
                        temppart += temp;
                      }

                      // Overwritten after the loop with the joined list; this per-row write only
                      // matters if the loop ends early through an exception.
                      dwABPOS["ZUEINTKG"] = dr["ZUEINTKG"];
                      temp = dr["ZUEINTKG"].ToString().Trim()+";";

                      if (!(";" + tempstr1).Contains(";" + temp) && temp != ";")
                      {
                          tempstr1 += temp;
                      }

                      dwABPOS["ZUNEUDAT"] = dr["ZUNEUDAT"];

                    }
                    // Drops the trailing ";" before turning separators into line breaks. Example:
                    // "A;B;" becomes "A;B;***", then "A;B", then "A" and "B" on separate lines.
                    // With no rows, "***" is removed by the second Replace, leaving an empty
                    // string.
                    temppart += "***";
                    temppart = temppart.Replace(";***", "");
                    temppart = temppart.Replace("***", "");
                    temppart = temppart.Replace(";", Environment.NewLine);

                    dwABPOS["GPSPPART"] = temppart;

                    tempstr1 += "***";
                    tempstr1 = tempstr1.Replace(";***", "");
                    tempstr1 = tempstr1.Replace("***", "");
                    tempstr1 = tempstr1.Replace(";", Environment.NewLine);

                    dwABPOS["ZUEINTKG"] = tempstr1;
                    // Logs and speaks the label set by BuildABPOS with the joined lots and
                    // quantities.
                    ReflectionStudio.Core.Events.Tracer.Verbose(ABPOS + " 纱批", temppart + ":" + tempstr1);
                    ReflectionStudio.Core.Events.Tracer.Speak(ABPOS + " 纱批" + temppart + ":" + tempstr1);

                    ds.Merge(dsTmp);
                }
            }
            catch (Exception x)
            {
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }

        /// <summary>
        /// Fills one position row. Work is done on a copy in a detached row with the same schema,
        /// and the values are copied back in finally, so even after a failure the original row gets
        /// whatever was written before it.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            DataRow dr = dwABPOS.Table.Clone().NewRow();
            dr.ItemArray = dwABPOS.ItemArray;

            // Label for logging, e.g. ThreadCount 3 and key parts "01", "123", "001" give "3:
            // 01.123.001".
            ABPOS = dr["ABPAUFKRS"].ToString() + "." + dr["ABPAUFLFD"].ToString() + "." + dr["ABPAUFPOS"].ToString();
            ABPOS = ThreadCount.ToString() + ": " + ABPOS;

            try
            {
                // Return values are discarded; only what these calls write into dr reaches the
                // caller.
                GetVKPOS(dr);

                GetZUTEI(dr);
            }
            catch (Exception x)
            {
                Tracer.Error(ABPOS + x.StackTrace, x);
            }
            finally
            {
                ReflectionStudio.Core.Events.Tracer.Verbose(ABPOS, "完成");
                try
                {
                    // Copies back by position, which holds because dr was built from a clone of
                    // the same table's schema.
                    dwABPOS.ItemArray = dr.ItemArray;
                    // The status uses the inherited ThreadID, not ThreadCount, and keeps the
                    // FinishedJobs and TotalJobs markers as literal text.
                    string strStatus = "查询进展:[" + ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(strStatus, StatusEventType.StartProgress);
                }
                catch (Exception x)
                {
                    Tracer.Error(ABPOS + x.StackTrace, x);
                }
            }
            
        }
        
    }
}
