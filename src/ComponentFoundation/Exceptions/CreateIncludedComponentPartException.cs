using System;
using System.Runtime.Serialization;
using torneTec.Veos.Libraries.VeosCore.Exceptions;

namespace torneTec.Veos.Components.ComponentFoundation.Exceptions
{
    /// <summary> Exception to be used if an included component part could not be created. </summary>
    /// <seealso cref="Exception"/>
    [Serializable]
    public class CreateIncludedComponentPartException : VeosCoreException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateIncludedComponentPartException"/> class.
        /// </summary>
        public CreateIncludedComponentPartException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateIncludedComponentPartException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the current exception.</param>
        public CreateIncludedComponentPartException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateIncludedComponentPartException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the current exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public CreateIncludedComponentPartException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateIncludedComponentPartException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info" /> parameter is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="Exception.HResult" /> is zero (0).</exception>
        protected CreateIncludedComponentPartException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
