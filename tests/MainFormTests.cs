/*
 * Opens the main form on the shared serial line and drives it by button clicks: collapsing a
 * navigation group, showing a polled reading on an inverter page, and running the month and year
 * queries. Shown pumps events once before each test and closes the form in a finally block.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    [Collection("Line")]
    public class MainFormTests
    {
        /// <summary>
        /// The Line parameter is taken only so that xUnit starts the line first.
        /// </summary>
        public MainFormTests(Line line)
        {
        }

        static void Shown(System.Action<MainForm> test)
        {
            MainForm form = new MainForm();
            try
            {
                form.Show();
                Application.DoEvents();
                test(form);
            }
            finally
            {
                form.Close();
            }
        }

        static void Click(Control page, string button)
        {
            // Single fails the test if no button, or more than one, carries that text.
            page.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        [Fact]
        public void GroupClick_HidesItsItemsAndMovesTheNextGroupUp_ASecondBringsThemBack()
        {
            Shown(form =>
            {
                GroupButton inverters = form.Groups[0];
                Button query = form.Groups[1].Control;
                int top = query.Top;
                // The items are expected to be children of the form itself.
                Assert.All(inverters.ChildItems, item => Assert.Same(form, item.Control.Parent));
                inverters.Control.PerformClick();
                Assert.All(inverters.ChildItems, item => Assert.False(item.Control.Visible));
                // With three items, for example, the Query group rises by three times ItemHeight
                // plus ItemSpace.
                Assert.Equal(top - inverters.ChildItems.Count * (Constant.ItemHeight + Constant.ItemSpace), query.Top);
                inverters.Control.PerformClick();
                Assert.All(inverters.ChildItems, item => Assert.True(item.Control.Visible));
                Assert.Equal(top, query.Top);
            });
        }

        [Fact]
        public void Poll_ShowsTheReadingOnTheInvertersPage()
        {
            Shown(form =>
            {
                form.Groups[0].ChildItems[0].Control.PerformClick();
                InverterPage page = form.InverterPages["INV001"];
                int before = ((DataTable)page.Grid.DataSource).Rows.Count;
                // Waits up to 20 s for a poll to add a row, pumping events meanwhile so that the
                // page can update.
                Assert.True(Desktop.WaitFor(() => ((DataTable)page.Grid.DataSource).Rows.Count > before, 20000));
                DataTable shown = (DataTable)page.Grid.DataSource;
                Assert.Equal(230.0, shown.Rows[shown.Rows.Count - 1]["GridVoltage"]);
                // The curve is expected to hold one point for each grid row.
                Assert.Equal(shown.Rows.Count, page.Curve.GraphPane.CurveList[0].Points.Count);
            });
        }

        [Fact]
        public void QueryPage_ShowsAMonthAndAYear()
        {
            Shown(form =>
            {
                form.Groups[1].ChildItems[0].Control.PerformClick();
                form.QueryPage.Year.Value = 2025;
                // With year 2025, index 1 must give 28 rows, the number of days in February.
                form.QueryPage.Month.SelectedIndex = 1;
                Click(form.QueryPage, "Query");
                Assert.Equal(28, form.QueryPage.Table.Rows.Count);
                Assert.Same(form.QueryPage.Table, form.QueryPage.Grid.DataSource);
                // The second query item switches the page to the year view, whose rows are the
                // month names.
                form.Groups[1].ChildItems[1].Control.PerformClick();
                Click(form.QueryPage, "Query");
                Assert.Equal(Constant.MONTHS, form.QueryPage.Table.Rows.Cast<DataRow>().Select(r => r[0]));
            });
        }
    }
}
