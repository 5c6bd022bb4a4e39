namespace torneTec.Veos.Components.ComponentFoundation.Enums
{
    /// <summary>
    ///     Enumerates the modes of error handling when a configuration inconsistency of a
    ///     <see cref="ISpecialServiceComponent"/> occurs.
    /// </summary>
    public enum ComponentFoundationErrorHandlingBehavior : byte
    {
        /// <summary>
        /// Don't bother of configuration inconsistencies.
        /// </summary>
        IgnoreErrors,

        /// <summary>
        /// Write to file log.
        /// </summary>
        WriteToLog,

        /// <summary>
        /// Use accessible message center.
        /// </summary>
        WriteToMessageBrowser,

        /// <summary>
        /// Fire an exception immediately and don't continue if one or more errors show up.
        /// </summary>
        ThrowException
    }
}
