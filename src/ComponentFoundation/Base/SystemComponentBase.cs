using torneTec.Veos.Components.ComponentFoundation.Internal.Components;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    ///   Serves as the base class to be used when creating a component being able to control other components.
    /// </summary>
    /// <remarks>
    ///   Every class derived from <see cref="SystemComponentBase"/> automatically will get a managing container
    ///   assigned. Therefore it is possible to control components like <see cref="VeosApplication"/> or
    ///   <see cref="SpecialServiceComponentBase"/>. Or more to the point - instances of classes derived from this
    ///   class are capable of controlling the behavior of the underlying component container.
    /// </remarks>
    public abstract class SystemComponentBase : ComponentBase
    {
        /// <summary>
        /// Shared lock object for all system components.
        /// </summary>
        private static readonly object Syncroot = new object();

        /// <summary>
        ///   Creates a new instance of a class derived from <see cref="SystemComponentBase"/> being able to be used
        ///   as a system component.
        /// </summary>
        protected SystemComponentBase()
        {
            // Every system component gets its own container and is registered in it as an already
            // created instance.
            var innerContainer = new ComponentContainer();
            innerContainer.RegisterCreatedInstance(this);

            this.Container = innerContainer;
        }
    }
}
