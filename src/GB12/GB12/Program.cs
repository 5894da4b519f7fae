/*
 * Takes the ABPERLKZ flag and reads Company, ExcelFile and Proxy from the app config. It gathers
 * the lines of that flag and the sales positions of VW orders into one ABPOS table, fills each row
 * through BuildABPOS and writes the report.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace WPFExcelReport
{
    public class Program
    {
        /// <summary>
        /// GB12 ABPERLKZ: writes the yarn-issue planning report of the order lines with that status flag.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: GB12 <ABPERLKZ>");
                return;
            }
            Dictionary<string, object> dicGlobalPara = new Dictionary<string, object>();
            foreach (string key in new string[] { "Company", "ExcelFile", "Proxy" })
            {
                // A missing setting is stored as null.
                dicGlobalPara[key] = ConfigurationManager.AppSettings[key];
            }
            GB12Data data = new GB12Data(dicGlobalPara);
            GB12Report report = new GB12Report(dicGlobalPara);

            DataTable criteria = new DataTable("ABPOS");
            foreach (string column in new string[] { "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS", "ABPERLKZ" })
            {
                criteria.Columns.Add(column);
            }
            DataRow dwABPOS = criteria.Rows.Add("", "", "", args[0]);

            DataSet ds = data.GetABPOS(dwABPOS);
            // Both sets name their table ABPOS, so Merge appends the VW rows to it.
            ds.Merge(data.GetVWABPOS(dwABPOS));
            DataTable dt = ds.Tables["ABPOS"];
            foreach (string column in report.columns)
            {
                // BuildABPOS writes into the report columns, so each must exist first. Columns
                // already present are skipped, because adding them again would throw.
                if (!dt.Columns.Contains(column))
                {
                    dt.Columns.Add(column);
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                data.BuildABPOS(dr);
            }
            report.dsSource = ds;
            report.WriteExcelReport("");
        }
    }
}
