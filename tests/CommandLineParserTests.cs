/*
 * xUnit tests of CommandLineParser.ParseCommandLine, which fills static properties from a link in
 * the app's own scheme. The parser's state is static and shared between tests. xUnit disposes each
 * test's instance after it runs, so Dispose resets every property these tests can set.
 */
using System;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class CommandLineParserTests : IDisposable
    {
        public void Dispose()
        {
            CommandLineParser.LaunchPoint = null;
            CommandLineParser.PrinterSerialNumber = null;
            CommandLineParser.SessionId = null;
            CommandLineParser.Source = null;
            CommandLineParser.Context = null;
            CommandLineParser.IsSilentMode = false;
            CommandLineParser.IsVerboseMode = false;
            CommandLineParser.IsStateDataEnabled = false;
        }

        [Fact]
        public void LinkSetsLaunchPointSerialNumberAndFlags()
        {
            // The scheme is matched whatever its case, TRUE and true both read as true, and the
            // serial number is upper-cased: cn12ab3cd4 becomes CN12AB3CD4.
            Assert.True(CommandLineParser.ParseCommandLine(new[] { "ObvoFen://run?LaunchPoint=1&SerialNumber=cn12ab3cd4&SilentMode=TRUE&VerboseMode=true" }));

            Assert.Equal("1", CommandLineParser.LaunchPoint);
            Assert.Equal("CN12AB3CD4", CommandLineParser.PrinterSerialNumber);
            Assert.True(CommandLineParser.IsSilentMode);
            Assert.True(CommandLineParser.IsVerboseMode);
            Assert.False(CommandLineParser.IsStateDataEnabled);
        }

        [Fact]
        public void RefusesLinkWithoutQueryStateDataWithoutItsValuesAndEmptyOrNoArguments()
        {
            Assert.False(CommandLineParser.ParseCommandLine(new[] { "obvofen://run" }));
            // EnableStateData needs SessionId, Source and Context all given. Leaving out Context
            // alone makes the parse fail, and adding it in the next link makes it pass.
            Assert.False(CommandLineParser.ParseCommandLine(new[] { "obvofen://run?LaunchPoint=1&EnableStateData=true&SessionId=42&Source=suite" }));
            Assert.True(CommandLineParser.ParseCommandLine(new[] { "obvofen://run?LaunchPoint=1&EnableStateData=true&SessionId=42&Source=suite&Context=home" }));
            // An empty argument after the program path and a command line with no arguments are
            // both refused.
            Assert.False(CommandLineParser.ParseCommandLine(new[] { "ObvoFen.exe", "" }));
            Assert.False(CommandLineParser.ParseCommandLine(new string[0]));
        }
    }
}
