/*
 * Checks that WindowsUpdateCheck.HasPendingUpdates, given a file named by an environment variable,
 * returns true for listed lines, false for an empty file and null when the variable is unset.
 */
using System;
using System.IO;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class WindowsUpdateCheckTests
    {
        [Fact]
        public void PendingUpdatesGiveTrueNoneFalseAndNoServiceNull()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "Security update for Windows", "Printer driver update" });
                Environment.SetEnvironmentVariable("OBVOFEN_PENDING_UPDATES_FILE", file);
                Assert.True(WindowsUpdateCheck.HasPendingUpdates());

                // The variable still points here, so only the file's contents differ from the
                // first case.
                File.WriteAllText(file, "");
                Assert.False(WindowsUpdateCheck.HasPendingUpdates());

                Environment.SetEnvironmentVariable("OBVOFEN_PENDING_UPDATES_FILE", null);
                Assert.Null(WindowsUpdateCheck.HasPendingUpdates());
            }
            finally
            {
                // Cleared again so a failed assertion doesn't leave the process-wide variable set
                // for later tests.
                Environment.SetEnvironmentVariable("OBVOFEN_PENDING_UPDATES_FILE", null);
                File.Delete(file);
            }
        }
    }
}
