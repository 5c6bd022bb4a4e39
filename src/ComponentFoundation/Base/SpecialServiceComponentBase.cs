using System.Linq;
using torneTec.Veos.Components.ComponentFoundation.Enums;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    ///   Base class for implementing components providing a VEOS system service.
    /// </summary>
    public abstract class SpecialServiceComponentBase : ComponentBase, ISpecialServiceComponent
    {
        /// <summary>
        ///   Gets the set of provided service types available from this instance of <see cref="ISpecialServiceComponent" />.
        /// </summary>
        public abstract SpecialComponentService[] Services { get; }

        /// <inheritdoc />
        public void InitializeSpecialService(SpecialComponentService service)
        {
            // Services this component does not list are silently ignored instead of reaching the
            // internal implementation.
            if (this.Services.Contains(service))
            {
                this.InitializeSpecialServiceInternal(service);
            }
        }

        /// <inheritdoc />
        public void StartSpecialService(SpecialComponentService service)
        {
            if (this.Services.Contains(service))
            {
                this.StartSpecialServiceInternal(service);
            }
        }

        /// <inheritdoc />
        public void FinalizeSpecialService(SpecialComponentService service)
        {
            if (this.Services.Contains(service))
            {
                this.FinalizeSpecialServiceInternal(service);
            }
        }

        /// <summary>
        ///   Initializes the underlying special service.
        /// </summary>
        /// <param name="service">Specifies the special service component to implement.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Indicates that the special service the caller is trying to request
        ///   is not supported by the current <see cref="ISpecialServiceComponent">ISpecialServiceComponent</see> implementation.
        /// </exception>
        protected abstract void InitializeSpecialServiceInternal(SpecialComponentService service);

        /// <summary>
        ///   Starts the underlying special service.
        /// </summary>
        /// <param name="service">Specifies the special service component to implement.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Indicates that the special service the caller is trying to request
        ///   is not supported by the current <see cref="ISpecialServiceComponent">ISpecialServiceComponent</see> implementation.
        /// </exception>
        protected abstract void StartSpecialServiceInternal(SpecialComponentService service);

        /// <summary>
        ///   Finalizes the underlying special service.
        /// </summary>
        /// <param name="service">Specifies the special service component to implement.</param>
        /// <exception cref="System.NotImplementedException">
        ///   Indicates that the special service the caller is trying to request
        ///   is not supported by the current <see cref="ISpecialServiceComponent">ISpecialServiceComponent</see> implementation.
        /// </exception>
        protected abstract void FinalizeSpecialServiceInternal(SpecialComponentService service);
    }
}
