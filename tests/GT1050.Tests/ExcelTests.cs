/*
 * Checks that a table written by Export and read back by Import keeps its column names and cell
 * text, with the header row coming back as row 0 ahead of the data.
 */
using System.Data;
using System.IO;
using Xunit;

namespace GT1050.Tests
{
    public class ExcelTests
    {
        [Fact]
        public void ExportThenImportKeepsTheTable()
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "NO", "Illumination", "Ill_Unit", "Ill_Mode", "Temperature", "Tem_Unit", "Time", "Date" })
                dt.Columns.Add(name);
            dt.Rows.Add(1, "123.4", "Lx", "Normal", "-10.0", "℃", "10:00:00", "2026/12/13");
            // Columns default to string, so the int in each row is stored as "1" or "2", and empty
            // strings survive because CellText reads missing cells as "".
            dt.Rows.Add(2, "1234", "Fc", "Max", "", "", "", "");
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xls");
            try
            {
                new Excel("", "").Export(dt, "", file);
                DataTable read = new Excel("", "").Import(file);

                // Two data rows plus the header row give three.
                Assert.Equal(3, read.Rows.Count);
                Assert.Equal("Illumination", read.Columns[1].ColumnName);
                Assert.Equal("Illumination", read.Rows[0]["Illumination"]);
                for (int i = 0; i < dt.Rows.Count; i++)
                    Assert.Equal(dt.Rows[i].ItemArray, read.Rows[i + 1].ItemArray);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
