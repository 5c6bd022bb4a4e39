namespace torneTec.Veos.Components
{
    /// <summary>
    ///     Describes a non-System component to be treated for the kind interacting with VEOS.
    /// </summary>
    public interface IComponent
    {
        /// <summary>
        ///     Gets the container. That is the one that controls this component.
        /// </summary>
        IComponentContainer Container { get; }

        /// <summary>
        ///     Returns the friendly name of this component.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        string Name { get; }

        /// <summary>
        ///     Creates the components.
        ///     Used to create the instances of <see cref="IComponent">IComponent</see>.
        /// </summary>
        void InitializeComponents();

        /// <summary>
        ///     Connect all provided components. That is, if a component is responsible of providing an interface being consumer by
        ///     another.
        /// </summary>
        void ConnectProvided();

        /// <summary>
        ///     Connects all required components (so called owned parts).
        /// </summary>
        void ConnectRequired();

        /// <summary>
        ///     Called before the components get the message that VEOS starts up.
        ///     Use this method if you have to start any kind of threads etc.
        /// </summary>
        void PrepareToStart();

        /// <summary>
        ///     Ultimately called when the VEOS event infrastructure has successfully started. Complete your startup procedure here.
        /// </summary>
        /// <remarks>
        ///     This call commences to every installed component.
        /// </remarks>
        void StartupCompleted();

        /// <summary>
        ///     Called when the VEOS event infrastructure is about to be shut down. Shutdown of the entire application can be
        ///     stopped by rejecting this method call.
        /// </summary>
        /// <returns>
        ///     True  if this service agrees to shutdown.
        ///     False if this service wants to delay or cancel VEOS shutdown.
        /// </returns>
        bool ShutDownRequest();

        /// <summary>
        ///     Called when the VEOS event infrastructure is shutting down. If your service needs to synchronize itself before
        ///     dying, you can do this in the implementation of this method.
        /// </summary>
        void StartShutDown();
    }
}
