/*
 * Commands are built as OracleCommand objects with :name parameters. Connect2Proxy runs their text
 * and parameters through Npgsql on the Proxy connection string and upper-cases the column names.
 * GetVKPOS uses it to copy the sales position and the decoded customer behind an order line into
 * the caller's row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using Npgsql;
using ReflectionStudio.Core.Events;

namespace FCMCL
{
    public class BaseFunction
    {
        public Dictionary<string, object> dicGlobalPara = new Dictionary<string, object>();
        public OracleConnection OracleDB = new OracleConnection();
        public string ABPOS = "";
        public int ThreadID = 0;

        public BaseFunction()
        { }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            dicGlobalPara = DicGlobalPara;
        }

        /// <summary>
        /// Runs the command with its parameters on the database named by the global parameter Proxy.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand sqlCommand)
        {
            DataSet ds = new DataSet();
            // The adapter opens and closes the connection during Fill, and any exception goes to
            // the caller.
            using (NpgsqlConnection connection = new NpgsqlConnection(dicGlobalPara["Proxy"].ToString()))
            {
                NpgsqlCommand command = new NpgsqlCommand(sqlCommand.CommandText, connection);
                foreach (OracleParameter parameter in sqlCommand.Parameters)
                {
                    // Npgsql matches the :name placeholders by ParameterName, so the Oracle-style
                    // text runs unchanged.
                    command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                }
                new NpgsqlDataAdapter(command).Fill(ds);
            }
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    // PostgreSQL returns unquoted names in lower case. Upper-casing lets callers
                    // index KDKUNDNA and the other columns.
                    column.ColumnName = column.ColumnName.ToUpper();
                }
            }
            return ds;
        }

        /// <summary>
        /// ITX keeps quantities in hundredths.
        /// </summary>
        public void DivideBy100(DataTable dt, Queue columnsInQueue)
        {
            // Each listed column must exist in dt, or the indexer throws. Nulls stay null, and a
            // second call divides again, so 123.45 would become 1.2345.
            foreach (string column in columnsInQueue)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr[column] != DBNull.Value)
                    {
                        dr[column] = Convert.ToDecimal(dr[column]) / 100;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the sales order position and customer of the order line into the row.
        /// </summary>
        public virtual DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            try
            {
                OracleCommand sqlCommand = OracleDB.CreateCommand();

                sqlCommand.CommandText = "SELECT DISTINCT KDKUNDNA,VKPNEUDAT AS VORDERDATE,VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPWUTERM FROM ABAUFM M JOIN VKPOS V ON V.VKPMANDANT='00' AND V.VKPAUFKRS=M.ABAVKAUFKRS AND V.VKPAUFLFD=M.ABAVKAUFLFD AND V.VKPAUFPOS=M.ABAVKAUFPOS LEFT JOIN KDSTAMM K ON K.KDMANDANT=V.VKPMANDANT AND K.KDKUNDNR=V.VKPKUNDNR WHERE M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";

                sqlCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                sqlCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                sqlCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                ds = Connect2Proxy(sqlCommand);
                ds.Tables[0].TableName = "VKPOS";
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A null customer from the LEFT JOIN becomes empty text. ISO-8859-1 turns each
                    // character back into one byte, and those bytes are read as GB2312.
                    byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["KDKUNDNA"].ToString().Trim());
                    dr["KDKUNDNA"] = Encoding.GetEncoding("gb2312").GetString(buffer);
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        // dwABPOS must already hold every selected column, or the failure is
                        // logged below. If several rows match, the last one's values remain.
                        dwABPOS[column.ColumnName] = dr[column];
                    }
                }
            }
            catch (Exception x)
            {
                // The error is logged, not thrown. A failed query returns the empty DataSet; any
                // other failure returns the rows read so far.
                Tracer.Error(x.StackTrace, x);
            }
            return ds;
        }

        /// <summary>
        /// It does nothing here. Program calls it once per row, after adding the report columns.
        /// </summary>
        public virtual void BuildABPOS(DataRow dwABPOS)
        { }
    }
}
