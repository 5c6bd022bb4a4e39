/*
 * Tests how the container handles the errors it collects: throwing them, writing them to a log
 * file in a folder set with SetupLogFilePath, dropping them, or forwarding them as messages.
 * Submitted captures what reaches the shared message forwarder during an action, and
 * SpecialServiceTests use it too. Each test instance gets its own temp log folder, so log contents
 * from one test do not leak into another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;
using torneTec.Veos.Components.ComponentFoundation.Messages;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;
using Xunit;

namespace ComponentFoundation.Tests
{
    public interface IMissing { }

    [MultiPortConsumer(typeof(IMissing))]
    public class MissingApp : GreeterApp
    {
    }

    [MultiPortConsumer(typeof(IMissing))]
    public class StrictMissingApp : StrictApp
    {
    }

    public class ErrorHandlingTests
    {
        private readonly string logFolder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>Runs the action and returns every message submitted to the forwarder meanwhile.</summary>
        internal static List<IVeosBaseMessage> Submitted(Action action)
        {
            var messages = new List<IVeosBaseMessage>();
            EventHandler<VeosBaseMessageEventArgs> handler = (sender, e) => messages.Add(e.Message);
            VeosMessageForwarder.Default.MessageSubmitted += handler;
            try
            {
                action();
            }
            finally
            {
                // Removing the handler in finally keeps a throwing action from leaving a
                // subscriber on the static forwarder, which would go on adding to this list during
                // later tests.
                VeosMessageForwarder.Default.MessageSubmitted -= handler;
            }

            return messages;
        }

        [Fact]
        public void AMissingConsumedInterfaceIsThrownAndLoggedUnderItsOwnName()
        {
            var app = new StrictMissingApp();
            // Set before Launch so the errors found during launch are written into this test's own
            // folder.
            app.Container.SetupLogFilePath(this.logFolder);

            var error = Assert.Throws<ComponentInstantiationErrorException>(() => app.Launch());

            // The exception carries the collected error texts, and the text for the missing
            // consumer names IMissing by its full type name.
            Assert.Contains(error.Errors, text => text.Contains(typeof(IMissing).FullName));
            Assert.Contains(typeof(IMissing).FullName, File.ReadAllText(app.Container.LogFilePath));
        }

        [Fact]
        public void ALaunchWithErrorsInWriteToLogModeSubmitsTheLogPath()
        {
            var app = new MissingApp();
            app.Container.SetupLogFilePath(this.logFolder);

            var messages = Submitted(app.Launch);

            // Without a throwing behavior the launch returns, and exactly one
            // StartupFailureMessage is expected, naming the log file inside the configured folder.
            var failure = Assert.Single(messages.FindAll(message => message is StartupFailureMessage));
            Assert.Contains(Path.Combine(this.logFolder, "VeosCore.ComponentFoundation.log"), failure.ToString());
            Assert.Contains(typeof(IMissing).FullName, File.ReadAllText(app.Container.LogFilePath));
        }

        [Fact]
        public void EvaluateErrorsDropsLogsOrForwardsTheReportedErrorsAsTheModeSays()
        {
            var container = new GreeterApp().Container;
            container.SetupLogFilePath(this.logFolder);

            container.ReportError("dropped error");
            // IgnoreErrors discards the reported error: HasErrors turns false and no log file is
            // created.
            container.EvaluateErrors(ComponentFoundationErrorHandlingBehavior.IgnoreErrors);
            Assert.False(container.HasErrors);
            Assert.False(File.Exists(container.LogFilePath));

            container.ReportException(new InvalidOperationException("logged error"));
            container.EvaluateErrors(ComponentFoundationErrorHandlingBehavior.WriteToLog);
            container.ReportError("second error");
            container.EvaluateErrors(ComponentFoundationErrorHandlingBehavior.WriteToLog);
            string log = File.ReadAllText(container.LogFilePath);
            Assert.Contains("InvalidOperationException:logged error", log);
            Assert.Contains("second error", log);
            // Each WriteToLog evaluation appends a block with its own header to the same file, so
            // two evaluations give two headers and keep both errors.
            Assert.Equal(2, log.Split("LOG FILE CREATED AT").Length - 1);

            container.ReportError("forwarded error");
            var messages = Submitted(() => container.EvaluateErrors(ComponentFoundationErrorHandlingBehavior.WriteToMessageBrowser));
            var forwarded = Assert.Single(messages);
            Assert.IsType<ComponentInstantiationFailedMessage>(forwarded);
            Assert.Contains("forwarded error", forwarded.ToString());
        }
    }
}
