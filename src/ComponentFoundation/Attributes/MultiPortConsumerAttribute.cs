using System;

namespace torneTec.Veos.Components.ComponentFoundation.Attributes
{
    /// <summary>
    /// Attribute signaling an multi connectable component intended to consume the specified interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class MultiPortConsumerAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance of <see cref="MultiPortConsumerAttribute"/>.
        /// </summary>
        /// <param name="requestedInterface">Specifies the requested interface.</param>
        public MultiPortConsumerAttribute(Type requestedInterface)
        {
            // Rejected when the attribute is constructed, so a null interface is never stored.
            if (null == requestedInterface)
            {
                // ReSharper disable once NotResolvedInText
                throw new ArgumentNullException("requestedInterface");
            }

            // Only interface types are accepted; a class type throws ArgumentException.
            if (!requestedInterface.IsInterface)
            {
                throw new ArgumentException("Requested interface is not an interface type");
            }

            this.RequestedInterface = requestedInterface;
        }

        /// <summary>
        /// Gets the type of the requested interface.
        /// </summary>
        public Type RequestedInterface { get; private set; }
    }
}
