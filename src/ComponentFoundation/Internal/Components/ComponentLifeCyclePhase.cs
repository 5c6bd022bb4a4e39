namespace torneTec.Veos.Components.ComponentFoundation.Internal.Components
{
    /// <summary>
    /// Enumerates transitions involved when a component controlled by the ComponentContainer runs through the framework phases.
    /// </summary>
    internal enum ComponentLifeCyclePhase
    {
        /// <summary>
        /// Initial state when the component has been created and not yet initialized.
        /// </summary>
        Created,

        /// <summary>
        /// Component base initialization has been completed.
        /// </summary>
        Initialized,

        /// <summary>
        /// Component providers are connected.
        /// </summary>
        ProvidedConnected,

        /// <summary>
        /// Component requires are connected.
        /// </summary>
        RequiredConnected,

        /// <summary>
        /// Component's provided special services have been initialized.
        /// </summary>
        SpecialServicesInitialized,

        /// <summary>
        /// Component has been prepared for startup.
        /// </summary>
        StartupPrepared,

        /// <summary>
        /// Component is up.
        /// </summary>
        StartupCompleted,

        /// <summary>
        /// Component's provided special services have been started.
        /// </summary>
        SpecialServicesStarted,

        /// <summary>
        /// Shutdown of component and its provided services is starting.
        /// </summary>
        ShutdownRequested = 11,

        /// <summary>
        /// Component's provided special services have been finalized.
        /// </summary>
        SpecialServicesFinalized,

        /// <summary>
        /// Component is down.
        /// </summary>
        ShutDown,
    }
}
