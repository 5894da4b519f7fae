/*
 * Writes report data into an Excel workbook. The constructor takes the company name and output
 * file from the parameter dictionary and lists the report columns in output order.
 * WriteExcelReport opens a fixed template, adds a date- and time-named sheet, fills it from the
 * "ABPOS" table of dsSource, then saves and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FCMCL;
using ReflectionStudio.Core.Events;


namespace WPFExcelReport
{
    public class GB12Report : BaseReport
    {
        private string strCompany = "";
        private string strExcelFile = "";
        public GB12Report()
            : base()
        {

        }
        /// <summary>
        /// Throws if "Company" or "ExcelFile" is missing, since the Dictionary indexer is used
        /// directly.
        /// </summary>
        public GB12Report(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            strCompany = dicParamater["Company"].ToString().Trim();

            // The order added here is the column order passed to FillInData.
            columns.Add("KDKUNDNA");
            columns.Add("VORDERDATE");
            columns.Add("VKPAUFKRS");
            columns.Add("VKPAUFLFD");
            columns.Add("VKPAUFPOS");
            columns.Add("VKPWUTERM");
            columns.Add("ABPART");
            columns.Add("ABPVAR");
            columns.Add("ABPFARBE");
            columns.Add("YARNUSAGE");
            columns.Add("HLTNUM");

            columns.Add("GAART");
            columns.Add("GAVAR");
            columns.Add("GAFARBE");
            columns.Add("GPSPPART");
            columns.Add("ZUEINTKG");
            columns.Add("ZUNEUDAT");
            columns.Add("REMARK");

            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
        }

        public void WriteExcelReport(string fileType)
        {

            string SheetName = "";
            string sheetRealName = "";

            string inFolder = "GB12";

            // Replaces the path read in the constructor, so every call opens this template.
            strExcelFile = "ZENVAREL\\ZENVARELPlanningReport.xls";

            string OutExcelFile = "C:\\intex.w\\Report\\" + strExcelFile;


            exAgent.Open(OutExcelFile);

            exAgent.Company = strCompany;

            exAgent.strExcelFile = strExcelFile;

            // Month and day are not zero-padded, so month 1 and day 5 add "15" after the year.
            string strLocatTime = DateTime.Now.Year.ToString()+DateTime.Now.Month.ToString()+DateTime.Now.Day.ToString();
            SheetName = "Planning\\发纱\\GB" + strLocatTime + ".xls";

            // Short time text depends on the current culture; only colons are removed.
            sheetRealName = DateTime.Now.ToShortTimeString().Replace(":", "");
            exAgent.CreateNewSheet(SheetName, inFolder, sheetRealName, "", "");

            // Rows start at 2 and columns at 1, going by FillInData's argument order; the table is
            // the one GB12Data names "ABPOS".
            FillInData(columns, dsSource.Tables["ABPOS"], 2, 1);
            if (exAgent != null)
            {
                exAgent.Save("");
                exAgent.Close();
            }
        }

    }
}
