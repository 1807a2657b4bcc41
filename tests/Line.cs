using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The serial line of App.config (a socat pseudo-terminal pair) with the inverter stand-in on
    /// its other end, answering slaves 1 and 2 from the register file Registers
    /// </summary>
    public sealed class Line : IDisposable
    {
        public readonly string Registers = Path.GetTempFileName();
        readonly Process[] processes;

        public Line()
        {
            // Temperature 130, error bits 15 (high word) and 13 (low word), energy in all 2 * 65536 and
            // today 65536 + 1000 (0.01 kWh, high word first), the device time 2026-12-13 10:30:00
            ushort[] registers = { 0, 0, 0, 0, 0, 0, 150, 2300, 0, 5000, 130, 120, 3000, 110, 2900,
                0x8000, 0x2000, 0x100, 2, 0, 1, 1000, 0, 0, 26 * 256 + 12, 13 * 256 + 10, 30 * 256 };
            File.WriteAllLines(Registers, registers.Select(r => r.ToString()));
            string port = ConfigurationManager.AppSettings["SerialPort"];
            string inverterEnd = port + "-inverter";
            // Links a killed socat left behind could point at a reused terminal, and pass for the new ones
            File.Delete(port);
            File.Delete(inverterEnd);
            processes = new Process[3];
            processes[0] = Start("socat", "pty,link=" + inverterEnd + ",raw,echo=0 pty,link=" + port + ",raw,echo=0", false);
            Desktop.WaitFor(() => File.Exists(port) && File.Exists(inverterEnd), 5000);
            // Holds the program's end open, so that the line outlasts the program closing its port
            processes[1] = Start("sh", "-c 'exec sleep infinity < " + port + "'", false);
            string inverter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Inverter.exe");
            processes[2] = Start("mono", inverter + " " + inverterEnd + " 1=" + Registers + " 2=" + Registers, true);
            // Time for the stand-in to start under Mono and open its end
            Thread.Sleep(1500);
        }

        static Process Start(string program, string arguments, bool preload)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false };
            if (!preload)
                info.EnvironmentVariables.Remove("LD_PRELOAD");
            return Process.Start(info);
        }

        public void Dispose()
        {
            foreach (Process process in processes.Reverse())
                process.Kill();
        }
    }

    [CollectionDefinition("Line")]
    public class LineCollection : ICollectionFixture<Line>
    {
    }
}
