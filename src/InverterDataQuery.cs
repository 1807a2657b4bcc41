using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PCComm;
using System.Threading;
using Modbus.Device;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO.Ports;
using System.Data;
using Monitor.Util;

namespace Monitor
{
    class InverterDataQuery
    {
        /// <summary>
        /// Encapsulation the method which could be used when the event is raised
        /// </summary>
        public delegate void dDataQueried();
        private dDataQueried mDataQueried;
        /// <summary>
        /// Define the event and can apply method when the event is raised 
        /// </summary>
        public event dDataQueried OnDataQueried
        {
            add
            {
                dDataQueried temp;
                dDataQueried copy;
                // Lock-free subscribe: if another thread changed the delegate between the read and
                // the exchange, the loop retries with the new value so no handler is lost.
                do
                {
                    temp = mDataQueried;
                    copy = (dDataQueried)Delegate.Combine(temp, value);

                } while (!object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueried>(ref mDataQueried, copy, temp), temp));
            }
            remove
            {
                dDataQueried temp;
                dDataQueried copy;
                // Same compare-and-swap retry as add, so a concurrent add or remove is not
                // overwritten.
                do
                {
                    temp = mDataQueried;
                    copy = (dDataQueried)Delegate.Remove(temp, value);
                } while (!System.Object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueried>(ref mDataQueried, copy, temp), temp));
            }
        }

        /// <summary>
        /// The Year select by user
        /// </summary>
        public int selectedYear;
        /// <summary>
        /// The month select by user
        /// </summary>
        public string selectedMonth;
        /// <summary>
        /// Store the data query from  DB 
        /// </summary>
        public DataTable queriedDataTable;
        /// <summary>
        /// Store the Y-Axis Value in the graph
        /// </summary>
        public ArrayList dataList;
        /// <summary>
        /// Store the X-Axis Value in the graph
        /// </summary>
        public ArrayList timeList;
        /// <summary>
        /// Inverter's s/n
        /// </summary>
        public string CurrentSN = string.Empty;
        /// <summary>
        /// Type of Query
        /// </summary>
        public string queryType;

        /// <summary>
        /// Query data from database and raise event to refresh UI
        /// </summary>
        /// <returns>true if data querie successfully, otherwise return false</returns>
        public bool Query()
        {
            // Precondition: queriedDataTable, dataList and timeList are set, and the table has no
            // columns yet, because Columns.Add throws on a duplicate name. A handler must be
            // attached to OnDataQueried, because it is raised without a null check.
            if (queryType.Equals(Constant.QUERY_TYPE_MONTH))
            {
                DateTime selectedDT = Convert.ToDateTime(selectedYear + "/" + selectedMonth);
                queryDataByMonth(queriedDataTable, selectedDT, dataList, timeList);
            }
            else
            {
                // Yearly mode gives one row per month with the sum of that month's daily values,
                // e.g. 30 days of "12.50" give 375.
                queriedDataTable.Columns.Add("Month");
                queriedDataTable.Columns.Add("Power_kW");
                for (int i = 1; i <= 12; i++)
                {
                    DateTime dt = Convert.ToDateTime(selectedYear + "/" + i);
                    ArrayList data = new ArrayList();
                    ArrayList time = new ArrayList();
                    // A fresh table is used for each month because queryDataByMonth adds its own
                    // Day and Power_kW columns.
                    DataTable tempTable = new DataTable();
                    queryDataByMonth(tempTable, dt, data, time);

                    double total = 0;
                    foreach (string str in data)
                    {
                        total += double.Parse(str);
                    }
                    // dataList receives doubles here, while monthly mode fills it with strings.
                    dataList.Add(total);
                    timeList.Add(i);
                    queriedDataTable.Rows.Add(Constant.MONTHS[i - 1], total.ToString());
                }
            }
            mDataQueried();
            return true;
        }

        /// <summary>
        /// Query the data and record into dataTable by month
        /// </summary>
        /// <param name="table">current dataTable displays on the UI</param>
        /// <param name="dt">All data of all month</param>
        /// <param name="data">Store the Y-Axis Value in the graph</param>
        /// <param name="time">Store the X-Axis Value in the graph</param>
        /// <returns>return datatable</returns>
        private DataTable queryDataByMonth(DataTable table, DateTime dt, ArrayList data, ArrayList time)
        {
            // If any argument is null, the table comes back untouched, with no columns or rows
            // added.
            if (table == null || data == null || time == null)
            {
                return table;
            }
            int days = System.DateTime.DaysInMonth(dt.Year, dt.Month);
            table.Columns.Add("Day");
            table.Columns.Add("Power_kW");
            // Quotes in the serial number are doubled so it stays inside the SQL literal. The
            // closing quote is added where cond is used.
            string cond = "Select TOP 1 TodayPower as Power_kW from Inverter where SN='" + (CurrentSN ?? string.Empty).Replace("'", "''");
            DateTime startDT = Convert.ToDateTime(dt.Year + "/" + dt.Month + "/1");
            DateTime endDT = startDT.AddMonths(1);
            // One probe for any row in the month (the end bound is exclusive, # is the Access date
            // delimiter, read month first in any culture) lets an empty month skip the per-day queries.
            string sqlStrA = string.Format(CultureInfo.InvariantCulture, "{0}' AND SystemTime>=#{1} # and SystemTime<#{2} #", cond, startDT, endDT);
            object result = AccessHelper.GetSingle(sqlStrA);
            // if no data recorded for that month, set them to 0.00
            if (result == null)
            {
                // A month without data still gets one row per day, so tables and curves always
                // have DaysInMonth points.
                for (int j = 1; j <= days; j++)
                {
                    table.Rows.Add(j.ToString(), "0.00");
                    data.Add("0.00");
                    time.Add(j);
                }
                return table;
            }

            for (int i = 1; i <= days; i++)
            {
                DateTime tmpDT = Convert.ToDateTime(dt.Year + "/" + dt.Month + "/" + i);
                // The day's largest TodayPower reading, picked by TOP 1 with descending order, is
                // taken as that day's value.
                string sqlStr = cond + "' and SystemTime>=#" + tmpDT.ToString(CultureInfo.InvariantCulture) + " # and SystemTime<#" + tmpDT.AddDays(1).ToString(CultureInfo.InvariantCulture) + " # Order By TodayPower desc";
                result = AccessHelper.GetSingle(sqlStr);
                // Days with no rows or a non-positive value are stored as "0.00". Values stay
                // strings in both the table and data.
                if (result == null || Convert.ToDouble(result) <= 0)
                {
                    table.Rows.Add(i.ToString(), "0.00");
                    data.Add("0.00");
                }
                else
                {
                    string dailyPower = Convert.ToString(result);
                    table.Rows.Add(i.ToString(), dailyPower);
                    data.Add(dailyPower);

                }
                time.Add(i);
            }

            return table;
        }

    }
}
