/*
 * Tests of ClickerDevice, used as an IClicker, against the stand-in scanner of stubs/Opticon. The
 * stand-in's ports are registered in a Mono registry folder of the tests' own. The stand-in is one
 * static device, so these tests stay in one class, which xunit runs one test at a time.
 */
using System;
using System.IO;
using Jaltedex.Clicker;
using Microsoft.Win32;
using Xunit;

namespace Jaltedex.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so the constructor below runs before every test and the
    /// clicker field is a new ClickerDevice each time.
    /// </summary>
    public class ClickerTests
    {
        /// <summary>
        /// The random name gives each run its own folder for the registry and the scans file, so
        /// runs do not share ports or scans.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IClicker clicker = new ClickerDevice();

        static ClickerTests()
        {
            // This is set before the first Registry access so that the keys written below go into
            // this folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            // Ports 3 and 7 are registered here; the tests expect both to answer and port 9, which
            // is not registered, to fail.
            using (var key = Registry.LocalMachine.CreateSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
            {
                key.SetValue("\\Device\\Optovcm0", "COM3");
                key.SetValue("\\Device\\Optovcm1", "COM7");
            }
            string scans = Path.Combine(Folder, "scans.txt");
            File.WriteAllLines(scans, new[] { "1;20261201093000;4006381333931", "3;20261201093105;LOT;42" });
            Environment.SetEnvironmentVariable("CSP2_SCANS", scans);
        }

        public ClickerTests()
        {
            // Each test starts on port 7 with status and read error unset. Init reads these
            // variables on every Open, so one test's settings do not reach the next.
            Environment.SetEnvironmentVariable("CSP2_PORT", "7");
            Environment.SetEnvironmentVariable("CSP2_STATUS", null);
            Environment.SetEnvironmentVariable("CSP2_READ_ERROR", null);
        }

        [Fact]
        public void OpenFindsTheScannerOnWhicheverRegisteredPortAnswers()
        {
            foreach (string port in new[] { "3", "7" })
            {
                Environment.SetEnvironmentVariable("CSP2_PORT", port);
                Assert.True(clicker.Open());
                // The clicker is closed before the next port is tried.
                clicker.Close();
            }
            Environment.SetEnvironmentVariable("CSP2_PORT", "9");
            Assert.False(clicker.Open());
        }

        [Fact]
        public void ReadBarcodesGivesTheHeaderAndEveryScan()
        {
            Assert.True(clicker.Open());
            Barcodes barcodes = clicker.ReadBarcodes();

            // After the header, each scan is BC, its position in the read (1, 2), its timestamp,
            // its type (1, 3), its text length (13, 6) and its text. UploadDate is taken from the
            // result because it depends on the clock.
            Assert.Equal(
                "DL;V04;1.0.0.0;STANDIN0001;H;" + barcodes.UploadDate.ToString("yyyyMMddHHmmss") + ";2" +
                ";BC;1;20261201093000;1;13;4006381333931;BC;2;20261201093105;3;6;LOT;42",
                barcodes.Serialize());
        }

        [Fact]
        public void EmptyLeavesNoScans()
        {
            Assert.True(clicker.Open());
            clicker.Empty();
            Assert.EndsWith(";0", clicker.ReadBarcodes().Serialize());
        }

        [Fact]
        public void SetDateTimeSetsTheUploadTimeOfALaterRead()
        {
            Assert.True(clicker.Open());
            var time = new DateTime(2026, 1, 2, 3, 4, 5);
            clicker.SetDateTime(time);
            Assert.InRange(clicker.ReadBarcodes().UploadDate, time, time.AddMinutes(1));
        }

        [Fact]
        public void SetParameterThenGetParameterGivesTheByteBack()
        {
            Assert.True(clicker.Open());
            clicker.SetParameter(5, 200);
            Assert.Equal(200, clicker.GetParameter(5));
        }

        [Fact]
        public void CloseLetsThePortGo()
        {
            Assert.True(clicker.Open());
            clicker.Close();
            // Once closed, the device refuses further calls with a ClickerException.
            Assert.Throws<ClickerException>(() => clicker.Empty());
        }

        [Fact]
        public void FailingCallNamesMethodArgumentsAndResult()
        {
            Assert.True(clicker.Open());
            var error = Assert.Throws<ClickerException>(() => clicker.GetParameter(99));
            // Parameter 99 was never set, so GetParam returns -1. The byte array appears in the
            // message by its type name, with length 1.
            Assert.Equal("Error executing method GetParam with arguments 99, System.Byte[], 1. Result: -1", error.Message);
        }

        [Fact]
        public void ExceptionInsideACallCarriesItsMessage()
        {
            // Throwing is the target type here, so the exception from Fail ends up wrapped in the
            // ClickerException message.
            var error = Assert.Throws<ClickerException>(() => new DynamicAccess(typeof(Throwing)).Invoke("Fail", 4));
            Assert.Equal("Error executing method Fail with arguments 4. Exception: broken 4", error.Message);
        }

        [Fact]
        public void ReadBarcodesGivesTheBatteryOrThrowsADeviceFault()
        {
            // Status 22 maps to battery L. Each later Open picks up the new settings without a
            // Close in between, because Init overwrites the open port.
            Environment.SetEnvironmentVariable("CSP2_STATUS", "22");
            Assert.True(clicker.Open());
            Assert.Equal("L", clicker.ReadBarcodes().BatteryStatus);

            Environment.SetEnvironmentVariable("CSP2_STATUS", "-5");
            Assert.True(clicker.Open());
            var error = Assert.Throws<ClickerException>(() => clicker.ReadBarcodes());
            Assert.Equal(-5, error.Result);

            Environment.SetEnvironmentVariable("CSP2_STATUS", null);
            Environment.SetEnvironmentVariable("CSP2_READ_ERROR", "-3");
            Assert.True(clicker.Open());
            error = Assert.Throws<ClickerException>(() => clicker.ReadBarcodes());
            Assert.Equal(-3, error.Result);
        }

        /// <summary>
        /// This is a static target for DynamicAccess whose method always throws.
        /// </summary>
        public static class Throwing
        {
            public static int Fail(int value)
            {
                throw new InvalidOperationException("broken " + value);
            }
        }
    }
}
