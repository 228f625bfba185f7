/*
 * Stand-in for the scanner maker's static class csp2, which talks to the handheld scanner (the
 * clicker) on a serial port. There is no device here: this one answers in memory as the scanner
 * would, with only the members that Jaltedex.Clicker calls, each returning a negative int for a
 * failure. Its settings are environment variables, read each time a port is opened: CSP2_PORT,
 * the one port number it answers on; CSP2_STATUS, what GetSystemStatus returns (0 when unset);
 * CSP2_SCANS, a file of stored scans, one a line as type;yyyyMMddHHmmss;text; CSP2_READ_ERROR, a
 * negative error code that ReadData returns in place of the scan count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Opticon
{
    public static class csp2
    {
        private const int Failure = -1;
        private const string DeviceId = "STANDIN0001";

        private static readonly Dictionary<int, byte> parameters = new Dictionary<int, byte>();
        private static List<BarCodeDataPacket> scans = new List<BarCodeDataPacket>();
        private static int? openPort;
        private static int status;
        private static int readError;
        private static TimeSpan clockOffset;

        public class BarCodeDataPacket
        {
            public int iId;
            public DateTime dtTimestamp;
            public string strBarData;
        }

        public static int Init(int port)
        {
            if (port.ToString() != Environment.GetEnvironmentVariable("CSP2_PORT"))
            {
                return Failure;
            }
            string file = Environment.GetEnvironmentVariable("CSP2_SCANS");
            scans = file == null ? new List<BarCodeDataPacket>() : File.ReadAllLines(file).Where(x => x.Length > 0).Select(ParseScan).ToList();
            status = Convert.ToInt32(Environment.GetEnvironmentVariable("CSP2_STATUS"));
            readError = Convert.ToInt32(Environment.GetEnvironmentVariable("CSP2_READ_ERROR"));
            openPort = port;
            return 0;
        }

        public static int Restore()
        {
            return WhileOpen(() =>
            {
                openPort = null;
                return 0;
            });
        }

        public static int Interrogate() => WhileOpen(() => 0);
        public static int PowerDown() => WhileOpen(() => 0);
        public static int GetSystemStatus() => WhileOpen(() => status);
        public static int DataAvailable() => WhileOpen(() => scans.Count > 0 ? 1 : 0);
        public static int ReadData() => WhileOpen(() => readError < 0 ? readError : scans.Count);

        public static int ClearData()
        {
            return WhileOpen(() =>
            {
                scans.Clear();
                return 0;
            });
        }

        public static int GetPacket(int index, out BarCodeDataPacket packet)
        {
            packet = openPort != null && index >= 0 && index < scans.Count ? scans[index] : null;
            return packet == null ? Failure : 0;
        }

        public static int SetTime(DateTime time)
        {
            return WhileOpen(() =>
            {
                clockOffset = time - DateTime.Now;
                return 0;
            });
        }

        public static int GetTime(out DateTime time)
        {
            time = DateTime.Now + clockOffset;
            return WhileOpen(() => 0);
        }

        public static int GetDeviceId(out string deviceId)
        {
            deviceId = DeviceId;
            return WhileOpen(() => 0);
        }

        public static int GetSwVersion(StringBuilder version, int maxLength)
        {
            string text = typeof(csp2).Assembly.GetName().Version.ToString();
            return WhileOpen(() =>
            {
                version.Append(text.Substring(0, Math.Min(text.Length, maxLength)));
                return 0;
            });
        }

        /// <summary>
        /// A parameter that was never set fails, as one the device does not have.
        /// </summary>
        public static int GetParam(int parameter, byte[] value, int length)
        {
            return WhileOpen(() => parameters.TryGetValue(parameter, out value[0]) ? 0 : Failure);
        }

        public static int SetParam(int parameter, byte[] value, int length)
        {
            return WhileOpen(() =>
            {
                parameters[parameter] = value[0];
                return 0;
            });
        }

        private static int WhileOpen(Func<int> call)
        {
            return openPort == null ? Failure : call();
        }

        private static BarCodeDataPacket ParseScan(string line)
        {
            string[] fields = line.Split(new[] { ';' }, 3);
            return new BarCodeDataPacket
            {
                iId = Convert.ToInt32(fields[0]),
                dtTimestamp = DateTime.ParseExact(fields[1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture),
                strBarData = fields[2]
            };
        }
    }
}
