using System;
using torneTec.Veos.Components.ComponentFoundation.Base;

namespace torneTec.Veos.Components.ComponentFoundation.Attributes
{
    /// <summary>
    ///   Specifies the underlying <see langword="class"/> implementation to be treated
    ///   as the primary entry point when locating an implementation of an <see cref="IComponent">IComponent</see>
    ///   interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class ComponentSeekerEntryPointAttribute : Attribute
    {
        /// <summary>
        ///   Initializes an instance of <see cref="ComponentSeekerEntryPointAttribute">ComponentSeekerEntryPointAttribute</see>
        /// </summary>
        /// <param name="entryPointType">A reference to a type with a primary role.</param>
        public ComponentSeekerEntryPointAttribute(Type entryPointType)
        {
            // An unsuitable type yields an empty name, not an exception.
            this.EntryPointTypeName = string.Empty;

            // Only concrete types derived from ComponentBase are accepted as entry points.
            if (null != entryPointType
                && !entryPointType.IsAbstract
                && entryPointType.IsSubclassOf(typeof(ComponentBase)))
            {
                this.EntryPointTypeName = entryPointType.FullName;
            }
        }

        /// <summary>
        ///   Gets the full name of the assigned entry point type.
        /// </summary>
        internal string EntryPointTypeName { get; }
    }
}
