namespace torneTec.Veos.Components.ComponentFoundation
{
    /// <summary>
    /// Provides information about the implementing container.
    /// </summary>
    public interface IApplicationInfo
    {
        /// <summary>
        /// Gets the main module number assigned to the running VEOS instance.
        /// </summary>
        byte MainModuleNumber { get; }

        /// <summary>
        /// Gets the submodule number assigned to the running VEOS instance.
        /// </summary>
        ushort SubModuleNumber { get; }

        /// <summary>
        /// Gets the name of the running VEOS instance.
        /// </summary>
        string ModuleName { get; }

        /// <summary>
        /// Gets the friendly name of the <b>real</b> application creator.
        /// </summary>
        string ApplicationVendor { get; }

        /// <summary>
        /// Gets the process name of the application process.
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// Gets the process identifier of the application process.
        /// </summary>
        int ProcessId { get; }
    }
}
