/*
 * Collects error texts reported during component startup and, on evaluation, ignores them, sends
 * them as a message, writes them to a log file, or writes them and then throws. Exceptions are
 * turned into text by recursively walking their inner, aggregated and loader exceptions, with
 * separator lines between the parts. The log directory is chosen on first use, from the
 * application's user settings directory or the temp path, unless SetupLogFilePath has set it
 * first. Every EvaluateErrors call empties the collected list afterwards, so each batch of errors
 * is handled once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;
using torneTec.Veos.Components.ComponentFoundation.Messages;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;

namespace torneTec.Veos.Components.ComponentFoundation.Internal.Components
{
    internal sealed class ComponentContainerErrorHandler : IComponentFoundationrErrorHandler
    {
        private readonly List<string> errors;
        /// <summary>
        /// Stays null until first read or until SetupLogFilePath sets it; reads and writes go
        /// through a lock on this instance.
        /// </summary>
        private string logFileDirectory;
        private readonly ApplicationProperties properties = ApplicationProperties.CreateNew();

        public ComponentContainerErrorHandler()
        {
            this.errors = new List<string>();
            this.logFileDirectory = null;
        }

        public string LogFilePath
        {
            get { return Path.Combine(this.LogFileDirectory, "VeosCore.ComponentFoundation.log"); }
        }

        public bool HasErrors
        {
            get { return this.errors.Any(); }
        }

        private string LogFileDirectory
        {
            get
            {
                lock (this)
                {
                    if (this.logFileDirectory == null)
                    {
                        // When properties is null, the system temp path is used instead.
                        this.logFileDirectory = this.properties?
                            .AssumedUserSettingsDirectory
                            .FullPath ?? Path.GetTempPath();
                    }

                    return this.logFileDirectory;
                }
            }
        }

        public void ReportError(string errorText)
        {
            // Blank or whitespace-only texts are dropped, so ReportException(null) adds nothing,
            // because UnwindException returns an empty string for null.
            if (string.IsNullOrWhiteSpace(errorText))
            {
                return;
            }

            this.errors.Add(errorText);
        }

        public void ReportException(Exception exception)
        {
            this.ReportError(UnwindException(exception));
        }

        public void EvaluateErrors(ComponentFoundationErrorHandlingBehavior errorHandling)
        {
            // The finally block clears the list on every path, including IgnoreErrors and the
            // thrown exception, so errors are not evaluated again by a later call.
            try
            {
                if (this.HasErrors)
                {
                    switch (errorHandling)
                    {
                        case ComponentFoundationErrorHandlingBehavior.IgnoreErrors:
                            break;

                        case ComponentFoundationErrorHandlingBehavior.WriteToMessageBrowser:
                            VeosMessageForwarder.Default.Submit(new ComponentInstantiationFailedMessage(this.GetErrorMessages()));
                            break;

                        // The log is written before throwing. errors.ToArray() runs before the
                        // finally block's Clear, so the exception keeps its own copy of the
                        // messages.
                        case ComponentFoundationErrorHandlingBehavior.ThrowException:
                            this.WriteErrorsToLog();
                            throw new ComponentInstantiationErrorException("Error while creating components", this.errors.ToArray());

                        case ComponentFoundationErrorHandlingBehavior.WriteToLog:
                            this.WriteErrorsToLog();
                            break;
                    }
                }
            }
            finally
            {
                this.Clear();
            }
        }

        /// <summary>
        /// A null or blank directory leaves the current or default directory in place.
        /// </summary>
        public void SetupLogFilePath(string targetDirectory)
        {
            if (string.IsNullOrWhiteSpace(targetDirectory))
            {
                return;
            }

            lock (this)
            {
                this.logFileDirectory = targetDirectory;
            }
        }

        /// <summary>
        /// Recursion ends at the innermost exception, where the null InnerException yields an empty
        /// string. For example, an outer exception with one inner exception gives the outer's '='
        /// line, type, message and stack, then the inner's complete '='-bracketed block, then the
        /// outer's closing '=' line.
        /// </summary>
        private static string UnwindException(Exception exception)
        {
            if (exception != null)
            {
                StringBuilder buffer = new StringBuilder();
                buffer.Append('=', 80).AppendLine();
                buffer.Append(exception.GetType().FullName).Append(':').AppendLine(exception.Message);
                if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                {
                    buffer.Append('-', 80).AppendLine();
                    buffer.AppendLine(exception.StackTrace);
                }

                HandleSpecificExceptions(exception, buffer);
                buffer.AppendLine(UnwindException(exception.InnerException));
                buffer.Append('=', 80).AppendLine();
                return buffer.ToString();
            }

            return string.Empty;
        }

        private static void HandleSpecificExceptions(Exception exception, StringBuilder buffer)
        {
            if (exception is AggregateException aggregateException)
            {
                buffer.Append('-', 80).AppendLine();
                buffer.AppendLine("Aggregated exception contains following errors: ");
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    buffer.AppendLine(new string('-', 80));
                    buffer.AppendLine(UnwindException(innerException));
                }
            }

            if (exception is FileLoadException fileLoadException)
            {
                buffer.Append('-', 80).AppendLine();
                buffer.AppendFormat("File {0} could not be loaded due to: ", fileLoadException.FileName).AppendLine();
                buffer.AppendLine();
                buffer.AppendLine(fileLoadException.FusionLog);
            }

            if (exception is System.Reflection.ReflectionTypeLoadException typeLoadException)
            {
                buffer.Append('-', 80).AppendLine();
                buffer.AppendLine("Types could not be bound due to: ");
                buffer.AppendLine();
                // Null entries in LoaderExceptions produce only an empty line, because
                // UnwindException returns an empty string for null.
                foreach (Exception ex in typeLoadException.LoaderExceptions)
                {
                    buffer.AppendLine(new string('-', 80));
                    buffer.AppendLine(UnwindException(ex));
                }
            }
        }

        private void Clear()
        {
            this.errors.Clear();
        }

        private string GetErrorMessages()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (string error in this.errors)
            {
                // Each error is trimmed and written on its own line, so the multi-line blocks
                // built from exceptions lose their leading and trailing line breaks.
                buffer.AppendLine(error.Trim());
            }

            return buffer.ToString();
        }

        private string GetApplicationErrorsHeader()
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append('=', 80).AppendLine();
            buffer.AppendFormat(
                CultureInfo.InvariantCulture,
                "LOG FILE CREATED AT {0:HH:mm:ss (yyyy MM dd)} for process {1} using PID {2}", DateTime.Now,
                this.properties?.ProcessName ?? "Unknown", this.properties?.ProcessId ?? 0).AppendLine();

            return buffer.ToString();
        }

        private void WriteErrorsToLog()
        {
            string errorMessages = this.GetErrorMessages();
            // The messages go to the trace output first, so they are still recorded when writing
            // the file fails.
            Trace.WriteLine(errorMessages);
            try
            {
                if (!Directory.Exists(this.LogFileDirectory))
                {
                    Directory.CreateDirectory(this.LogFileDirectory);
                }

                // The header and the messages are appended, so each evaluation adds a new section
                // to any existing log file.
                File.AppendAllText(this.LogFilePath, this.GetApplicationErrorsHeader());
                File.AppendAllText(this.LogFilePath, errorMessages);
            }
            catch (Exception ex)
            {
                // File errors are traced rather than rethrown, so with ThrowException the caller
                // still receives the ComponentInstantiationErrorException and not an IO exception.
                Trace.WriteLine(UnwindException(ex));
            }
        }
    }
}
