/*
 * Runs the exporter through its real entry point against files in a temporary directory, then
 * reads the workbook back with NPOI to check what it wrote. xUnit builds a new instance for each
 * test, so each test gets its own directory from the field initializer, and Dispose removes it
 * afterwards. The first test covers the sheet, its rows, alarm styling, embedded photos, deletion
 * of the text file, and a locked input. The second checks that a missing argument or input file
 * leaves the directory untouched.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace RcxExport.Tests
{
    public class ProgramTests : IDisposable
    {
        string m_dir = Directory.CreateTempSubdirectory("rcx").FullName;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Starts the program as a user does, through its entry point.
        /// </summary>
        static void Run(params string[] args)
        {
            // The args array is wrapped as the single parameter value; any exception from the
            // program arrives wrapped in TargetInvocationException, which ThrowsAny still accepts.
            typeof(RcxExcelExport).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void ExportWritesSheetRowsAndPhotosThenDeletesText()
        {
            string v = Path.Combine(m_dir, "v.jpg"), ir = Path.Combine(m_dir, "i.jpg");
            // Both photos carry JPEG start and end markers and differ only in their last byte, so
            // each embedded picture can be traced back to its source file.
            File.WriteAllBytes(v, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9, 1 });
            File.WriteAllBytes(ir, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9, 2 });
            string txt = Path.Combine(m_dir, "detects.txt"), xls = Path.Combine(m_dir, "detects.xls");
            // The two-field line is expected to be skipped, which leaves three data rows and no
            // row 4.
            File.WriteAllLines(txt, new[]
            {
                $"cam-01|36.5|no|2026-12-13 08:00:00|{v}|{ir}",
                "malformed|line",
                $"cam-02|yes|no|2026-12-13 08:05:00|{v}|{Path.Combine(m_dir, "missing.jpg")}",
                $"cam-03|41.2|yes|2026-12-13 08:10:00|{v}|{ir}",
            });

            Run(txt, xls);

            Assert.False(File.Exists(txt));
            using HSSFWorkbook wb = new HSSFWorkbook(File.OpenRead(xls));
            ISheet sheet = wb.GetSheetAt(0);
            Assert.Equal("Detects", sheet.SheetName);
            // Joins the first n cells of row r with '|' so a row compares directly with the front
            // of its input line.
            Func<int, int, string> text = (r, n) => string.Join("|", Enumerable.Range(0, n).Select(j => sheet.GetRow(r).GetCell(j).StringCellValue));
            Assert.Equal("device name|temperature|alarm|time|visible light|Infra-red", text(0, 6));
            Assert.True(sheet.GetRow(0).GetCell(0).CellStyle.GetFont(wb).IsBold);
            Assert.Equal("cam-01|36.5|no|2026-12-13 08:00:00", text(1, 4));
            Assert.Equal("cam-02|yes|no|2026-12-13 08:05:00", text(2, 4));
            Assert.Equal("cam-03|41.2|yes|2026-12-13 08:10:00", text(3, 4));
            Assert.Null(sheet.GetRow(4));

            // Only the row whose alarm field is "yes" is red bold; cam-02's "yes" is its temperature.
            IFont plain = sheet.GetRow(2).GetCell(0).CellStyle.GetFont(wb), alarm = sheet.GetRow(3).GetCell(0).CellStyle.GetFont(wb);
            Assert.False(plain.IsBold);
            Assert.True(alarm.IsBold);
            Assert.Equal(NPOI.HSSF.Util.HSSFColor.Red.Index, alarm.Color);

            // Each picture as column, row and the last byte of its photo; row 2 has no infra-red photo.
            var pictures = ((HSSFPatriarch)sheet.DrawingPatriarch).Children.Cast<HSSFPicture>()
                .Select(p => $"{p.ClientAnchor.Col1},{p.ClientAnchor.Row1},{p.PictureData.Data.Last()}").OrderBy(s => s);
            // Column 4 holds visible-light photos (byte 1) and column 5 infra-red (byte 2); the
            // missing file gives no picture at 5,2.
            Assert.Equal(new[] { "4,1,1", "4,2,1", "4,3,1", "5,1,2", "5,3,2" }, pictures);

            // A text file that cannot be read stops the export: no workbook, and the text file stays.
            File.WriteAllLines(txt, new[] { $"cam-04|36.6|no|2026-12-13 08:15:00|{v}|{ir}" });
            // FileShare.None holds an exclusive lock, so the program's read of the text file
            // fails.
            using (new FileStream(txt, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.ThrowsAny<Exception>(() => Run(txt, Path.Combine(m_dir, "locked.xls")));
            }
            Assert.True(File.Exists(txt));
            Assert.False(File.Exists(Path.Combine(m_dir, "locked.xls")));
        }

        [Fact]
        public void MissingArgumentOrTextFileWritesNothing()
        {
            string txt = Path.Combine(m_dir, "detects.txt");
            File.WriteAllText(txt, "cam-01|36.5|no|2026-12-13 08:00:00|v.jpg|i.jpg\n");

            Run(txt);
            Run(Path.Combine(m_dir, "absent.txt"), Path.Combine(m_dir, "detects.xls"));

            // Only the text file remains: neither call created a workbook, and the text file was
            // not deleted.
            Assert.Equal(new[] { txt }, Directory.GetFiles(m_dir));
        }
    }
}
