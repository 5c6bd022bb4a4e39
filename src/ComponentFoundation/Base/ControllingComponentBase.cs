using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Internal.Components;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    ///   Serves as the base class to be used when creating a component being able to control other components.
    /// </summary>
    public abstract class ControllingComponentBase : SystemComponentBase
    {
        /// <summary>
        ///   Gets the error handling behavior that shall be used by default for validating a component configuration state.
        /// </summary>
        protected virtual ComponentFoundationErrorHandlingBehavior ComponentContainerControlBehavior
        {
            // Writing to the log is the default, so configuration errors do not stop the caller
            // unless a derived class overrides this.
            get => ComponentFoundationErrorHandlingBehavior.WriteToLog;
        }

        /// <summary>
        ///   Gets an instance of the specified <typeparamref name="TSystemComponent" /> from the underlying container implementation.
        /// </summary>
        /// <typeparam name="TSystemComponent">Specified the type of an interface the caller wants to retrieve an instance of.</typeparam>
        /// <returns>An instance implementing <typeparamref name="TSystemComponent" /> or <see langword="null" />.</returns>
        public TSystemComponent GetSystemComponentInstance<TSystemComponent>()
        {
            // Outside a ComponentContainer no system component is created or started; the part is
            // only looked up in the current container.
            if (this.Container is ComponentContainer container)
            {
                IComponent component = container.CreateOrGetExistingComponent<TSystemComponent>();
                if (!(component is SystemComponentBase systemComponent))
                {
                    // The error is evaluated immediately and so, in ThrowException mode, this
                    // throws instead of returning the default.
                    this.Container.ReportError("No implementation for " + typeof(TSystemComponent).FullName);
                    this.Container.EvaluateErrors(this.ComponentContainerControlBehavior);
                    return default;
                }

                // Starts the system component before asking the container for its provided part,
                // so the part returned has gone through start-up.
                container.StartSystemComponent(systemComponent, this.Application);
            }

            return this.Container.GetProvidedComponentPart<TSystemComponent>();
        }

        /// <summary>
        ///   Destroys any formerly retrieved instance of the specified <typeparamref name="TSystemComponent" /> signalizing that
        ///   the caller is no longer in need of the instance.
        /// </summary>
        /// <typeparam name="TSystemComponent">Specified the type of an interface the caller wants to retrieve an instance of.</typeparam>
        public void DestroySystemComponentInstance<TSystemComponent>()
        {
            if (this.Container is ComponentContainer container)
            {
                // Calls CreateOrGetExistingComponent, so asking to destroy a component never
                // requested before also creates it.
                IComponent component = container.CreateOrGetExistingComponent<TSystemComponent>();
                if (!(component is SystemComponentBase systemComponent))
                {
                    this.Container.ReportError("No implementation for " + typeof(TSystemComponent).FullName);
                    this.Container.EvaluateErrors(this.ComponentContainerControlBehavior);
                    return;
                }

                container.StopSystemComponent(systemComponent);
            }
        }
    }
}
