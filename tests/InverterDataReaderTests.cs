/*
 * Runs InverterDataReader.Read against the Line fixture's inverter, which answers slaves 1 and 2,
 * and then checks the rows it stored. Also checks how the Modbus master handles an exception
 * answer and a bad LRC.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Modbus.Device;
using Monitor.Util;
using Xunit;

namespace Monitor.Tests
{
    [Collection("Line")]
    public class InverterDataReaderTests
    {
        /// <summary>
        /// The unused parameter makes xUnit start the shared Line before these tests run.
        /// </summary>
        public InverterDataReaderTests(Line line)
        {
        }

        static Thread Start(InverterDataReader reader)
        {
            // Read runs under de-DE, so the decimal comma must not change the stored numbers. The
            // thread is a background thread, so it cannot keep the process alive.
            Thread thread = new Thread(() =>
            {
                // On a PC whose culture writes a decimal comma and dotted dates
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                reader.Read();
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        static DataTable Rows(string sn, DateTime since)
        {
            return AccessHelper.Query("Select * from Inverter where SN=? and SystemTime>=?", sn, since);
        }

        [Fact]
        public void Read_StoresTheDecodedRegistersAndReportsTheSN()
        {
            // Rows written more than a second before the test, such as those from earlier runs,
            // are left out.
            DateTime since = DateTime.Now.AddSeconds(-1);
            InverterDataReader reader = new InverterDataReader("R-POLL", 1);
            ManualResetEvent reported = new ManualResetEvent(false);
            object reportedSN = null;
            reader.OnDataQueried += sn => { reportedSN = sn; reported.Set(); };
            Start(reader);
            Assert.True(reported.WaitOne(10000));
            reader.IsRunning = false;

            Assert.Equal("R-POLL", reportedSN);
            DataRow row = Rows("R-POLL", since).Rows[0];
            // From the Line registers: today's energy 65536 + 1000 = 66536 at 0.01 kWh gives
            // 665.36, the total 2 * 65536 gives 1310.72, and the time words give 2026-12-13 10:30.
            Assert.Equal(new object[] { "Normal", "Relay Fault;DC INJ Fault;", 230.0, 1.5, 0.35, 665.36, 1310.72, -2.0, new DateTime(2026, 12, 13, 10, 30, 0) },
                new[] { row["Status"], row["ErrorName"], row["GridVoltage"], row["GridCurrent"], row["PowerOutput"], row["TodayPower"], row["AllPower"], row["Temperature"], row["ReceiveTime"] });
            // The month query finds the reading on today's row
            DataTable month = GraphAndQueryTests.Query("R-POLL", Constant.QUERY_TYPE_MONTH, DateTime.Today.Year, DateTime.Today.Month).queriedDataTable;
            Assert.Equal("665.36", month.Rows[DateTime.Today.Day - 1][1]);
        }

        [Fact]
        public void Read_WithNothingAnswering_ReportsTheFailureStoresNoRowAndKeepsPolling()
        {
            DateTime since = DateTime.Now.AddSeconds(-1);
            // No one answers slave 9, so every request times out.
            InverterDataReader reader = new InverterDataReader("R-SILENT", 9);
            reader.OnDataQueried += sn => { };
            ManualResetEvent failed = new ManualResetEvent(false);
            reader.OnDataQueryFailed += () => failed.Set();
            Thread thread = Start(reader);
            // Waiting two timeouts lets at least one failed poll finish while the thread should
            // still be running.
            Thread.Sleep(2 * SerialPortHelper.Timeout);
            Assert.True(failed.WaitOne(0));
            Assert.True(thread.IsAlive);
            reader.IsRunning = false;
            Assert.Equal(0, Rows("R-SILENT", since).Rows.Count);
        }

        [Fact]
        public void ReadHoldingRegisters_RejectsAnExceptionAnswerAndABadLrc()
        {
            using (SerialPort port = SerialPortHelper.GetSerialPort())
            {
                port.Open();
                IModbusSerialMaster master = ModbusSerialMaster.CreateAscii(port);
                // The register file holds 27 values, so registers 20 to 29 go past its end and the
                // answer carries exception code 2.
                Assert.Contains("exception code 2", Assert.Throws<IOException>(() => master.ReadHoldingRegisters(1, 20, 10)).Message);
            }
            // The bytes 01 03 02 00 0A sum to 0x10, so their LRC is F0, not F1.
            Assert.Throws<IOException>(() => ModbusSerialMaster.ParseFrame(":010302000AF1"));
        }
    }
}
