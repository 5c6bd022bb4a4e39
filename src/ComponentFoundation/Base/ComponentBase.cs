using System;
using System.Collections;
using System.Linq;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    ///   Use this class as the base-class for all VEOS Model Execution components.
    /// </summary>
    /// <remarks>
    ///   Use this class when developing components to be loaded via the VEOS Component Model. Each instance of the
    ///   VEOS Component Model, e.g. VEOS Model Execution holds a component container that will create instances of derivations
    ///   of this class.
    /// </remarks>
    public abstract class ComponentBase : IComponent
    {
        /// <summary>
        /// Holds every part created through CreateIncludedComponentPart, in creation order; lookups
        /// return the first match.
        /// </summary>
        private readonly IList includedComponentParts = new ArrayList();
        /// <summary>
        /// The first created part; only this one is removed again on shutdown.
        /// </summary>
        private object ownedComponentPart;

        /// <summary>
        /// Performs the configuration of the component's properties and create required parts.
        /// </summary>
        protected ComponentBase()
        {
            // Calls the abstract CreateParts from the base constructor, so derived fields and
            // constructor bodies have not run yet when parts are created.
            this.CreatePartsOnStart();
        }

        /// <summary>
        /// Gets or sets the container that owns the current instance.
        /// </summary>
        public IComponentContainer Container { get; internal set; }

        /// <summary>
        /// Gets the name of the component.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public virtual string Name
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Gets the application.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        public VeosApplication Application { get; internal set; }

        /// <inheritdoc />
        public void InitializeComponents()
        {
            // Parameters are set up before InitializeComponentsImpl so initialization can rely on
            // them.
            this.SetupParameters();
            this.InitializeComponentsImpl();
        }

        /// <inheritdoc />
        public void ConnectProvided()
        {
        }

        /// <inheritdoc />
        public void ConnectRequired()
        {
            this.ConnectRequiredInternal();
        }

        /// <inheritdoc />
        public void PrepareToStart()
        {
            this.PrepareToStartImpl();
        }

        /// <inheritdoc />
        public void StartupCompleted()
        {
            this.StartupCompletedImpl();
        }

        /// <inheritdoc />
        public bool ShutDownRequest()
        {
            return this.ShutDownRequestImpl();
        }

        /// <inheritdoc />
        public void StartShutDown()
        {
            this.StartShutDownImpl();
            // Only the first owned part is dropped; any further included parts stay in the list.
            this.includedComponentParts.Remove(this.ownedComponentPart);
            this.ownedComponentPart = null;
        }

        /// <summary>
        /// Retrieves the requested provided interface part implemented by this component.
        /// </summary>
        /// <typeparam name="TComponentPart">The requested component interface.</typeparam>
        /// <returns>
        /// The requested provided interface part of this component, or null if not implemented.
        /// </returns>
        public TComponentPart GetComponentPart<TComponentPart>()
            where TComponentPart : class
        {
            return this.GetComponentPart(typeof(TComponentPart)) as TComponentPart;
        }

        /// <summary>
        /// Matches the exact type first, then subclasses for class requests or implemented
        /// interfaces for interface requests; null entries are skipped and a null type returns
        /// null.
        /// </summary>
        internal object GetComponentPart(Type providedType)
        {
            if (null == providedType)
            {
                return null;
            }

            foreach (object obj in this.includedComponentParts)
            {
                if (obj != null)
                {
                    Type type = obj.GetType();

                    // look for exact implementation
                    if (type == providedType)
                    {
                        return obj;
                    }

                    // Interface requests never match through IsSubclassOf, so they are checked via
                    // GetInterfaces instead.
                    if (providedType.IsClass)
                    {
                        if (type.IsSubclassOf(providedType))
                        {
                            return obj;
                        }
                    }
                    else if (providedType.IsInterface)
                    {
                        // look for interface implementation
                        Type[] implementedInterfaces = type.GetInterfaces();
                        if (implementedInterfaces.Contains(providedType))
                        {
                            return obj;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new instance of <c>T</c>.
        /// </summary>
        /// <typeparam name="T">The type of the instance to create - must be a class.</typeparam>
        /// <returns>A instance of the type specified.</returns>
        protected T CreateIncludedComponentPart<T>() where T : new()
        {
            T obj;
            try
            {
                obj = new T();
            }
            catch (Exception ex)
            {
                // Wraps the failure with the component name and the site that threw; the original
                // exception stays as the inner exception.
                throw new CreateIncludedComponentPartException("CreateIncludedComponentPart of " + GetType().Name + Environment.NewLine + "Could not create part: " + ex.TargetSite.ReflectedType + Environment.NewLine + "Exception message: " + ex.Message, ex);
            }

            this.includedComponentParts.Add(obj);
            // Only the first successfully created part becomes the owned part.
            if (this.ownedComponentPart == null)
            {
                this.ownedComponentPart = obj;
            }

            return obj;
        }

        /// <summary>
        ///   Connects any required part of this component.
        /// </summary>
        protected abstract void ConnectRequiredInternal();

        /// <summary>
        ///   Creates the parts included by this component.
        /// </summary>
        protected abstract void CreateParts();

        /// <summary>
        ///   Called when it is time to setup the implementation parameters of this component
        /// </summary>
        protected virtual void SetupParameters()
        {
        }

        /// <summary>
        ///   Called when it is time to initialize the component at startup.
        /// </summary>
        /// <remarks>
        ///   Complex initialization (like creating VEOS data model descriptions) must be done here.
        /// </remarks>
        protected virtual void InitializeComponentsImpl()
        {
        }

        /// <summary>
        ///   Called when framework is ready to go and prepares to start.
        /// </summary>
        protected virtual void PrepareToStartImpl()
        {
        }

        /// <summary>
        ///   Called when framework is up and running
        /// </summary>
        protected virtual void StartupCompletedImpl()
        {
        }

        /// <summary>
        ///   Called when framework wants to shut down
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this component is ok with shutting down;
        ///   <c>false</c> if this component signals not to shut down (e.g. because of unsaved data)
        /// </returns>
        protected virtual bool ShutDownRequestImpl()
        {
            return true;
        }

        /// <summary>
        ///   Called when framework is shut down completely
        /// </summary>
        protected virtual void StartShutDownImpl()
        {
        }

        private void CreatePartsOnStart()
        {
            this.CreateParts();
        }
    }
}
