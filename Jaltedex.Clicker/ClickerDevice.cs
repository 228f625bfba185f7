/*
 * Finds the scanner by trying candidate serial ports until one both initialises and answers an
 * interrogation, then uses that connection for every later call. Reading fills the Barcodes header
 * from device queries, then fetches each stored packet by index into a Barcode. Calls with out
 * parameters or checked results go through DynamicAccess, and Barcodes and Barcode flatten
 * everything into one semicolon-separated line.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Opticon;

namespace Jaltedex.Clicker
{
    public class ClickerDevice : IClicker
    {
        /// <summary>
        /// A GetSystemStatus result of exactly this value is reported as a low battery; any other
        /// value, negative ones included, reads as high.
        /// </summary>
        private const int BatteryLowStatus = 22;
        private const string BatteryHigh = "H";
        private const string BatteryLow = "L";
        private const string DataVersion = "V04";

        /// <summary>
        /// Reflection wrapper over the static csp2 class; its calls throw ClickerException on a
        /// negative result.
        /// </summary>
        private readonly DynamicAccess dynCsp2 = new DynamicAccess(typeof(csp2));

        public bool Open()
        {
            foreach (int port in GetCandidatePorts())
            {
                // Interrogate runs only when Init returned 0, and Try maps a thrown exception to
                // -1, so a port that throws is skipped just like one that fails.
                if (Try(() => csp2.Init(port)) == 0 &&
                    Try(csp2.Interrogate) == 0)
                {
                    return true;
                }
                // Restore is called on each failed port before the next one is tried, and its
                // outcome is ignored.
                Try(csp2.Restore);
            }
            return false;
        }

        public void Close()
        {
            csp2.PowerDown();
            dynCsp2.Invoke("Restore");
        }

        public Barcodes ReadBarcodes()
        {
            var barcodes = new Barcodes();
            // The header is filled before the status check, so the device is queried even when the
            // status then turns out negative.
            PopulateHeader(barcodes);
            var status = csp2.GetSystemStatus();
            if (status < 0)
            {
                throw new ClickerException("GetSystemStatus", status, new object[0]);
            }

            csp2.DataAvailable();
            ReadAllBarCodes(barcodes);
            return barcodes;
        }

        public void Empty()
        {
            dynCsp2.Invoke("ClearData");
        }

        public void SetDateTime(DateTime dateTime)
        {
            dynCsp2.Invoke("SetTime", dateTime);
        }

        public byte GetParameter(int parameter)
        {
            byte[] buffer = new byte[1];
            dynCsp2.Invoke("GetParam", parameter, buffer, buffer.Length);
            return buffer[0];
        }

        public void SetParameter(int parameter, byte value)
        {
            byte[] buffer = new byte[1];
            buffer[0] = value;
            dynCsp2.Invoke("SetParam", parameter, buffer, buffer.Length);
        }

        private static IEnumerable<int> GetCandidatePorts()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
            {
                if (key != null)
                {
                    // No need to look everywhere. Just in registered driver ports
                    string[] names = key.GetValueNames();
                    // Each value under SERIALCOMM holds a port name such as COM7; the digits after
                    // the COM prefix become the port number, here 7.
                    var candidates = names.Where(x => x.StartsWith("\\Device\\Optovcm")).Select(x => Convert.ToInt32(key.GetValue(x).ToString().Substring("COM".Length))).ToList();
                    if (candidates.Count > 0)
                        return candidates;
                }
            }
            // Without the key or a matching entry, every serial port on the machine is a
            // candidate, parsed the same way.
            return SerialPort.GetPortNames().Select(x => Convert.ToInt32(x.Substring("COM".Length)));
        }

        private void ReadAllBarCodes(Barcodes barcodes)
        {
            // ReadData's return value is taken as the packet count, and a negative one is an error;
            // packets are fetched by zero-based index, while SequenceNumber counts from 1.
            barcodes.Count = csp2.ReadData();
            if (barcodes.Count < 0)
            {
                throw new ClickerException("ReadData", barcodes.Count, new object[0]);
            }
            for (int i = 0; i < barcodes.Count; i++)
            {
                var packet = dynCsp2.Invoke<csp2.BarCodeDataPacket>("GetPacket", i);
                barcodes.Add(new Barcode
                    {
                        BarcodeType = packet.iId,
                        ScanDate = packet.dtTimestamp,
                        SequenceNumber = i + 1,
                        Value = packet.strBarData
                    });
            }
        }

        private void PopulateHeader(Barcodes barcodes)
        {
            barcodes.Version = DataVersion;
            barcodes.SerialNumber = GetDeviceId();
            barcodes.OperatingSystem = GetOperatingSystem();
            barcodes.UploadDate = GetClickerTime();
            barcodes.BatteryStatus = GetBatteryStatus();
        }

        private static string GetBatteryStatus()
        {
            return csp2.GetSystemStatus() != BatteryLowStatus ? BatteryHigh : BatteryLow;
        }

        private DateTime GetClickerTime()
        {
            return dynCsp2.Invoke<DateTime>("GetTime");
        }
        
        private string GetOperatingSystem()
        {
            var version = new StringBuilder(256);
            dynCsp2.Invoke("GetSwVersion", version, 256);
            return version.ToString();
        }

        private string GetDeviceId()
        {
            return dynCsp2.Invoke<string>("GetDeviceId");
        }

        /// <summary>
        /// Used while probing ports, where any failure, thrown or returned, just moves on to the
        /// next port.
        /// </summary>
        private static int Try(Func<int> func)
        {
            try
            {
                return func();
            }
            catch
            {
                return -1;
            }
        }
    }

    public class Barcodes
    {
        private readonly List<Barcode> items = new List<Barcode>();
        public string Version { get; set; }
        public string OperatingSystem { get; set; }
        public string SerialNumber { get; set; }
        public string BatteryStatus { get; set; }
        public DateTime UploadDate { get; set; }
        public int Count { get; set; }

        public void Add(Barcode barcode)
        {
            items.Add(barcode);
        }

        public string Serialize()
        {
            var builder = new StringBuilder();
            // Header order is format version, software version, serial number, H or L, upload time
            // as fourteen digits, then Count, and each barcode follows as its own group.
            builder.AppendFormat("DL;{0};{1};{2};{3};{4:yyyyMMddHHmmss};{5}",
                Version, OperatingSystem, SerialNumber, BatteryStatus, UploadDate, Count);
            foreach (var barcode in items)
            {
                builder.Append(";").Append(barcode.Serialize());
            }
            return builder.ToString();
        }
    }
    
    public class Barcode
    {
        public int SequenceNumber { get; set; }
        public DateTime ScanDate { get; set; }
        public int BarcodeType { get; set; }
        public string Value { get; set; }

        public string Serialize()
        {
            // The value's length precedes the value, so a reader can take exactly that many
            // characters even when the value itself contains a semicolon.
            return string.Format("BC;{0};{1:yyyyMMddHHmmss};{2};{3};{4}", SequenceNumber, ScanDate, BarcodeType, Value.Length, Value);
        }
    }
}
