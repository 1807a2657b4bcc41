/*
 * Checks the CSV export and both print calls on a real desktop. A background xdotool script
 * answers the modal dialogs each call opens, so it is started before the call. Printing counts as
 * done when a new PDF appears in the output folder.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    public class ExportAndPrintTests
    {
        /// <summary>
        /// This is the folder that is watched for new PDFs after a print.
        /// </summary>
        static readonly string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        static DataTable Table()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Day");
            table.Columns.Add("Power_kW");
            table.Rows.Add("1", "0.00");
            // The second value holds both a quote and a comma, so the CSV quoting rules are
            // exercised.
            table.Rows.Add("2", "a\"b,c");
            table.Rows.Add("3", "12.5");
            return table;
        }

        static int Pdfs()
        {
            return Directory.Exists(pdfFolder) ? Directory.GetFiles(pdfFolder, "*.pdf").Length : 0;
        }

        static void PrintsAPdf(Action<DataGridView> print)
        {
            using (Form form = new Form())
            {
                DataGridView grid = new DataGridView();
                grid.DataSource = Table();
                form.Controls.Add(grid);
                form.Show();
                Application.DoEvents();
                // PDFs are counted before printing so that files from earlier runs cannot pass the
                // check. The wait then allows 30 s for one more to appear.
                int before = Pdfs();
                Desktop.Answer("Print", "key Return", "Success", "key Return");
                print(grid);
                Assert.True(Desktop.WaitFor(() => Pdfs() > before, 30000));
            }
        }

        [Fact]
        public void Export_WritesTheWholeTableToTheChosenCsv()
        {
            string file = Path.Combine(Path.GetTempPath(), "monitor-export.csv");
            File.Delete(file);
            Desktop.Answer("Save", "type --delay 20 " + file, "key Return", "Success", "key Return");
            Assert.Equal(file, ExportHelper.Export(Table()));
            // The test expects every line to end with a comma, and the inner quote to be doubled
            // inside a quoted field.
            Assert.Equal(new[] { "Day,Power_kW,", "1,0.00,", "2,\"a\"\"b,c\",", "3,12.5," }, File.ReadAllLines(file));
        }

        [Fact]
        public void Export_CancelledInTheSaveDialog_ReturnsAnEmptyName()
        {
            Desktop.Answer("Save", "key Escape");
            Assert.Equal("", ExportHelper.Export(Table()));
        }

        [Fact]
        public void PrintGrid_PrintsAPdf()
        {
            PrintsAPdf(grid => PrintHelper.PrintGrid(grid));
        }

        [Fact]
        public void PrintGraph_PrintsAPdf()
        {
            PrintsAPdf(grid => PrintHelper.PrintGraph(new Bitmap(300, 200)));
        }
    }
}
