namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    /// Base class for holding parameters for a given component.
    /// </summary>
    public abstract class ComponentParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentParameters"/> class.
        /// </summary>
        public ComponentParameters()
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        ///   Setter function implementing the logics for settings a parameter to a specific or to it's default value.
        /// </summary>
        /// <typeparam name="TType">
        ///   Specifies the type of the first <paramref name="parameter" /> and the <paramref name="defaultValue" />. Must be
        ///   a reference type.
        /// </typeparam>
        /// <param name="parameter">A reference to the already created parameter to be set.</param>
        /// <param name="value">The intended value to assign to the <paramref name="parameter" />.</param>
        /// <param name="defaultValue">The value to assign to the <paramref name="parameter" /> instead of <see langword="null" />.</param>
        protected void SetValueOrDefault<TType>(ref TType parameter, TType value, TType defaultValue)
            where TType : class
        {
            // Assigning the same reference again is a no-op; a null value stores the default
            // instead, also while the parameter is still unset.
            if (parameter == null || !ReferenceEquals(parameter, value))
            {
                parameter = value ?? defaultValue;
            }
        }

        /// <summary>
        ///   Getter function implementing the logics for providing a parameter value or to guard the caller from
        ///   requesting an uninitialized parameter value.
        /// </summary>
        /// <typeparam name="TType">
        ///   Specifies the type of the first <paramref name="value" /> and the <paramref name="defaultValue" />.
        ///   Must be a reference type.
        /// </typeparam>
        /// <param name="value">The value to retrieve.</param>
        /// <param name="defaultValue">The value to return instead of <see langword="null" />.</param>
        /// <returns>
        ///   <paramref name="value" /> or <paramref name="defaultValue" />.
        /// </returns>
        protected TType GetValueOrDefault<TType>(TType value, TType defaultValue)
            where TType : class
        {
            return value ?? defaultValue;
        }
    }
}
