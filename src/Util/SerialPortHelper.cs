using System.Configuration;
using System.IO.Ports;

namespace Monitor.Util
{
    /// <summary>
    /// Serial port Helper class
    /// </summary>
    class SerialPortHelper
    {
        /// <summary>
        /// Timeout of a read or write on the line, in milliseconds
        /// </summary>
        public const int Timeout = 1000;

        /// <summary>
        /// The serial port of App.config (port name and baud rate), 8N1, not opened yet
        /// </summary>
        public static SerialPort GetSerialPort()
        {
            SerialPort port = new SerialPort(ConfigurationManager.AppSettings["SerialPort"],
                int.Parse(ConfigurationManager.AppSettings["BaudRate"]), Parity.None, 8, StopBits.One);
            port.ReadTimeout = Timeout;
            port.WriteTimeout = Timeout;
            return port;
        }
    }
}
