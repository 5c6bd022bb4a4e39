using System;
using torneTec.Veos.Components.ComponentFoundation.Internal.Components;

namespace torneTec.Veos.Components.ComponentFoundation.Exceptions
{
    /// <summary> Exception to be used if a component denies a requested life cycle transition. </summary>
    /// <seealso cref="Exception"/>
    public class ComponentTransitionRequestFailureException : Veos.Libraries.VeosCore.Exceptions.VeosCoreException
    {
        /// <summary>
        /// Internal so only the framework raises it; the message names the refused phase by its
        /// enum name, for example "StartupCompleted".
        /// </summary>
        internal ComponentTransitionRequestFailureException(string componentName, ComponentLifeCyclePhase requestedPhase)
            : base($"Transition request to state {Enum.GetName(requestedPhase.GetType(), requestedPhase)} denied by {componentName}")
        {
        }
    }
}
