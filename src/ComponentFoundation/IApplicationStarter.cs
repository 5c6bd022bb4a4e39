using torneTec.Veos.Components.ComponentFoundation.Enums;

namespace torneTec.Veos.Components.ComponentFoundation
{
    /// <summary>
    /// Describes the behavior of a bootstrap component intended to initialize an instance of <see cref="IComponentContainer"/>.
    /// </summary>
    public interface IApplicationStarter : IComponentFoundationrErrorHandler
    {
        /// <summary>
        ///  Called when the framework should be started.
        /// </summary>
        /// <param name="application">The host application.</param>
        void Start(IApplication application);

        /// <summary>
        ///  Called when the framework should be finished.
        /// </summary>
        /// <param name="application">The host application.</param>
        void Stop(IApplication application);
    }
}
