/*
 * Runs as a child process for CommandLineTests, which pass its command-line arguments and compare
 * its printed output. FromComAutomationServer exposes the protected flag so Main can print it, and
 * the tests expect True only when -Embedding is the sole argument.
 */
using System;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;

namespace CommandLineHost
{
    /// <summary>Nothing provides it, so each launch reports an error.</summary>
    public interface IAbsent { }

    [MultiPortConsumer(typeof(IAbsent))]
    public class HostApp : VeosApplication
    {
        public bool FromComAutomationServer => this.LaunchedFromComAutomationServer;

        protected override void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName)
        {
            mainModule = 1;
            subModule = 1;
            moduleName = "CommandLineHost";
        }
    }

    public static class Program
    {
        /// <summary>Launches and terminates the application and prints LaunchedFromComAutomationServer.</summary>
        public static void Main()
        {
            var app = new HostApp();
            app.Launch();
            Console.WriteLine(app.FromComAutomationServer);
            app.Terminate();
        }
    }
}
