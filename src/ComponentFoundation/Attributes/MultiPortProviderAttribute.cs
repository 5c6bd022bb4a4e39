using System;

namespace torneTec.Veos.Components.ComponentFoundation.Attributes
{
    /// <summary>
    /// Attribute signaling an multi connectable component that provides the specified interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class MultiPortProviderAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance of <see cref="MultiPortProviderAttribute"/>.
        /// </summary>
        /// <param name="providedInterface">Specifies the provided interface.</param>
        public MultiPortProviderAttribute(Type providedInterface)
        {
            // Rejected when the attribute is constructed, so a null interface is never stored.
            if (null == providedInterface)
            {
                // ReSharper disable once NotResolvedInText
                throw new ArgumentNullException("providedInterface");
            }

            // Only interface types may be provided; a class type throws ArgumentException.
            if (!providedInterface.IsInterface)
            {
                throw new ArgumentException("Provided interface is not an interface type");
            }

            this.ProvidedInterface = providedInterface;
        }

        /// <summary>
        /// Gets the type of the provided interface.
        /// </summary>
        public Type ProvidedInterface { get; private set; }
    }
}
