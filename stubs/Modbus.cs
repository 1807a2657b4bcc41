// Stand-in for the Modbus.Device part of the Modbus library, which no registry here serves:
// a Modbus ASCII master over a serial port, with only the members the program calls.
// Frame: ':' then each byte as two hex digits, the LRC byte last, then CR LF.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        public const byte ReadHoldingRegistersFunction = 3;

        private readonly SerialPort port;

        private ModbusSerialMaster(SerialPort port)
        {
            this.port = port;
        }

        public static ModbusSerialMaster CreateAscii(SerialPort serialPort)
        {
            serialPort.NewLine = "\r\n";
            return new ModbusSerialMaster(serialPort);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            port.DiscardInBuffer();
            port.Write(Frame(new byte[] { slaveAddress, ReadHoldingRegistersFunction,
                (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints }));
            byte[] answer = ParseFrame(port.ReadLine());
            if (answer.Length < 3 || answer[0] != slaveAddress)
                throw new IOException("Answer from another slave");
            if (answer[1] == (ReadHoldingRegistersFunction | 0x80))
                throw new IOException(String.Format("Slave exception code {0}", answer[2]));
            if (answer[1] != ReadHoldingRegistersFunction || answer[2] != numberOfPoints * 2 || answer.Length != 3 + answer[2])
                throw new IOException("Malformed answer");
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                registers[i] = (ushort)(answer[3 + 2 * i] << 8 | answer[4 + 2 * i]);
            return registers;
        }

        /// <summary>
        /// Longitudinal redundancy check: the two's complement of the byte sum
        /// </summary>
        public static byte Lrc(byte[] data, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
                sum += data[i];
            return (byte)-sum;
        }

        /// <summary>
        /// ASCII frame of a message (slave address, function code, data), LRC appended
        /// </summary>
        public static string Frame(byte[] message)
        {
            StringBuilder sb = new StringBuilder(":");
            foreach (byte b in message)
                sb.Append(b.ToString("X2"));
            return sb.Append(Lrc(message, message.Length).ToString("X2")).Append("\r\n").ToString();
        }

        /// <summary>
        /// Message of an ASCII frame (CR LF already taken off), its LRC checked and dropped
        /// </summary>
        public static byte[] ParseFrame(string line)
        {
            line = line.Trim();
            if (!line.StartsWith(":") || line.Length < 5 || line.Length % 2 == 0)
                throw new IOException("Not a Modbus ASCII frame");
            byte[] bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
            if (Lrc(bytes, bytes.Length - 1) != bytes[bytes.Length - 1])
                throw new IOException("LRC check failed");
            Array.Resize(ref bytes, bytes.Length - 1);
            return bytes;
        }
    }
}
