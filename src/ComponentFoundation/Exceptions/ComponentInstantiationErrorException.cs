using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using torneTec.Veos.Libraries.VeosCore.Exceptions;

namespace torneTec.Veos.Components.ComponentFoundation.Exceptions
{
    /// <summary>
    ///   Exception class that signalizes an error during container startup.
    /// </summary>
    /// <remarks>
    /// Constructors of type <c>ComponentInstantiationErrorException</c> are used to create exceptions representing an error configuring the components managed by an <see cref="IComponentContainer"/> object.
    /// </remarks>
    /// <seealso cref="Exception"/>
    public sealed class ComponentInstantiationErrorException : VeosCoreException
    {
        /// <summary>
        ///   Creates a new instance of <see cref="ComponentInstantiationErrorException"/> describing a configuration
        ///   error that happens during startup.
        /// </summary>
        public ComponentInstantiationErrorException()
        {
        }

        /// <summary>
        ///   Creates a new instance of <see cref="ComponentInstantiationErrorException"/> based on the specified
        ///   error message.
        /// </summary>
        /// <param name="message">The message that describes the current exception.</param>
        public ComponentInstantiationErrorException(string message) : base(message)
        {
            // These constructors start Errors as an empty array so callers never see null; the
            // parameterless one leaves it null.
            this.Errors = Array.Empty<string>();
        }

        /// <summary>
        ///   Creates a new instance of <see cref="ComponentInstantiationErrorException"/> based on a specified
        ///   error message and inner configuration exception.
        /// </summary>
        /// <param name="message">The message that describes the current exception.</param>
        /// <param name="innerException">
        ///   The exception that is the cause of the current exception, or a null reference
        ///   (<c>Nothing</c> in Visual Basic) if no inner exception is specified.
        /// </param>
        public ComponentInstantiationErrorException(string message, Exception innerException) : base(
            message, innerException)
        {
            this.Errors = Array.Empty<string>();
        }

        /// <summary>
        ///   Creates a new instance of <see cref="ComponentInstantiationErrorException"/> based on a specified
        ///   error message and set of error messages.
        /// </summary>
        /// <param name="message">The message that describes the current exception.</param>
        /// <param name="errors">List of error messages to be shown.</param>
        public ComponentInstantiationErrorException(string message, IEnumerable<string> errors) : base(message)
        {
            // Copies the sequence, so later changes to the source collection do not affect the
            // exception.
            this.Errors = errors != null
                ? errors.ToArray()
                : Array.Empty<string>();
        }

        /// <summary>
        ///   Creates a new instance of <see cref="ComponentInstantiationErrorException"/> with serialized data.
        /// </summary>
        /// <param name="info">
        ///   The <see cref="SerializationInfo">SerializationInfo</see> object that holds the
        ///   serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        ///   The <see cref="StreamingContext">StreamingContext</see> object that contains contextual
        ///   information about the source or destination.
        /// </param>
        public ComponentInstantiationErrorException(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
            // Reads the "Errors" entry the serialized data must contain and substitutes an empty
            // array when the stored value is null.
            this.Errors = (string[]) info.GetValue("Errors", typeof(string[]))
                          ?? Array.Empty<string>();
        }

        /// <summary>
        ///   Stores the <see cref="Errors"/> beside the exception's own data, where the serialization
        ///   constructor reads them.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that receives the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext"/> of the destination.</param>
#pragma warning disable SYSLIB0051, CS0672 // the serialization constructor above reads what this writes
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Errors", this.Errors, typeof(string[]));
        }
#pragma warning restore SYSLIB0051, CS0672

        /// <summary>
        ///   Gets the variables containing the errors that were reported while creating the bunch of components to configure.
        /// </summary>
        public string[] Errors { get; private set; }
    }
}
