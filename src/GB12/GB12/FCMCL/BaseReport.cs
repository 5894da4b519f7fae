using System.Collections.Generic;
using System.Data;

namespace FCMCL
{
    public class BaseReport
    {
        public List<string> columns = new List<string>();
        public DataSet dsSource = new DataSet();
        public ExcelAgent exAgent = new ExcelAgent();

        public BaseReport()
        { }

        public BaseReport(Dictionary<string, object> dicParamater)
        { }

        /// <summary>
        /// Writes each row's listed columns, in order, into the new sheet from startRow, startCol (1-based).
        /// </summary>
        public void FillInData(List<string> columns, DataTable dt, int startRow, int startCol)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < columns.Count; j++)
                {
                    // Values are written as text, and DBNull gives an empty cell. A startRow of 2
                    // puts the first data row in the sheet's second row.
                    exAgent.SetCellValue(startRow + i, startCol + j, dt.Rows[i][columns[j]]);
                }
            }
        }
    }
}
