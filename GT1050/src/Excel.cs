using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace GT1050
{
    /// <summary>
    /// Reads and writes the record table as an .xls workbook with one sheet.
    /// </summary>
    public class Excel
    {
        public Excel(string path, string name)
        {
        }

        /// <summary>
        /// Column names come from the first row, and the first row is returned as well, so the
        /// caller drops row 0. A missing or empty cell reads as "".
        /// </summary>
        public DataTable Import(string fileName)
        {
            DataTable dt = new DataTable();
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                ISheet sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                IRow header = sheet.GetRow(0);
                for (int j = 0; j < header.LastCellNum; j++)
                    dt.Columns.Add(CellText(header, j));
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < dt.Columns.Count; j++)
                        dr[j] = CellText(sheet.GetRow(i), j);
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        static string CellText(IRow row, int j)
        {
            ICell cell = row == null ? null : row.GetCell(j);
            return cell == null ? "" : cell.ToString();
        }

        /// <summary>
        /// Writes the column names as the first row and each DataRow under it, all as text.
        /// </summary>
        public void Export(DataTable dt, string path, string fileName)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow row = sheet.CreateRow(0);
            for (int j = 0; j < dt.Columns.Count; j++)
                row.CreateCell(j).SetCellValue(dt.Columns[j].ColumnName);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
            }
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }
    }
}
