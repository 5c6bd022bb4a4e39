using torneTec.Veos.Components.ComponentFoundation.Enums;

namespace torneTec.Veos.Components.ComponentFoundation
{
    /// <summary>
    /// Describes a <see cref="ISpecialServiceComponent"/> that exposes special services to client code.
    /// </summary>
    public interface ISpecialServiceComponent : IComponent
    {
        /// <summary>
        /// Gets the set of provided service types.
        /// </summary>
        SpecialComponentService[] Services { get; }

        /// <summary>
        /// Notifies the the service object that it has to initialize the special service.
        /// </summary>
        /// <param name="service">Specifies the service the acting provider shall be asked for.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Consumer is requesting a service that the underlying component has not implemented.
        /// </exception>
        void InitializeSpecialService(SpecialComponentService service);

        /// <summary>
        /// Notifies the service object that it has to start the underlying special service.
        /// </summary>
        /// <param name="service">Specifies the service the acting provider shall be asked for.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Consumer is requesting a service that the underlying component has not implemented.
        /// </exception>
        void StartSpecialService(SpecialComponentService service);

        /// <summary>
        /// Notifies the service object that it has to finalize the underlying special service.
        /// </summary>
        /// <param name="service">Specifies the service the acting provider shall be asked for.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Consumer is requesting a service that the underlying component has not implemented.
        /// </exception>
        void FinalizeSpecialService(SpecialComponentService service);
    }
}
