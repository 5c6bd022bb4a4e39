/*
 * Runs the CommandLineHost build as a child process through dotnet and checks what it prints and
 * what it leaves in its trace log. Each test instance gets a fresh temp folder that the child uses
 * as its configuration home.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ComponentFoundation.Tests
{
    public class CommandLineTests
    {
        private readonly string settingsFolder = Directory.CreateTempSubdirectory().FullName;

        private string TraceLog => Path.Combine(this.settingsFolder, "tornetec", "veos-5.0", "CommandLineHost.Trace.log");

        /// <summary>Runs the CommandLineHost program with the arguments and this test's settings folder; returns what it printed.</summary>
        private string RunHost(params string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CommandLineHost.dll"));
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }

            // On Unix, .NET places the user's application-data folder under XDG_CONFIG_HOME, which
            // puts the host's trace log into this test's folder, at the path TraceLog builds.
            start.Environment["XDG_CONFIG_HOME"] = this.settingsFolder;
            using Process host = Process.Start(start);
            // Reading all the output before WaitForExit keeps a full pipe from blocking the child.
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Equal(0, host.ExitCode);
            return output.Trim();
        }

        [Theory]
        [InlineData("True", "-Embedding")]
        [InlineData("False", "-Other")]
        [InlineData("False", "-Embedding", "-Other")]
        public void LaunchedFromComAutomationServerOnlyForEmbeddingAlone(string expected, params string[] arguments)
        {
            Assert.Equal(expected, this.RunHost(arguments));
        }

        [Fact]
        public void TraceSwitchLeavesTheReportedErrorInTheTraceLog()
        {
            this.RunHost();
            // Without --Trace the reported error must leave no trace log behind.
            Assert.False(File.Exists(this.TraceLog));

            this.RunHost("--Trace");

            Assert.Contains("Unknown component to fetch: CommandLineHost.IAbsent", File.ReadAllText(this.TraceLog));
        }
    }
}
