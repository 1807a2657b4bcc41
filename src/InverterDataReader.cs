/*
 * Polls one inverter over a serial Modbus ASCII link and stores each reading as a row in the
 * Inverter table. Read loops while IsRunning: it opens the port from SerialPortHelper, reads 27
 * holding registers from the configured slave, and passes them to SerializeResponse.
 * SerializeResponse scales the registers, decodes the status and fault words through
 * ParseStatusInfo and ParseErrorInfo, and runs the SQL insert. After each stored reading
 * OnDataQueried fires with the serial number; after a failure OnDataQueryFailed fires, and the
 * wait before the next try grows with the retry count. Both events use lock-free add and remove,
 * so handlers can be attached from any thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PCComm;
using System.Threading;
using Modbus.Device;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO.Ports;
using Monitor.Util;

namespace Monitor
{
    class InverterDataReader
    {
        /// <summary>
        /// Encapsulation the method which could be used when the event is raised
        /// </summary>
        /// <param name="sn">query inverter's SN</param>
        public delegate void dDataQueried(object sn);
        private dDataQueried mDataQueried;
        /// <summary>
        /// Define the event and can apply method when the event is raised 
        /// </summary>
        public event dDataQueried OnDataQueried
        {
            // Lock-free add: read the current delegate list and build a combined copy.
            // CompareExchange stores the copy only if the field still holds the list that was
            // read; if another thread changed it meanwhile, a different reference comes back and
            // the loop retries on the new value.
            add
            {
                dDataQueried temp;
                dDataQueried copy;
                do
                {
                    temp = mDataQueried;
                    copy = (dDataQueried)Delegate.Combine(temp, value);

                } while (!object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueried>(ref mDataQueried, copy, temp), temp));
            }
            // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
            // not attached leaves the list as it was.
            remove
            {
                dDataQueried temp;
                dDataQueried copy;
                do
                {
                    temp = mDataQueried;
                    copy = (dDataQueried)Delegate.Remove(temp, value);
                } while (!System.Object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueried>(ref mDataQueried, copy, temp), temp));
            }
        }

        /// <summary>
        /// Encapsulation the method which could be used when the event is raised
        /// </summary>
        public delegate void dDataQueryFailed();
        private dDataQueryFailed mDataQueryFailed;
        /// <summary>
        /// Define the event and can apply method when the event is raised 
        /// </summary>
        public event dDataQueryFailed OnDataQueryFailed
        {
            // The failure event follows the same compare-and-swap pattern as OnDataQueried.
            add
            {
                dDataQueryFailed temp;
                dDataQueryFailed copy;
                do
                {
                    temp = mDataQueryFailed;
                    copy = (dDataQueryFailed)Delegate.Combine(temp, value);

                } while (!object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueryFailed>(ref mDataQueryFailed, copy, temp), temp));
            }
            remove
            {
                dDataQueryFailed temp;
                dDataQueryFailed copy;
                do
                {
                    temp = mDataQueryFailed;
                    copy = (dDataQueryFailed)Delegate.Remove(temp, value);
                } while (!System.Object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<dDataQueryFailed>(ref mDataQueryFailed, copy, temp), temp));
            }
        }

        /// <summary>
        /// To indicate if query start
        /// </summary>
        public bool IsRunning = true;
        // communication manager
        private CommunicationManager comm;
        // the inverter's s/n
        private string CurrentSN = String.Empty;
        /// <summary>
        /// Modbus slave address passed to every ReadHoldingRegisters call.
        /// </summary>
        private byte CurrentSlaveId;
        // retried times
        private int retries = 0;
        // test variables
        static double TodayPower = 10;

        /// <summary>
        /// Both values are fixed for the reader's lifetime, so one instance polls a single
        /// inverter.
        /// </summary>
        public InverterDataReader(string sn, byte slaveId)
        {
            CurrentSN = sn;
            CurrentSlaveId = slaveId;
        }

        /// <summary>
        /// Read data from device and save them to database; 
        /// Raise event if the work done
        /// </summary>
        public bool Read()
        {
            // reset retries;
            retries = 0;
            // Clearing IsRunning ends the loop only after the current read or sleep finishes; the
            // method then returns true.
            while(IsRunning){
                try 
                {
                    // A new port object is opened and disposed on every cycle, so the port is not
                    // held between polls.
                    using (System.IO.Ports.SerialPort serialPort = SerialPortHelper.GetSerialPort())
                    {
                        serialPort.Open();
                        IModbusSerialMaster master = ModbusSerialMaster.CreateAscii(serialPort);
                        ushort startAddress = 0;
                        ushort numRegisters = 27;
                        // Registers 0 to 26 are read in one request; SerializeResponse rejects any
                        // other count.
                        ushort[] holding_register_response = master.ReadHoldingRegisters(CurrentSlaveId, startAddress, numRegisters);
                        // serialize response 
                        SerializeResponse(holding_register_response, CurrentSN);
                        //raise event to let UI refresh
                        mDataQueried(CurrentSN);
                        // reset retries
                        retries = 0;
                        serialPort.Close();
                        // The sleep runs after Close, so the port stays closed while waiting for
                        // the next poll.
                        Thread.Sleep(Constant.Monitoring_Interval);
                    }
                }
                catch (Exception)
                {
                    // may be closed already
                    if (retries < Constant.Monitoring_Retries) 
                    {
                        // retries is capped at Monitoring_Retries, which also caps the wait. A
                        // successful cycle sets it back to zero.
                        retries++;
                    }                    
                    // let the subscribers know that the poll failed
                    mDataQueryFailed?.Invoke();
                    // Wait example: with interval T, the first failure waits T, the second 2T, and
                    // so on up to Monitoring_Retries × T. If Monitoring_Retries is zero, retries
                    // stays zero and there is no wait.
                    Thread.Sleep(Constant.Monitoring_Interval * retries);
                }            
            }
            return true;
        }

        /// <summary>
        /// Serialize response
        /// </summary>
        /// <param name="response">byte array</param>
        private void SerializeResponse(ushort[] response, string sn)
        {
            // A wrong length throws. Read treats that as a failed poll, so nothing is stored and
            // OnDataQueried does not fire.
            if (response.Length != 27)
            {
                throw new Exception(String.Format("Invalid response length - {0}", response.Length));
            }

            // Local PC time in current-culture format; it fills SystemTime and replaces
            // ReceiveTime when the device clock cannot be parsed.
            string sysTime = DateTime.Now.ToString();  
            // Scaling example: register 7 = 2305 and register 6 = 150 give 230.5 V and 1.50 A.
            // Power is then 0.34575 kW, stored as 0.35 by the f2 format below.
            double gridVoltage = response[7] / 10d;
            double gridCurrent = response[6] / 100d;
            double powerValue = gridVoltage * gridCurrent / 1000d;

            double pv1Voltage = response[12] / 10d;
            double pv1Current = response[11] / 100d;
            double pv1Power = pv1Voltage * pv1Current / 1000d;

            double pv2Voltage = response[14] / 10d;
            double pv2Current = response[13] / 100d;
            double pv2Power = pv2Voltage * pv2Current / 1000d;

            // Each energy spans two registers, high word first
            double todayPower = (response[20] * 65536 + response[21]) / 100d;
            // Registers 18 and 19 use the same layout: for example 1 and 34464 give (65536 +
            // 34464) / 100 = 1000.00.
            double allPower = (response[18] * 65536 + response[19]) / 100d;

            // Frequency is in hundredths of a hertz, so 5000 reads as 50.00.
            double frequency = response[9] / 100d;

            // Values of 128 and above come out negative from their low seven bits after the shift
            // pair and negation; for example 130 has low bits 2 and gives -2. Values below 128 are
            // used as they are.
            double temperature = response[10] >= 128 ? -(response[10] << 25 >> 25) : response[10];

            // Registers 24 to 26 each pack two fields, high byte first: year (after the "20"
            // prefix) and month, day and hour, minute and second.
            string recTime = String.Format("20{0}-{1}-{2} {3}:{4}:{5}"
                            , response[24] / 256, response[24] % 256, response[25] / 256, response[25] % 256, response[26] / 256, response[26] % 256);
            DateTime dt;
            // If Convert.ToDateTime rejects the device clock string, ReceiveTime falls back to the
            // PC time; the parsed value serves only as this check.
            try
            {
                dt = Convert.ToDateTime(recTime);
            }
            catch (Exception)
            {
                recTime = sysTime;
            }

            // Both texts come only from fixed strings in this class, so they contain no quote
            // characters.
            string statusInfo = ParseStatusInfo(response[17]);
            string errorInfo = ParseErrorInfo(response[15], response[16]);

            // Numbers are written as SQL reads them, with a decimal point in any culture
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // The serial number has its quotes doubled. PowerOutput, the PV powers and the two
            // energy totals are rounded to two decimals, while other readings keep full precision;
            // both times are inserted as quoted text.
            string sqlStr = "Insert into Inverter (SN, Status, ErrorName, GridVoltage, GridCurrent, PowerOutput, PV1Voltage, PV1Current, PV1Power, PV2Voltage, PV2Current, PV2Power, TodayPower, AllPower, Frequency, Temperature, SystemTime, ReceiveTime) values ('"
                + (sn ?? string.Empty).Replace("'", "''") + "', '" + statusInfo + "', '" + errorInfo + "',"
                + gridVoltage.ToString(invariant) + "," + gridCurrent.ToString(invariant) + "," + powerValue.ToString("f2", invariant) + "," + pv1Voltage.ToString(invariant) + "," + pv1Current.ToString(invariant) + "," + pv1Power.ToString("f2", invariant) + "," + pv2Voltage.ToString(invariant) + "," + pv2Current.ToString(invariant) + "," + pv2Power.ToString("f2", invariant)
                + "," + todayPower.ToString("f2", invariant) + "," + allPower.ToString("f2", invariant) + "," + frequency.ToString(invariant) + "," + temperature.ToString(invariant)
                + ",'" + sysTime + "', '" + recTime + "')";
            // An exception from the insert reaches Read before OnDataQueried is raised, so it
            // counts as a failed poll.
            AccessHelper.ExecuteSql(sqlStr);
        }

        private string ParseStatusInfo(ushort info)
        {
            string description = "";
            // Only the high byte carries the state: 0x0100 shifts to 1 and gives Normal. Values
            // above 4 give an empty string.
            switch (info >> 8)
            {
                case 0:
                    description = "Wait";
                    break;
                case 1:
                    description = "Normal";
                    break;
                case 2:
                    description = "Fault";
                    break;
                case 3:
                    description = "Permanent Fault";
                    break;
                case 4:
                    description = "Update";
                    break;
            }
            return description;
        }

        private string ParseErrorInfo(ushort hi, ushort lo)
        {
            // Each matching fault appends its name and a semicolon, so two faults give e.g. "Relay
            // Fault;EEPROM R/W Fail;" and no faults give an empty string.
            StringBuilder sb = new StringBuilder();

            // high bits
            if (((hi >> 15) & 1) == 1) // Relay Fault
                sb.Append("Relay Fault;");
            if (((hi >> 14) & 1) == 1)// DC INJ Device Fault
                sb.Append("DC INJ Device Fault;");
            // Some faults need two bits of the same word: this one needs both bit 13 and bit 5 of
            // hi, and either bit alone adds nothing. In hi, bits 5, 3, 2, 1 and 0 are read only as
            // the second bit of such a pair.
            if (((hi >> 13) & 1) == 1 && ((hi >> 5) & 1) == 1) // CPU Ref 2.5V Fault
                sb.Append("CPU Ref 2.5V Fault;");
            if (((hi >> 12) & 1) == 1) // EEPROM R/W Fail
                sb.Append("EEPROM R/W Fail;");
            if (((hi >> 11) & 1) == 1 && ((hi >> 1) & 1) == 1) // Comm. disturbed
                sb.Append("Comm. disturbed;");
            if (((hi >> 10) & 1) == 1 && ((hi >> 3) & 1) == 1) // GFCI Device Fault
                sb.Append("GFCI Device Fault;");
            if (((hi >> 9) & 1) == 1 && ((hi >> 2) & 1) == 1) // Current Sensor Fault
                sb.Append("Current Sensor Fault;");
            if (((hi >> 8) & 1) == 1 && ((hi >> 0) & 1) == 1) // Device Fault
                sb.Append("Device Fault;");

            // low bits
            if (((lo >> 15) & 1) == 1 && ((lo >> 6) & 1) == 1) // Over-temperature
                sb.Append("Over-temperature;");
            // The low word pairs bits the same way: bits 6, 5, 2 and 1 of lo are read only
            // together with bits 15, 14, 11 and 10.
            if (((lo >> 14) & 1) == 1 && ((lo >> 5) & 1) == 1) // GFCI Fault
                sb.Append("GFCI Fault;");
            if (((lo >> 13) & 1) == 1) // DC INJ Fault
                sb.Append("DC INJ Fault;");
            if (((lo >> 12) & 1) == 1) // Grid Vtg.10min Fault
                sb.Append("Grid Vtg.10min Fault;");
            if (((lo >> 11) & 1) == 1 && ((lo >> 2) & 1) == 1) // Fac Fault
                sb.Append("Fac Fault;");
            if (((lo >> 10) & 1) == 1 && ((lo >> 1) & 1) == 1) // Grid Vtg. Fault
                sb.Append("Grid Vtg. Fault;");
            if (((lo >> 9) & 1) == 1) // Isolation Fault
                sb.Append("Isolation Fault;");
            if (((lo >> 8) & 1) == 1) // AC-Overcurrent
                sb.Append("AC-Overcurrent;");
            if (((lo >> 7) & 1) == 1) // PV-Overvoltage
                sb.Append("PV-Overvoltage;");
            if (((lo >> 4) & 1) == 1) // High DC Bus
                sb.Append("High DC Bus;");
            if (((lo >> 3) & 1) == 1) // Utility Loss
                sb.Append("Utility Loss;");
            if (((lo >> 0) & 1) == 1) // Consistence Fault
                sb.Append("Consistence Fault;");

            return sb.ToString();

        }

        /// <summary>
        /// Parse response and save them to database
        /// </summary>
        /// <param name="resp">response message in string format</param>
        private void ParseAndSerializeResponse(string resp)
        {
            // Builds a row from random values, not device registers: voltages 200.0 to 249.9,
            // currents 1.00 to 1.69 and frequency 49.80 to 50.19, since Random.Next excludes its
            // upper bound. Status Normal, an empty fault text and temperature 25 are fixed.
            Random random = new Random();
            string sysTime = DateTime.Now.ToString();
            double gridVoltage = random.Next(2000, 2500) / 10d;
            double gridCurrent = random.Next(100, 170) / 100d;
            double powerValue = gridVoltage * gridCurrent / 1000d;

            double pv1Voltage = random.Next(2000, 2500) / 10d;
            double pv1Current = random.Next(100, 170) / 100d;
            double pv1Power = pv1Voltage * pv1Current / 1000d;

            double pv2Voltage = random.Next(2000, 2500) / 10d;
            double pv2Current = random.Next(100, 170) / 100d;
            double pv2Power = pv2Voltage * pv2Current / 1000d;

            // TodayPower is static and starts at 10, so the running total grows across all
            // instances and calls; AllPower is given the same value.
            TodayPower += pv2Power;
            double allPower = TodayPower;
            double frequency = random.Next(4980, 5020) / 100d;
            string sqlStr = "Insert into Inverter (SN, Status, ErrorName, GridVoltage, GridCurrent, PowerOutput, PV1Voltage, PV1Current, PV1Power, PV2Voltage, PV2Current, PV2Power, TodayPower, AllPower, Frequency, Temperature, SystemTime, ReceiveTime) values ('"
                + (CurrentSN ?? string.Empty).Replace("'", "''") + "', 'Normal', '',"
                + gridVoltage + "," + gridCurrent + "," + powerValue + "," + pv1Voltage + "," + pv1Current + "," + pv1Power.ToString("f2") + "," + pv2Voltage + "," + pv2Current + "," + pv2Power.ToString("f2")
                + "," + TodayPower.ToString("f2") + "," + allPower.ToString("f2") + "," + frequency.ToString("f2") + ", 25, '" + sysTime + "', '" + sysTime + "')";
            AccessHelper.ExecuteSql(sqlStr);
        }
    }
}
