namespace torneTec.Veos.Components.ComponentFoundation
{
    /// <summary>
    ///   Indicates that implementing class can have one or more instances
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        ///   Gets the container. That is the one that controls this application.
        /// </summary>
        IComponentContainer Container { get; }

        /// <summary>
        ///   Retrieves the information about this application instance.
        /// </summary>
        /// <returns>A reference to an instance of interface <see cref="IApplicationInfo">IApplicationInfo</see>.</returns>
        IApplicationInfo GetApplicationInfo();
    }
}
