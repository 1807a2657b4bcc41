/*
 * Tests the month and year queries and the graph against readings stored under a serial number no
 * other test uses. Query fills an InverterDataQuery's fields and requires both a true result and
 * the OnDataQueried event before returning it.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Monitor.Util;
using Xunit;

namespace Monitor.Tests
{
    public class GraphAndQueryTests
    {
        const string SN = "Q-2025";

        /// <summary>
        /// Because this constructor is static, the five rows are inserted once, not again before
        /// each test.
        /// </summary>
        static GraphAndQueryTests()
        {
            // Day 4 has two readings, day 5 one at midnight, day 10 one; April one
            foreach (object[] reading in new[] {
                new object[] { new DateTime(2025, 3, 4, 10, 0, 0), 5.0 }, new object[] { new DateTime(2025, 3, 4, 15, 0, 0), 7.5 },
                new object[] { new DateTime(2025, 3, 5), 1.25 }, new object[] { new DateTime(2025, 3, 10, 12, 0, 0), 2.25 },
                new object[] { new DateTime(2025, 4, 1), 99.0 } })
                AccessHelper.ExecuteSql("Insert into Inverter (SN, TodayPower, SystemTime) values (?, ?, ?)", SN, reading[1], reading[0]);
        }

        internal static InverterDataQuery Query(string sn, string type, int year, int month)
        {
            InverterDataQuery query = new InverterDataQuery();
            query.CurrentSN = sn;
            query.queryType = type;
            query.selectedYear = year;
            query.selectedMonth = month.ToString();
            query.queriedDataTable = new DataTable();
            query.dataList = new ArrayList();
            query.timeList = new ArrayList();
            bool raised = false;
            query.OnDataQueried += () => raised = true;
            Assert.True(query.Query() && raised);
            return query;
        }

        static string[] Column(DataTable table, int column)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r[column]).ToArray();
        }

        [Fact]
        public void Drawing_LabelsTheXAxisWithTheTimesAndNamesTheFirstDate()
        {
            PowerOutputCurve curve = new PowerOutputCurve();
            // Y values are passed as strings, and the times are written month first.
            curve.Drawing(new ArrayList { "0.35", "0.5" }, new ArrayList { "12/13/2026 10:30:00", "12/14/2026 10:35:00" });
            // The test expects only the time part on the axis labels, with the date of the first
            // entry in the axis title.
            Assert.Equal(new[] { "10:30:00", "10:35:00" }, curve.GraphPane.XAxis.Scale.TextLabels);
            Assert.Equal("Time: 12/13/2026", curve.GraphPane.XAxis.Title.Text);
            Assert.Equal(0.5, curve.GraphPane.CurveList[0].Points[1].Y);
        }

        [Theory]
        [InlineData("")]
        [InlineData("en-GB")]
        public void Month_GivesEachDaysLargestReadingAndZeroForADayWithout(string culture)
        {
            // The invariant culture, and one that writes dates day first
            CultureInfo original = Thread.CurrentThread.CurrentCulture;
            // An empty culture name gives the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                InverterDataQuery query = Query(SN, Constant.QUERY_TYPE_MONTH, 2025, 3);
                Assert.Equal(Enumerable.Range(1, 31).Select(d => d.ToString()), Column(query.queriedDataTable, 0));
                string[] power = Column(query.queriedDataTable, 1);
                // Each index is the day minus one. Days 3 and 6 get "0.00", day 4 the larger of
                // 5.0 and 7.5, day 5 its own midnight reading and day 10 its 2.25.
                Assert.Equal(new[] { "0.00", "7.5", "1.25", "0.00", "2.25" }, new[] { power[2], power[3], power[4], power[5], power[9] });
                // Day 31 is present, and the April reading of 99 must not leak into March.
                Assert.Equal("0.00", power[30]);
                // The list used for the graph must hold the same strings as the table.
                Assert.Equal(power, query.dataList.Cast<string>());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = original;
            }
        }

        [Fact]
        public void Month_WithoutData_GivesAZeroRowForEveryDay()
        {
            InverterDataQuery query = Query(SN, Constant.QUERY_TYPE_MONTH, 2025, 2);
            // February 2025 has 28 days, with no leap day.
            Assert.Equal(Enumerable.Repeat("0.00", 28), Column(query.queriedDataTable, 1));
        }

        [Fact]
        public void Year_GivesTwelveMonthsEachTheSumOfItsDays()
        {
            DataTable table = Query(SN, Constant.QUERY_TYPE_YEAR, 2025, 1).queriedDataTable;
            Assert.Equal(Constant.MONTHS, Column(table, 0));
            // March is 7.5 + 1.25 + 2.25 = 11, the sum of each day's largest reading, and April is
            // 99. Year values are expected without decimals.
            Assert.Equal(new[] { "0", "0", "11", "99", "0" }, Column(table, 1).Take(5));
        }
    }
}
