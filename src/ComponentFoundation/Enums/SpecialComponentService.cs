namespace torneTec.Veos.Components.ComponentFoundation.Enums
{
    /// <summary>
    /// Enumerates the provided services to be used for integration of special services to the framework.
    /// </summary>
    public enum SpecialComponentService
    {
        /// <summary>
        /// Component is faced to register itself as an application environment provider.
        /// </summary>
        ApplicationEnvironmentProvider = 1,

        /// <summary>
        /// Component is faced to register itself as a message consumer hosted by the message handling module.
        /// </summary>
        MessageConsumer,
    }
}
