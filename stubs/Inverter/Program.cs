// Stand-in for the solar inverters (devices): answers Modbus ASCII "read holding registers"
// requests on a serial port, for each slave id given on the command line, from a register file.
// Usage: mono Inverter.exe PORT SLAVEID=REGISTERFILE [SLAVEID=REGISTERFILE ...]
// A register file holds the values of registers 0, 1, 2, ... one a line; '#' starts a comment.
// It is read again for every request, so its values can be changed while this runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Modbus.Device;

namespace Inverter
{
    static class Program
    {
        static void Main(string[] args)
        {
            Dictionary<byte, string> files = args.Skip(1).Select(a => a.Split('='))
                .ToDictionary(a => byte.Parse(a[0]), a => a[1]);
            using (SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One))
            {
                port.NewLine = "\r\n";
                port.Open();
                Console.WriteLine("Inverter stand-in on {0}, slave ids {1}", args[0], string.Join(", ", files.Keys));
                while (true)
                {
                    byte[] request;
                    try
                    {
                        request = ModbusSerialMaster.ParseFrame(port.ReadLine());
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                    string file;
                    if (request.Length != 6 || request[1] != ModbusSerialMaster.ReadHoldingRegistersFunction
                        || !files.TryGetValue(request[0], out file))
                        continue;
                    port.Write(ModbusSerialMaster.Frame(Answer(request, file)));
                }
            }
        }

        /// <summary>
        /// Answer to a request: the registers asked for, or an exception answer (code 2: registers
        /// not held)
        /// </summary>
        static byte[] Answer(byte[] request, string file)
        {
            ushort[] registers = File.ReadAllLines(file).Select(l => l.Split('#')[0].Trim())
                .Where(l => l.Length > 0).Select(ushort.Parse).ToArray();
            int start = request[2] << 8 | request[3];
            int count = request[4] << 8 | request[5];
            if (start + count > registers.Length)
                return new byte[] { request[0], (byte)(request[1] | 0x80), 2 };
            List<byte> answer = new List<byte> { request[0], request[1], (byte)(count * 2) };
            foreach (ushort value in registers.Skip(start).Take(count))
                answer.AddRange(new[] { (byte)(value >> 8), (byte)value });
            return answer.ToArray();
        }
    }
}
