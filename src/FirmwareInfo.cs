using System;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace NorraTia
{
    /// <summary>
    /// The serial link to the firmware board. Each command is one text line, answered by one line:
    /// "OK" with the result, or "ERR" with the reason. One command runs at a time.
    /// </summary>
    public class FirmwareInfo
    {
        public const int BAUD = 115200;
        /// <summary>
        /// Milliseconds to wait for an answer.
        /// </summary>
        public const int TIMEOUT = 1000;

        private SerialPort _port;
        private readonly object _lock = new object();

        public FirmwareInfo()
        {
            VersionStr = string.Empty;
        }

        /// <summary>
        /// Whether a serial port was found that the link can open.
        /// </summary>
        public bool CanBeOpened { get; set; }

        public bool IsOpened
        {
            get { return _port != null; }
        }

        /// <summary>
        /// The firmware's version while the link is open, else empty.
        /// </summary>
        public string VersionStr { get; private set; }

        /// <summary>
        /// Whether the board's power was last switched on.
        /// </summary>
        public bool IsPowered { get; private set; }

        /// <summary>
        /// Opens the port, asks the firmware for its version and switches the board's power on.
        /// </summary>
        public void Open(string portname)
        {
            lock (_lock)
            {
                var port = new SerialPort(portname, BAUD) { NewLine = "\n", ReadTimeout = TIMEOUT, WriteTimeout = TIMEOUT };
                port.Open();
                _port = port;
            }
            try
            {
                VersionStr = Command("VER");
                Power(true);
            }
            catch
            {
                Close();
                throw;
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_port != null)
                {
                    _port.Close();
                    _port = null;
                }
                VersionStr = string.Empty;
                IsPowered = false;
            }
        }

        public void Power(bool on)
        {
            Command("PWR " + (on ? "1" : "0"));
            IsPowered = on;
        }

        /// <summary>
        /// Resets the firmware; the sensor's registers return to their defaults and the power is on.
        /// </summary>
        public void Reset()
        {
            Command("RST");
            IsPowered = true;
        }

        public byte[] ReadRegister(BoardInterface bus, byte reg, int count)
        {
            string answer = Command(string.Format("RD {0} {1:X2} {2}", bus, reg, count));
            byte[] data = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
            if (data.Length != count)
                throw new IOException("Firmware gave " + data.Length + " bytes, not " + count + ", from register " + reg.ToString("X2"));
            return data;
        }

        public void WriteRegister(BoardInterface bus, byte reg, params byte[] data)
        {
            Command(string.Format("WR {0} {1:X2} {2}", bus, reg, string.Join(" ", data.Select(b => b.ToString("X2")))));
        }

        private string Command(string cmd)
        {
            lock (_lock)
            {
                if (_port == null)
                    throw new InvalidOperationException("The firmware link is not open");
                _port.DiscardInBuffer();
                _port.WriteLine(cmd);
                string answer;
                try
                {
                    answer = _port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    throw new IOException("No answer from the firmware to '" + cmd + "'");
                }
                if (answer == "OK" || answer.StartsWith("OK "))
                    return answer.Substring(2).Trim();
                throw new IOException("Firmware error on '" + cmd + "': " + (answer.StartsWith("ERR") ? answer.Substring(3).Trim() : answer));
            }
        }
    }
}
