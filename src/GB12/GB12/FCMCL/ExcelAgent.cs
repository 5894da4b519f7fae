using System.IO;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace FCMCL
{
    /// <summary>
    /// Writes the report's .xls workbooks from a template workbook.
    /// </summary>
    public class ExcelAgent
    {
        public string Company = "";
        public string strExcelFile = "";
        private HSSFWorkbook workbook;
        private ISheet sheet;
        private string saveFile = "";

        /// <summary>
        /// Maps a Windows path such as C:\intex.w\Report\a.xls below the working folder.
        /// </summary>
        private static string LocalPath(string file)
        {
            // C:\intex.w\a.xls becomes intex.w/a.xls on Linux. A path without a drive only has its
            // separators changed.
            return Regex.Replace(file, @"^[A-Za-z]:\\", "").Replace('\\', Path.DirectorySeparatorChar);
        }

        public void Open(string file)
        {
            using (FileStream stream = File.OpenRead(LocalPath(file)))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// Copies the template sheet to a new sheet, that Save writes to file.
        /// </summary>
        public void CreateNewSheet(string file, string templateSheet, string sheetName, string arg1, string arg2)
        {
            // Open must have run first. The copy is added as the last sheet, and the template is
            // left as it is.
            sheet = workbook.CloneSheet(workbook.GetSheetIndex(templateSheet));
            workbook.SetSheetName(workbook.GetSheetIndex(sheet), sheetName);
            saveFile = LocalPath(file);
        }

        /// <summary>
        /// Writes the value into the new sheet, row and column counted from 1.
        /// </summary>
        public void SetCellValue(int row, int col, object value)
        {
            IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            // Each call replaces the cell and stores text only.
            sheetRow.CreateCell(col - 1).SetCellValue(value.ToString());
        }

        public void Save(string file)
        {
            // An empty name saves to the file given to CreateNewSheet.
            if (file == "")
            {
                file = saveFile;
            }
            // Missing folders are created, and an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (FileStream stream = File.Create(file))
            {
                workbook.Write(stream);
            }
        }

        public void Close()
        {
            workbook.Close();
        }
    }
}
