/*
 * Builds a one-sheet .xls workbook from a pipe-delimited text file, then deletes that text file.
 * The constructor creates the workbook and sheet. Export then runs the header, data and output
 * steps in that order. Only lines with exactly six fields are kept. Each kept line becomes one row
 * of four styled text cells, plus up to two JPEG pictures read from the paths in fields five and
 * six.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Text;

namespace RcxExport
{
    class RcxExcelExport
    {
        string m_txtFile;
        string m_excelFile;

        HSSFWorkbook m_wb;
        ISheet m_sheet;


        public RcxExcelExport(string txtFile,string excelFile)
        {
            m_txtFile = txtFile;
            m_excelFile = excelFile;
            m_wb = new HSSFWorkbook();
            m_sheet = m_wb.CreateSheet("Detects");
        }

        internal void Export()
        {
            MakeTitle();
            FillData();
            OutputFile();
        }
        private void MakeTitle()
        {

            m_sheet.CreateRow(0).HeightInPoints = 18;
            List<string> colNames = new List<string>() { "device name", "temperature","alarm","time" ,"visible light","Infra-red" };
            colNames.ForEach(c => {
                // IndexOf gives each name's column; the names are distinct, so each lands in its
                // own column.
                m_sheet.GetRow(0).CreateCell(colNames.IndexOf(c)).SetCellValue(c);

                IFont font_title_style = m_wb.CreateFont();
                font_title_style.FontName = "微软雅黑";
                font_title_style.IsBold = true;
                font_title_style.FontHeightInPoints =10;

                ICellStyle title_style = m_wb.CreateCellStyle();
                title_style.SetFont(font_title_style);

                m_sheet.GetRow(0).GetCell(colNames.IndexOf(c)).CellStyle = title_style;

                // Width is measured in 1/256ths of a character, so 256 * 18 makes each column
                // about 18 characters wide.
                m_sheet.SetColumnWidth(colNames.IndexOf(c), 256 * 18);//列宽
            });

        }
        private void FillData()
        {
            //非报警文字样式
            IFont font_normal_style = m_wb.CreateFont();
            font_normal_style.FontName = "Arial";
            font_normal_style.FontHeightInPoints = 10;
            
            //正常文字样式
            ICellStyle normal_style = m_wb.CreateCellStyle();
            normal_style.SetFont(font_normal_style);

            //报警文字红色加粗
            IFont font_alarm_style = m_wb.CreateFont();
            font_alarm_style.FontName = "Arial";
            font_alarm_style.IsBold = true;
            font_alarm_style.Color = NPOI.HSSF.Util.HSSFColor.Red.Index;
            font_alarm_style.FontHeightInPoints = 10;

            //报警文字样式
            ICellStyle alarm_style = m_wb.CreateCellStyle();
            alarm_style.SetFont(font_alarm_style);

            //取出格式正确的行
            List<string> lines = File.ReadAllLines(m_txtFile, Encoding.Default).Where(c => c.Split(new char[] { '|' }).Length == 6).ToList();

            // Kept line i goes to sheet row i + 1, so skipped lines leave no gaps between rows.
            for (int i = 0; i < lines.Count; i++)
            {
                //从第一行开始填数据，因为第0行是标题
                IRow row = m_sheet.CreateRow(i + 1);

                // The tall row leaves room for the pictures anchored into its cells.
                row.HeightInPoints = 80f;

                string[] columns = lines[i].Split(new char[] { '|' });

                // A row is styled red bold only when its alarm field (the third) is exactly "yes",
                // case-sensitive.
                ICellStyle style = columns[2] == "yes" ? alarm_style : normal_style;

                //图片前4列是文本，直接写入
                for (int j = 0; j < 4; j++)
                {
                    ICell cell = row.CreateCell(j);
                    cell.SetCellValue(columns[j]);
                    cell.CellStyle = style;
                }
                //图片的列号为4、5
                for (int k = 4; k < 6; k++)
                {
                    // A missing image path leaves that cell empty without error, and an existing
                    // file is added as JPEG whatever its content.
                    if(File.Exists(columns[k]))
                    {
                        byte[] bytes = File.ReadAllBytes(columns[k]);

                        int pictureIdx = m_wb.AddPicture(bytes, NPOI.SS.UserModel.PictureType.JPEG);
                        IDrawing patriarch = m_sheet.CreateDrawingPatriarch();

                        //设置图放置的行列
                        HSSFClientAnchor anchor = new HSSFClientAnchor(0, 0, 0, 0, k, i + 1, k + 1, i + 2);

                        // The anchor covers exactly one cell, from column k to k+1 and row i+1 to
                        // i+2; e.g. the first kept line's visible-light image fills column 4 of
                        // row 1.
                        patriarch.CreatePicture(anchor, pictureIdx);
                    }
                }
            }
        }

        private void OutputFile()
        {
            // FileMode.Create overwrites any workbook already at the output path.
            using (FileStream file = new FileStream(m_excelFile, FileMode.Create, FileAccess.Write))
            {
                m_wb.Write(file);
            }
            m_wb.Close();

            // The source text is deleted only after the workbook is written and closed; if writing
            // throws, this line is not reached.
            File.Delete(m_txtFile);
        }
    }
}
