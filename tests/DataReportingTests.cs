/*
 * Checks that DataReporting's tracked events reach the sent report as typed, indexed properties.
 * The report is written to a temporary file named through OBVOFEN_REPORT_FILE and read back.
 */
using System;
using System.IO;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class DataReportingTests
    {
        [Fact]
        public void TracksReachTheSentReportWithTheirTypesAndIndexes()
        {
            string file = Path.GetTempFileName();
            try
            {
                Environment.SetEnvironmentVariable("OBVOFEN_REPORT_FILE", file);
                // The launch point comes out in the report as a3.
                CommandLineParser.LaunchPoint = "7";
                DataReporting reporting = new DataReporting();

                reporting.AddTracking(DataReportingTrack.NoPrinterDetected);
                // Tracking the same event twice counts it: the NoPrinterDetected slot reads 2.
                reporting.AddTracking(DataReportingTrack.NoPrinterDetected);
                reporting.AddTracking(DataReportingTrack.ProductNumber, "K7S37A");
                // A true flag sets the slot to 1 and also adds a b entry whose value is the
                // track's index.
                reporting.AddTracking(DataReportingTrack.WindowsUpdateStatusButton, true);

                // An empty string means the send reported no error.
                Assert.Equal("", reporting.SendReportData("ObvoFen"));
                string[] report = File.ReadAllLines(file);
                Assert.Contains("a0=ObvoFen", report);
                Assert.Contains("a3=7", report);
                Assert.Contains("p" + (int)DataReportingTrack.NoPrinterDetected + "=2", report);
                Assert.Contains("p" + (int)DataReportingTrack.ProductNumber + "=K7S37A", report);
                Assert.Contains("p" + (int)DataReportingTrack.WindowsUpdateStatusButton + "=1", report);
                Assert.Contains("b0=" + (int)DataReportingTrack.WindowsUpdateStatusButton, report);
                // Tracks never recorded still appear in the report, with 0.
                Assert.Contains("p" + (int)DataReportingTrack.RecheckButton + "=0", report);
            }
            finally
            {
                // The variable and the launch point are process-wide, so they are reset for the
                // tests that run later.
                Environment.SetEnvironmentVariable("OBVOFEN_REPORT_FILE", null);
                CommandLineParser.LaunchPoint = null;
                File.Delete(file);
            }
        }
    }
}
