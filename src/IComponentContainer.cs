using torneTec.Veos.Components.ComponentFoundation.Base;

namespace torneTec.Veos.Components
{
    /// <summary>
    /// Describes a component container treating non-System <see cref="IComponent"/> implementations the same as it do
    /// treat <c>VEOS</c> system components.
    /// </summary>
    public interface IComponentContainer : IComponentFoundationrErrorHandler
    {
        /// <summary>
        /// Creates a new instance or retrieves an existing instance of a <see cref="IComponent"/> implementation of the type passed as an argument.
        /// </summary>
        /// <typeparam name="TComponentType">Specifies the type to create or to retrieve an existing instance from.</typeparam>
        /// <returns>A reference to an implementation instance of <typeparamref name="TComponentType"/>. Returns <see langword="null"/> otherwise.</returns>
        IComponent CreateOrGetExistingComponent<TComponentType>();

        /// <summary>
        /// Gets the existing instance of <typeparamref name="TComponentType"/> if exists.
        /// </summary>
        /// <typeparam name="TComponentType">Specifies the type to create or to retrieve an existing instance from.</typeparam>
        /// <returns>A reference to an implementation instance of <typeparamref name="TComponentType"/>. Returns <see langword="null"/> otherwise.</returns>
        IComponent GetExistingInstance<TComponentType>()
            where TComponentType : ComponentBase;

        /// <summary>
        /// Gets a provided component part.
        /// </summary>
        /// <typeparam name="TComponentInterface">The requested interface type.</typeparam>
        /// <returns>The requested interface implementation or <see langword="null"/>.</returns>
        TComponentInterface GetProvidedComponentPart<TComponentInterface>();

        /// <summary>
        /// Release all references to components.
        /// </summary>
        void ReleaseAll();
    }
}
