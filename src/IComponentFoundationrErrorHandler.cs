using System;
using torneTec.Veos.Components.ComponentFoundation.Enums;

namespace torneTec.Veos.Components
{
    /// <summary>
    ///   Specifies the functionality to be used for recording configuration errors occurring during
    ///   initialization of component instances.
    /// </summary>
    public interface IComponentFoundationrErrorHandler
    {
        /// <summary>
        ///   Specifies the path to the log file the errors are recorded to if enabled.
        /// </summary>
        string LogFilePath { get; }

        /// <summary>
        ///   Checks whether errors have been recorded and the startup process must be cancelled.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        ///   Checks the instance of <see cref="IComponentFoundationrErrorHandler">IComponentFoundationrErrorHandler</see> for encountered startup errors.
        /// </summary>
        /// <param name="errorHandling">Specifies how to proceed according to detected inconsistencies.</param>
        void EvaluateErrors(ComponentFoundationErrorHandlingBehavior errorHandling);

        /// <summary>
        ///   Adds a new error text to the internally managed list of evaluated errors to be reported.
        /// </summary>
        /// <param name="errorText">Specifies the text to be added to the list of detected startup errors.</param>
        void ReportError(string errorText);

        /// <summary>
        ///   Adds information about an exception that occurred during component initialization.
        /// </summary>
        /// <param name="exception">Information about an exception that occurred during component initialization.</param>
        void ReportException(Exception exception);

        /// <summary>
        /// Sets up the path for writing the log file to.
        /// </summary>
        /// <param name="targetDirectory">The directory.</param>
        void SetupLogFilePath(string targetDirectory);
    }
}
