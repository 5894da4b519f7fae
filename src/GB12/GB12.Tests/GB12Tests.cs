/*
 * Loads fixed order, yarn, sales and lot rows into the PostgreSQL database named by Proxy, then
 * checks each stage of GB12 on them. GetABPOS and GetVWABPOS pick the lines, BuildABPOS fills one
 * row, WriteExcelReport copies rows under the template titles, and the built program runs all of
 * these end to end. Chinese text goes in through Itx and is expected back decoded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Npgsql;
using WPFExcelReport;
using Xunit;

namespace GB12.Tests
{
    /// <summary>
    /// Runs GB12's jobs on rows inserted into the ITX database stand-in (stubs/itx/start), which each test empties first.
    /// </summary>
    public class GB12Tests
    {
        private static readonly Dictionary<string, object> dicGlobalPara = new Dictionary<string, object>
        {
            { "Company", "ZENVAREL" },
            { "ExcelFile", "ZENVAREL\\ZENVARELPlanningReport.xls" },
            { "Proxy", "Host=localhost;Database=itx;Username=itx;Password=itx" },
        };

        /// <summary>
        /// Month and day are appended without padding, so month 3 and day 7 give "37" after the
        /// year.
        /// </summary>
        private static readonly string reportFile = Path.Combine("Planning", "发纱",
            "GB" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + ".xls");

        /// <summary>
        /// Chinese text as ITX holds it: the GB2312 bytes read as ISO-8859-1.
        /// </summary>
        private static string Itx(string text)
        {
            // Each GB2312 byte becomes one ISO-8859-1 character, so one Chinese character turns
            // into two Latin ones; GetVKPOS reverses this for KDKUNDNA.
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
        }

        private static void Insert(params string[] inserts)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(dicGlobalPara["Proxy"].ToString()))
            {
                connection.Open();
                // TRUNCATE and every insert run as one multi-statement command, so each test
                // starts from only its own rows. Each entry must begin with its table name,
                // because the prefix and the separator supply INSERT INTO.
                new NpgsqlCommand("TRUNCATE ABPOS, GAAUF, GSDAT, ABAUFM, VKPOS, KDSTAMM, ZUTEI, GPDAT; INSERT INTO "
                    + string.Join("; INSERT INTO ", inserts), connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the row still attached to its table, so a caller can reach dwABPOS.Table to add
        /// columns.
        /// </summary>
        private static DataRow Criteria(string abpaufkrs, string abpauflfd, string abpaufpos, string abperlkz)
        {
            DataTable dt = new DataTable("ABPOS");
            foreach (string column in new[] { "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS", "ABPERLKZ" })
            {
                dt.Columns.Add(column);
            }
            return dt.Rows.Add(abpaufkrs, abpauflfd, abpaufpos, abperlkz);
        }

        /// <summary>
        /// Quantities are in hundredths: 12345 is read as 123.45, 5000 as 50 and 2550 as 25.5. P1
        /// and P3 share LOT-A and 5000, so each is expected once.
        /// </summary>
        private static readonly string[] orderLines =
        {
            "ABPOS VALUES ('00','WB','000001','001','WB','FAB001','001','" + Itx("红色") + "','N','')",
            "GAAUF VALUES ('00','WB','000001','001','YARN01','001','" + Itx("蓝色") + "',12345,200,300,0,0,0,0)",
            "GSDAT VALUES ('00','YARN01','001','H-40S')",
            "ABPOS VALUES ('00','PR','000003','001','PR','FAB003','001','','J','')",
            "GAAUF VALUES ('00','PR','000003','001','YARN03','001','',100,0,0,0,0,0,0)",
            "ABPOS VALUES ('00','VW','000002','001','VW','FAB002','001','','N','')",
            "ABPOS VALUES ('00','VK','100002','010','VK','FAB002','002','" + Itx("白色") + "','','')",
            "GAAUF VALUES ('00','VW','000002','001','YARN02','001','" + Itx("黑色") + "',1000,0,500,0,0,0,0)",
            "ABAUFM VALUES ('VW','000002','001','VK','100002','010')",
            "ABAUFM VALUES ('WB','000001','001','VK','100001','010')",
            "VKPOS VALUES ('00','VK','100001','010','K001','20261120','20261231')",
            "KDSTAMM VALUES ('00','K001','" + Itx("上海纺织") + "')",
            "ZUTEI VALUES ('00','WB','000001','001','P1',5000,'20261205'),('00','WB','000001','001','P2',2550,'20261205'),('00','WB','000001','001','P3',5000,'20261205')",
            "GPDAT VALUES ('P1','LOT-A'),('P2','LOT-B'),('P3','LOT-A')",
        };

        [Fact]
        public void GetABPOS_ReturnsWbPrLinesOfTheStatusFlagWithYarn()
        {
            Insert(orderLines);

            DataTable dt = new GB12Data(dicGlobalPara).GetABPOS(Criteria("", "", "", "N")).Tables["ABPOS"];

            // The PR line has flag J, and the VW line with flag N must not come back here.
            DataRow dr = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal("WB000001001", dr["ABPAUFKRS"] + "" + dr["ABPAUFLFD"] + dr["ABPAUFPOS"]);
            Assert.Equal("红色", dr["ABPFARBE"]);
            Assert.Equal("YARN01 蓝色 H-40S", dr["GAART"] + " " + dr["GAFARBE"] + " " + dr["HLTNUM"]);
            Assert.Equal(new decimal[] { 123.45m, 2, 3, 0 }, new[] { "GAKG1", "GAKG2", "GAKG3", "GAKG7" }.Select(c => (decimal)dr[c]));
        }

        [Fact]
        public void GetVWABPOS_ReturnsSalesPositionsOfVwOrdersWithYarnToIssue()
        {
            // VW order 000004 has a nonzero fifth yarn quantity where 000002 has zero, and the
            // test expects 000004 to be left out.
            Insert(orderLines.Concat(new[]
            {
                "ABPOS VALUES ('00','VW','000004','001','VW','FAB004','001','','N','')",
                "GAAUF VALUES ('00','VW','000004','001','YARN04','001','',1000,0,500,0,100,0,0)",
                "ABAUFM VALUES ('VW','000004','001','VK','100004','010')",
                "ABPOS VALUES ('00','VK','100004','010','VK','FAB004','002','','','')",
            }).ToArray());

            DataTable dt = new GB12Data(dicGlobalPara).GetVWABPOS(Criteria("", "", "", "N")).Tables["ABPOS"];

            DataRow dr = Assert.Single(dt.Rows.Cast<DataRow>());
            // The returned row is the VK sales position linked through ABAUFM. GAKG1 1000 and
            // GAKG3 500 come back as 10 and 5.
            Assert.Equal("VW VK100002010 FAB002 白色", dr["ABPAUFART"] + " " + dr["ABPAUFKRS"] + dr["ABPAUFLFD"] + dr["ABPAUFPOS"] + " " + dr["ABPART"] + " " + dr["ABPFARBE"]);
            Assert.Equal("YARN02 黑色 10 5", dr["GAART"] + " " + dr["GAFARBE"] + " " + dr["GAKG1"] + " " + dr["GAKG3"]);
        }

        [Fact]
        public void BuildABPOS_FillsSalesOrderCustomerAndYarnLots()
        {
            // a lot and a weight whose text ends another's: each is kept
            Insert(orderLines.Concat(new[]
            {
                "ZUTEI VALUES ('00','WB','000001','001','P4',2550,'20261205'),('00','WB','000001','001','P5',500,'20261205')",
                "GPDAT VALUES ('P4','ALOT-A'),('P5','LOT-C')",
            }).ToArray());
            // The row has the full key plus every report column, because the values are written
            // into columns that must already exist.
            DataRow dwABPOS = Criteria("WB", "000001", "001", "N");
            foreach (string column in new GB12Report(dicGlobalPara).columns)
            {
                dwABPOS.Table.Columns.Add(column);
            }

            new GB12Data(dicGlobalPara).BuildABPOS(dwABPOS);

            Assert.Equal("上海纺织 20261120 VK100001010 20261231", dwABPOS["KDKUNDNA"] + " " + dwABPOS["VORDERDATE"] + " "
                + dwABPOS["VKPAUFKRS"] + dwABPOS["VKPAUFLFD"] + dwABPOS["VKPAUFPOS"] + " " + dwABPOS["VKPWUTERM"]);
            // Lots and weights are newline-joined distinct values in any order, so the test sorts
            // them. Five allocations give four lots and three weights, because 2550 and 5000 each
            // occur twice.
            Assert.Equal(new[] { "ALOT-A", "LOT-A", "LOT-B", "LOT-C" }, dwABPOS["GPSPPART"].ToString().Split('\n').OrderBy(s => s));
            Assert.Equal(new[] { "25.5", "5", "50" }, dwABPOS["ZUEINTKG"].ToString().Split('\n').OrderBy(s => s));
            Assert.Equal("20261205", dwABPOS["ZUNEUDAT"]);
        }

        private static ISheet ReadReport(out IRow titles)
        {
            // The workbook is read whole, so the stream can close first. The last sheet is the
            // copy that CloneSheet appended, and row 0 of GB12 holds the expected titles.
            using (FileStream stream = File.OpenRead(reportFile))
            {
                HSSFWorkbook workbook = new HSSFWorkbook(stream);
                titles = workbook.GetSheet("GB12").GetRow(0);
                return workbook.GetSheetAt(workbook.NumberOfSheets - 1);
            }
        }

        [Fact]
        public void WriteExcelReport_WritesSourceRowsUnderTheTemplateTitles()
        {
            GB12Report report = new GB12Report(dicGlobalPara);
            DataTable dt = report.dsSource.Tables.Add("ABPOS");
            foreach (string column in report.columns)
            {
                dt.Columns.Add(column);
            }
            dt.Rows.Add(report.columns.ToArray());

            report.WriteExcelReport("");

            IRow titles;
            ISheet sheet = ReadReport(out titles);
            // The written sheet must be a renamed copy with the template's title row, then the
            // data row, and nothing after it.
            Assert.NotEqual("GB12", sheet.SheetName);
            Assert.Equal(titles.Cells.Select(c => c.ToString()), sheet.GetRow(0).Cells.Select(c => c.ToString()));
            Assert.Equal(report.columns, sheet.GetRow(1).Cells.Select(c => c.ToString()));
            Assert.Null(sheet.GetRow(2));
        }

        [Fact]
        public void Program_WritesThePlanningReportOfTheStatusFlag()
        {
            Insert(orderLines);
            File.Delete(reportFile);

            // Runs the built GB12.exe under mono with flag N, so its config must point Proxy at
            // this same database.
            Process program = Process.Start(new ProcessStartInfo("mono", "GB12.exe N") { UseShellExecute = false });
            program.WaitForExit();

            IRow titles;
            ISheet sheet = ReadReport(out titles);
            Assert.Equal("客户", sheet.GetRow(0).GetCell(0).ToString());
            // The title row is followed by two data rows: the WB line, then the VW sales position.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(new[] { "上海纺织", "20261120", "VK", "100001", "010", "20261231", "FAB001", "001", "红色", "", "H-40S",
                "YARN01", "001", "蓝色" }, sheet.GetRow(1).Cells.Take(14).Select(c => c.ToString()));
            // The cells hold two lots and two weights, because P1 and P3 repeat LOT-A and 5000.
            Assert.Equal(new[] { "LOT-A", "LOT-B" }, sheet.GetRow(1).GetCell(14).ToString().Split('\n').OrderBy(s => s));
            Assert.Equal(new[] { "25.5", "50" }, sheet.GetRow(1).GetCell(15).ToString().Split('\n').OrderBy(s => s));
            Assert.Equal("FAB002 白色 YARN02 黑色", string.Join(" ", new[] { 6, 8, 11, 13 }.Select(c => sheet.GetRow(2).GetCell(c))));
        }
    }
}
