/*
 * Queries stored energy. The user picks an inverter serial number, a year and a month, and Query
 * passes them, with the current query type, to a new InverterDataQuery. Its result table is bound
 * to the grid and kept for Export and Print. MainForm sets QueryType when the Month or Year item
 * is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Energy of an inverter by month (a row a day) or by year (a row a month)
    /// </summary>
    class QueryPage : Panel
    {
        internal readonly ComboBox SN = new ComboBox();
        internal readonly NumericUpDown Year = new NumericUpDown();
        internal readonly ComboBox Month = new ComboBox();
        internal readonly DataGridView Grid = new DataGridView();
        internal string QueryType = Constant.QUERY_TYPE_MONTH;
        internal DataTable Table;

        public QueryPage(IEnumerable<string> sns)
        {
            Dock = DockStyle.Fill;
            SN.DropDownStyle = ComboBoxStyle.DropDownList;
            SN.Items.AddRange(sns.ToArray());
            // Selects the first serial number; an empty list makes this line throw.
            SN.SelectedIndex = 0;
            SN.SetBounds(10, 10, 120, 24);
            Year.SetBounds(140, 10, 70, 24);
            // Minimum stays at the default 0, so any year up to 2099 can be chosen, and the
            // current year starts selected.
            Year.Maximum = 2099;
            Year.Value = DateTime.Today.Year;
            Month.DropDownStyle = ComboBoxStyle.DropDownList;
            Month.Items.AddRange(Enumerable.Range(1, 12).Select(m => (object)m.ToString()).ToArray());
            // The items hold "1" to "12", so the month shown is the index plus one: in March,
            // index 2 shows "3".
            Month.SelectedIndex = DateTime.Today.Month - 1;
            Month.SetBounds(220, 10, 50, 24);
            Grid.SetBounds(10, 50, 770, 540);
            Grid.ReadOnly = true;
            Controls.AddRange(new Control[] { SN, Year, Month, Grid,
                NewButton("Query", 290, delegate { RunQuery(); }),
                NewButton("Export", 390, delegate { ExportHelper.Export(Table); }),
                NewButton("Print", 490, delegate { PrintHelper.PrintGrid(Grid); }) });
        }

        internal static Button NewButton(string text, int x, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            // Every button sits at y 8 with a width of 90, so callers step x by 100 to leave 10
            // pixels between buttons.
            button.SetBounds(x, 8, 90, 28);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Queries the selected inverter, year and month, and shows the table in the grid
        /// </summary>
        internal void RunQuery()
        {
            InverterDataQuery query = new InverterDataQuery();
            query.CurrentSN = SN.Text;
            query.selectedYear = (int)Year.Value;
            query.selectedMonth = Month.Text;
            query.queryType = QueryType;
            query.queriedDataTable = new DataTable();
            query.dataList = new ArrayList();
            query.timeList = new ArrayList();
            // Table stays null until a query reports back. The handler is attached before Query
            // runs, so it is in place for that report.
            query.OnDataQueried += delegate
            {
                Table = query.queriedDataTable;
                Grid.DataSource = Table;
            };
            query.Query();
        }
    }
}
