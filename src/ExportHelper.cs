/*
 * Writes a DataTable to a file the user picks. It uses Excel through COM automation when an Excel
 * application object can be created, and a plain comma-separated text file otherwise. Export picks
 * the format, shows a save dialog filtered to that format, fills the sheet or builds the text, and
 * reports the outcome in a message box, with MakeValueCsvFriendly formatting each CSV cell. Once
 * Excel has been started, every exit path goes through the finally block. The return value is the
 * chosen path on success and an empty string on null input, cancel or any exception.
 */
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System;

namespace Monitor
{
    /// <summary>
    /// Export Helper class
    /// </summary>
    class ExportHelper
    {
        /// <summary>
        /// Exports the specified DataTable to Excel spread sheet file
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <returns>return File name; if export file failed, return string.Empty</returns>
        public static string Export(System.Data.DataTable dt)
        {
            // A null table is reported like any other failure and returns before the cursor
            // changes or Excel is started.
            if (dt == null)
            {
                MessageBox.Show("Export failed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return "";
            }
            Cursor.Current = Cursors.Hand;
            
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlSheet = null;

            bool isExisted = true;
            string fileName = string.Empty;

            try
            {
                try
                {
                    // Creation throws COMException when Excel cannot be started, for example when
                    // it is not installed; that exception is the only signal used to fall back to
                    // CSV.
                    xlApp = new Microsoft.Office.Interop.Excel.Application();
                }
                catch (COMException)
                {
                    xlApp = null;
                }
                if (xlApp == null)
                    isExisted = false;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "Save";

                if (isExisted)
                    saveFileDialog.Filter = "Excel(*.xls)|*.xls";
                else
                    saveFileDialog.Filter = "CSV(*.csv)|*.csv";

                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.ShowDialog();

                //cancel button triggered
                if (saveFileDialog.FileName == "")
                    return string.Empty;

                fileName = saveFileDialog.FileName;

                if (isExisted)
                {
                    xlApp.UserControl = false;
                    CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
                    // The workbook is created and filled while the thread culture is en-US; the
                    // previous culture is held in originalCulture.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    xlBook = xlApp.Workbooks.Add(Missing.Value);
                    xlSheet = xlBook.Worksheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    xlSheet.Name = "Sheet1";

                    int rowCount = dt.Rows.Count;
                    int columnCount = dt.Columns.Count;
                    //Set up the header line
                    for (int i = 0; i < columnCount; i++)
                    {
                        // Excel cells are 1-based, so table column i goes to sheet column i + 1.
                        // Row 1 holds the headers, so data row 0 lands on sheet row 2.
                        xlApp.Cells[1, i + 1] = dt.Columns[i].ColumnName;
                    }
                    for (int i = 0; i < rowCount; i++)
                    {
                        for (int j = 0; j < columnCount; j++)
                        {
                            xlApp.Cells[i + 2, j + 1] = dt.Rows[i][j].ToString();
                        }
                    }

                    //相关设置
                    xlApp.DisplayAlerts = false;//警告关闭
                    xlApp.AlertBeforeOverwriting = true;

                    // With alerts off, the workbook is saved in place and then copied to the
                    // chosen path; that copy is the file the user gets.
                    xlBook.Save();

                    xlApp.ActiveWorkbook.SaveCopyAs(saveFileDialog.FileName);
                }
                else
                { 
                    //handle csv file
                    StringBuilder sb = new StringBuilder();
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        // Header names are written as they are, and each header and data line ends
                        // with a comma after its last field.
                        sb.Append(dt.Columns[k].ColumnName).Append(",");
                    }
                    sb.AppendLine();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        for (int k = 0; k < dt.Columns.Count; k++)
                        {
                            sb.Append(MakeValueCsvFriendly(dt.Rows[i][k])).Append(",");
                        }
                        sb.AppendLine();
                    }

                    File.WriteAllText(fileName, sb.ToString());
                }
            }
            catch (Exception)
            {
                // Any exception in either branch, from a COM call or the file write, ends here;
                // the finally block still runs before the empty string is returned.
                MessageBox.Show("Export failed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return "";
            }
            finally
            {
                // Excel is closed on success, failure and cancel alike. COM references are released
                // in reverse order of creation. GC.Collect then finalizes any remaining wrappers so
                // the Excel process can exit.
                if (xlSheet != null)
                    Marshal.ReleaseComObject(xlSheet);

                if (xlBook != null)
                    Marshal.ReleaseComObject(xlBook);

                if (xlApp != null)
                {
                    xlApp.Workbooks.Close();
                    xlApp.Quit();
                    Marshal.ReleaseComObject(xlApp);
                }
                //Clold dispose resources
                xlSheet = null;
                xlBook = null;
                xlApp = null;

                GC.Collect();
            }
            // Reached only on success, since the cancel and failure paths return from inside the
            // try block.
            Cursor.Current = Cursors.Default;
            MessageBox.Show("The data is exported to " + fileName + " successfully! If you are using Office 2007 to open the exported file, please select \"Yes\" from the resulting dialog.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return fileName;
        }

        /// <summary>
        /// Format value
        /// </summary>
        /// <param name="value">value to be formatted</param>
        /// <returns>return formatted os string</returns>
        private static string MakeValueCsvFriendly(object value)
        {
            // A null value becomes an empty cell.
            if (value == null)
                return "";

            if (value is DateTime)
            {
                // A DateTime whose time of day is exactly zero prints as yyyy-MM-dd; any other
                // prints as yyyy-MM-dd HH:mm:ss.
                if (((DateTime)value).TimeOfDay.TotalSeconds == 0)
                    return ((DateTime)value).ToString("yyyy-MM-dd");

                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }

            string output = value.ToString();

            // Quoting example: a,"b becomes "a,""b", with inner quotes doubled and the whole value
            // wrapped. A value with no comma or quote is returned unchanged.
            if (output.Contains(",") || output.Contains("\""))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            return output;
        }
    }
}
