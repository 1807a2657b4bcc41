/*
 * Shows one inverter's readings since midnight in a read-only grid above a power output curve,
 * with buttons that print either. Reload reads the Inverter rows for the page's serial number
 * through AccessHelper, binds them to the grid and passes the PowerOutput and SystemTime columns
 * to the curve. MainForm calls it once at load and again each time that inverter's reader reports
 * data.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Monitor.Util;

namespace Monitor
{
    /// <summary>
    /// Today's readings of one inverter: a grid and the power output curve
    /// </summary>
    class InverterPage : Panel
    {
        internal readonly DataGridView Grid = new DataGridView();
        internal readonly PowerOutputCurve Curve = new PowerOutputCurve();
        readonly string sn;

        public InverterPage(string sn)
        {
            this.sn = sn;
            Dock = DockStyle.Fill;
            Grid.SetBounds(10, 40, 770, 250);
            Grid.ReadOnly = true;
            Panel graph = new Panel();
            graph.SetBounds(10, 300, 770, 290);
            graph.Controls.Add(Curve.ZedGraphControl);
            Controls.Add(QueryPage.NewButton("Print Grid", 10, delegate { PrintHelper.PrintGrid(Grid); }));
            Controls.Add(QueryPage.NewButton("Print Graph", 110, delegate { PrintHelper.PrintGraph(Curve.ZedGraphControl.GetImage()); }));
            Controls.Add(Grid);
            Controls.Add(graph);
        }

        /// <summary>
        /// Loads today's rows of the inverter into the grid and draws their power output curve
        /// </summary>
        internal void Reload()
        {
            // DateTime.Today is midnight of the current date, so the two ? marks take the serial
            // number and that instant, and only today's rows come back, oldest first.
            DataTable table = AccessHelper.Query("Select * from Inverter where SN=? and SystemTime>=? order by SystemTime", sn, DateTime.Today);
            Grid.DataSource = table;
            ArrayList powerArray = new ArrayList();
            ArrayList dateArray = new ArrayList();
            foreach (DataRow row in table.Rows)
            {
                // Both lists get one string per row at the same index, so each power value stays
                // paired with its time.
                powerArray.Add(Convert.ToString(row["PowerOutput"]));
                dateArray.Add(Convert.ToString(row["SystemTime"]));
            }
            Curve.Drawing(powerArray, dateArray);
            Curve.ZedGraphControl.Invalidate();
        }
    }
}
