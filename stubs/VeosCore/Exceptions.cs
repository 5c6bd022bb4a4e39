// Stand-in for the missing torneTec.Veos.Libraries.VeosCore library: only the members ComponentFoundation uses.
using System;
using System.Runtime.Serialization;

namespace torneTec.Veos.Libraries.VeosCore.Exceptions
{
    /// <summary>
    /// Base class of the exceptions raised by VEOS libraries.
    /// </summary>
    public class VeosCoreException : Exception
    {
        public VeosCoreException()
        {
        }

        public VeosCoreException(string message) : base(message)
        {
        }

        public VeosCoreException(string message, Exception innerException) : base(message, innerException)
        {
        }

#pragma warning disable SYSLIB0051 // the serialization constructor is kept for the derived exceptions
        protected VeosCoreException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
#pragma warning restore SYSLIB0051
    }
}
