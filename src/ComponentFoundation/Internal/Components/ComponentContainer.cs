/*
 * Discovers component implementations from attributes on types in assemblies next to its own,
 * creates one instance per implementing type on demand, and moves each instance and the components
 * it consumes through an ordered life cycle from creation to shutdown. Public requests first run a
 * one-time AppDomain scan, then load a companion assembly for the requested type, then resolve an
 * interface to its implementing type and walk the dependency tree, tracking every new instance in
 * the Created phase. Starting and stopping go through EnsureLifeCyclePhase, which queues
 * per-component phase markers and runs them against the shared static transition table. While a
 * tree without a message-consumer service moves, messages sent through the default forwarder are
 * buffered and replayed afterwards. Most failures are reported to the inner error handler rather
 * than thrown, so callers get null, default or false.
 */
namespace torneTec.Veos.Components.ComponentFoundation.Internal.Components
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using torneTec.Veos.Components.ComponentFoundation.Attributes;
    using torneTec.Veos.Components.ComponentFoundation.Base;
    using torneTec.Veos.Components.ComponentFoundation.Enums;
    using torneTec.Veos.Components.ComponentFoundation.Exceptions;
    using torneTec.Veos.Components.ComponentFoundation.Messages;
    using torneTec.Veos.Libraries.VeosCore.Exceptions;
    using torneTec.Veos.Libraries.VeosCore.FileSystem;
    using torneTec.Veos.Libraries.VeosCore.MessageHandling;

    /// <summary>
    /// Serves as component container, error handler and application starter at once; the
    /// error-handling members only forward to the inner handler held in errorHandler.
    /// </summary>
    internal sealed class ComponentContainer : IComponentContainer, IComponentFoundationrErrorHandler, IApplicationStarter
    {
        /// <summary>
        /// The synchronization object for the life cycle operations.
        /// </summary>
        private static readonly object InstanceSyncroot = new object();

        /// <summary>
        /// Maps each phase to the action that moves a component into it; a false return or an
        /// exception counts as a failed transition. InitializeLifeCycleStateManagement fills it
        /// lazily with eleven entries.
        /// </summary>
        private static readonly Dictionary<ComponentLifeCyclePhase, Func<ComponentBase, bool>> LifecycleTransitions
            = new Dictionary<ComponentLifeCyclePhase, Func<ComponentBase, bool>>();

        /// <summary>
        /// Number of values in the phase enum; the transition table is rebuilt whenever its entry
        /// count differs from this.
        /// </summary>
        private static readonly int AvailableLifeCycleStates = Enum.GetValues(typeof(ComponentLifeCyclePhase)).Length;

        /// <summary>
        /// Every instance this container tracks, with the phase it last reached. Entries start in
        /// Created and are removed once ShutDown is reached, so a shut-down instance is no longer
        /// found by GetExistingInstance and a later request builds a new one.
        /// </summary>
        private readonly IDictionary<ComponentBase, ComponentLifeCyclePhase> instantiatedComponentLifeCycles;

        /// <summary>
        /// Maps a provided interface to the type implementing it, filled from MultiPortProvider
        /// attributes; when two types provide the same interface, the one imported last wins.
        /// </summary>
        private readonly IDictionary<Type, Type> registeredComponents;

        /// <summary>
        /// Maps a component type to the interfaces it consumes, filled from MultiPortConsumer
        /// attributes; GetComponentTree follows these edges to find dependencies.
        /// </summary>
        private readonly IDictionary<Type, IList<Type>> componentConsumerMatrix;

        /// <summary>
        /// Receives every error and exception; the public error-handling members of this class
        /// forward here.
        /// </summary>
        private readonly IComponentFoundationrErrorHandler errorHandler = new ComponentContainerErrorHandler();

        /// <summary>
        /// Messages captured from the default forwarder while the message client is attached.
        /// SubmitBufferedMessages replays them, and each life-cycle request clears them when it
        /// begins.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<IVeosBaseMessage, VeosMessageType>> bufferedMessages =
            new ConcurrentQueue<Tuple<IVeosBaseMessage, VeosMessageType>>();

        private readonly StringBuilder errorHandlerBuffer;

        /// <summary>
        /// False until the first request scans the AppDomain; see Initialize.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Creates empty registries only; no scanning happens until the first call that runs
        /// Initialize.
        /// </summary>
        internal ComponentContainer()
        {
            this.registeredComponents = new Dictionary<Type, Type>();
            this.componentConsumerMatrix = new Dictionary<Type, IList<Type>>();
            this.instantiatedComponentLifeCycles =
                new Dictionary<ComponentBase, ComponentLifeCyclePhase>();
            this.isInitialized = false;
            this.errorHandlerBuffer = new StringBuilder();
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.LogFilePath" />
        public string LogFilePath
        {
            // Read from the inner handler, so errors reported through any path of this container
            // are reflected here.
            get { return this.errorHandler.LogFilePath; }
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.HasErrors" />
        public bool HasErrors
        {
            get { return this.errorHandler.HasErrors; }
        }

        /// <inheritdoc cref="IApplicationStarter.Start" />
        public void Start(IApplication application)
        {
            // Any argument that is not a VeosApplication becomes null here, and
            // StartSystemComponent then does nothing. The application object is both the system
            // component being started and the application attached to its tree.
            VeosApplication castApplication = application as VeosApplication;
            this.StartSystemComponent(castApplication, castApplication);
        }

        /// <inheritdoc cref="IApplicationStarter.Stop" />
        public void Stop(IApplication application)
        {
            // As in Start, an argument that is not a VeosApplication becomes null and nothing is
            // stopped.
            VeosApplication castApplication = application as VeosApplication;
            this.StopSystemComponent(castApplication);
        }

        /// <summary>
        /// Returns the single tracked instance for the type implementing interface TComponentType,
        /// creating it and its consumed components if needed. The companion assembly import runs
        /// before the interface check.
        /// </summary>
        public IComponent CreateOrGetExistingComponent<TComponentType>()
        {
            this.Initialize();
            this.ImportComponentImplementation(typeof(TComponentType));
            Type type = typeof(TComponentType);
            if (!type.IsInterface)
            {
                throw new ArgumentException("The given type " + type.FullName + " is not an interface.");
            }

            IComponent result = this.CreateOrGetExistingComponent(type, out _);
            // Null means no provider is registered for the interface or the instance could not be
            // built; in the latter case the cause has already been reported to the error handler.
            if (result == null)
            {
                string errorMessage = "An implementation for " + type.FullName
                                                               + " was not found in the current Application Domain.";
                throw new ComponentInstantiationErrorException(errorMessage, new InvalidOperationException(errorMessage));
            }

            return result;
        }

        ///<inheritdoc cref="IComponentContainer.GetExistingInstance<TComponentType>()"/>
        public IComponent GetExistingInstance<TComponentType>()
            where TComponentType : ComponentBase
        {
            this.Initialize();
            this.ImportComponentImplementation(typeof(TComponentType));
            // Matches by exact runtime type, so an instance of a subclass of TComponentType is not
            // returned; nothing is created, and null comes back when no tracked instance matches.
            return this.GetExistingInstance(typeof(TComponentType));
        }

        /// <summary>
        /// Resolves the component implementing TComponentInterface and asks it for the part object
        /// standing for that interface. Every failure path returns default(TComponentInterface),
        /// which is null for reference types, with the cause reported rather than thrown.
        /// </summary>
        public TComponentInterface GetProvidedComponentPart<TComponentInterface>()
        {
            this.Initialize();
            this.ImportComponentImplementation(typeof(TComponentInterface));
            IComponent component;
            try
            {
                component = this.CreateOrGetExistingComponent<TComponentInterface>();
            }
            catch (Exception ex)
            {
                // Instantiation failures are announced on the default forwarder, combining message
                // and stack trace, in addition to being reported to the error handler.
                VeosMessageForwarder.Default.Submit(
                    new ComponentInstantiationFailedMessage(string.Format("{0} ({1})", ex.Message, ex.StackTrace)));
                this.errorHandler.ReportException(ex);
                return default(TComponentInterface);
            }

            if (component is ComponentBase componentBase)
            {
                // The component decides which object stands for the requested interface; a part of
                // another type falls through to the error below.
                object part = componentBase.GetComponentPart(typeof(TComponentInterface));
                if (part is TComponentInterface providedPart)
                {
                    return providedPart;
                }
            }

            // Reached both when the component is not a ComponentBase and when it returns no part
            // of the requested type.
            this.errorHandler.ReportError(string.Format(
                "Could not find implementation type for type {0}",
                typeof(TComponentInterface).FullName));
            return default(TComponentInterface);
        }

        ///<inheritdoc cref="IComponentContainer.ReleaseAll()"/>
        public void ReleaseAll()
        {
            // Takes a snapshot of the keys, because shutting down removes dictionary entries while
            // the loop runs. A component already removed as part of an earlier component's tree
            // makes EnsureLifeCyclePhase return false and is skipped.
            foreach (ComponentBase componentBase in this.instantiatedComponentLifeCycles.Keys.ToArray())
            {
                this.EnsureLifeCyclePhase(componentBase, null, ComponentLifeCyclePhase.ShutDown);
            }
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.ReportError" />
        public void ReportError(string errorText)
        {
            this.errorHandler.ReportError(errorText);
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.ReportException" />
        public void ReportException(Exception exception)
        {
            this.errorHandler.ReportException(exception);
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.EvaluateErrors" />
        public void EvaluateErrors(ComponentFoundationErrorHandlingBehavior errorHandling)
        {
            this.errorHandler.EvaluateErrors(errorHandling);
        }

        /// <inheritdoc cref="IComponentFoundationrErrorHandler.SetupLogFilePath" />
        public void SetupLogFilePath(string targetDirectory)
        {
            this.errorHandler.SetupLogFilePath(targetDirectory);
        }

        /// <summary>
        /// Tells the container to take note of a newly-created system component instance.
        /// </summary>
        /// <param name="systemComponentBase">The newly created instance.</param>
        internal void RegisterCreatedInstance(SystemComponentBase systemComponentBase)
        {
            this.Initialize();

            // ImportComponentDeclaration records the type's provided and consumed interfaces,
            // which can import further companion assemblies.
            if (!this.registeredComponents.ContainsKey(systemComponentBase.GetType()))
            {
                this.ImportComponentDeclaration(systemComponentBase.GetType());
            }

            // A new instance starts in Created; an instance that is already tracked keeps its
            // current phase.
            if (!this.instantiatedComponentLifeCycles.ContainsKey(systemComponentBase))
            {
                this.instantiatedComponentLifeCycles.Add(systemComponentBase, ComponentLifeCyclePhase.Created);
            }
        }

        /// <summary>
        /// Tells the container to make sure given system component instance is started.
        /// </summary>
        /// <param name="callingComponent">The system component instance.</param>
        /// <param name="callingApplication">The application the component is connected to.</param>
        internal void StartSystemComponent(
            SystemComponentBase callingComponent,
            VeosApplication callingApplication)
        {
            this.Initialize();

            if (callingComponent != null)
            {
                // Only instances whose Container is this container are accepted;
                // CreateNewComponentInstance sets that reference on every instance it builds.
                if (!ReferenceEquals(callingComponent.Container, this))
                {
                    throw new InvalidOperationException("Not a valid calling context");
                }

                // Start-up targets StartupCompleted; for special-service components
                // EnsureLifeCyclePhase also adds SpecialServicesStarted.
                this.EnsureLifeCyclePhase(
                    callingComponent,
                    callingApplication,
                    ComponentLifeCyclePhase.StartupCompleted);
            }
        }

        /// <summary>
        /// Tells the container to make sure given system component instance is stopped.
        /// </summary>
        /// <param name="callingComponent">The system component instance.</param>
        internal void StopSystemComponent(SystemComponentBase callingComponent)
        {
            this.Initialize();

            if (callingComponent != null)
            {
                if (!ReferenceEquals(callingComponent.Container, this))
                {
                    throw new InvalidOperationException("Not a valid calling context");
                }

                // Shutdown walks the reverted tree, so components that consume others shut down
                // before the ones they consume, and each one reaching ShutDown stops being
                // tracked.
                this.EnsureLifeCyclePhase(callingComponent, null, ComponentLifeCyclePhase.ShutDown);
            }
        }

        /// <summary>
        /// Fills the static table on first use. The lock plus the count check keep concurrent
        /// containers from adding the same key twice, and let later calls return after taking the
        /// lock.
        /// </summary>
        private static void InitializeLifeCycleStateManagement()
        {
            lock (InstanceSyncroot)
            {
                if (AvailableLifeCycleStates != LifecycleTransitions.Count)
                {
                    LifecycleTransitions.Clear();
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.Created,
                        component => true);
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.Initialized,
                        component =>
                            {
                                component.InitializeComponents();
                                return true;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.ProvidedConnected,
                        component =>
                            {
                                component.ConnectProvided();
                                return true;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.RequiredConnected,
                        component =>
                            {
                                component.ConnectRequired();
                                return true;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.SpecialServicesInitialized,
                        component =>
                            {
                                // The special-service transitions return false for a component
                                // that is not ISpecialServiceComponent, which would fail the
                                // request; CreateTransitionMarkers queues these phases only for
                                // such components.
                                ISpecialServiceComponent serviceProvider = component as ISpecialServiceComponent;
                                if (serviceProvider != null)
                                {
                                    foreach (SpecialComponentService service in serviceProvider.Services)
                                    {
                                        serviceProvider.InitializeSpecialService(service);
                                    }

                                    return true;
                                }

                                return false;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.StartupPrepared,
                        component =>
                            {
                                component.PrepareToStart();
                                return true;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.StartupCompleted,
                        component =>
                            {
                                component.StartupCompleted();
                                return true;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.SpecialServicesStarted,
                        component =>
                            {
                                ISpecialServiceComponent serviceProvider = component as ISpecialServiceComponent;
                                if (serviceProvider != null)
                                {
                                    foreach (SpecialComponentService service in serviceProvider.Services)
                                    {
                                        serviceProvider.StartSpecialService(service);
                                    }

                                    return true;
                                }

                                return false;
                            });
                    // ShutdownRequested is the one transition whose outcome the component decides;
                    // a false answer stops the traversal and fails the request.
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.ShutdownRequested,
                        component => component.ShutDownRequest());
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.SpecialServicesFinalized,
                        component =>
                            {
                                ISpecialServiceComponent serviceProvider = component as ISpecialServiceComponent;
                                if (serviceProvider != null)
                                {
                                    foreach (SpecialComponentService service in serviceProvider.Services)
                                    {
                                        serviceProvider.FinalizeSpecialService(service);
                                    }

                                    return true;
                                }

                                return false;
                            });
                    LifecycleTransitions.Add(
                        ComponentLifeCyclePhase.ShutDown,
                        component =>
                            {
                                component.StartShutDown();
                                return true;
                            });
                }
            }
        }

        /// <summary>
        /// Moves a component and everything it consumes to the requested phase, passing through
        /// every phase in between. Returns false for a null or untracked component and when any
        /// transition fails. Returns true at once when the component is already at or past the
        /// phase, without looking at its dependencies.
        /// </summary>
        private bool EnsureLifeCyclePhase(
            ComponentBase component,
            VeosApplication connectedApplication,
            ComponentLifeCyclePhase requiredComponentLifeCyclePhase)
        {
            if (component == null)
            {
                return false;
            }

            if (!this.instantiatedComponentLifeCycles.ContainsKey(component))
            {
                return false;
            }

            // Drops messages left over from an earlier request before this one can start
            // buffering.
            this.ResetBufferedMessages();

            ComponentLifeCyclePhase oldComponentLifeCyclePhase = this.instantiatedComponentLifeCycles[component];
            // For example, a component in SpecialServicesStarted that is asked for
            // StartupCompleted returns here.
            if (oldComponentLifeCyclePhase >= requiredComponentLifeCyclePhase)
            {
                return true;
            }

            // The table is built on the first request that actually has to move a component.
            InitializeLifeCycleStateManagement();
            bool result = true;

            Queue<ComponentLifeCyclePhase> transitionQueue = new Queue<ComponentLifeCyclePhase>();
            ComponentLifeCyclePhase phase = ComponentLifeCyclePhase.Created;
            // Builds the ordered list of phases from Created up to the requested phase. ShutDown
            // itself is never put in this queue, because the loop breaks when the next phase would
            // be ShutDown. For StartupCompleted this gives seven phases, Created through
            // StartupCompleted. For ShutDown it gives every phase up to SpecialServicesFinalized.
            // This relies on the enum's numeric order matching GetNextLifeCyclePhase, because
            // the comparisons use < and >=.
            while (phase <= requiredComponentLifeCyclePhase)
            {
                transitionQueue.Enqueue(phase);
                phase = this.GetNextLifeCyclePhase(phase);
                if (phase == ComponentLifeCyclePhase.ShutDown)
                {
                    break;
                }
            }

            // Start-up order lists each component after the ones it consumes; building the tree
            // can also create consumed components that are missing.
            ComponentBase[] currentComponentTree = this.GetComponentTree(component).ToArray();
            // The application is attached only on the first transition out of Created towards
            // start-up; a shutdown brings no application to attach.
            if (oldComponentLifeCyclePhase == ComponentLifeCyclePhase.Created
                && requiredComponentLifeCyclePhase != ComponentLifeCyclePhase.ShutDown)
            {
                this.ConnectApplication(
                    connectedApplication,
                    currentComponentTree);
            }

            // For ShutDown the tree is rebuilt in reverted order, so consumers come first.
            ComponentBase[] actionComponentTree =
                requiredComponentLifeCyclePhase != ComponentLifeCyclePhase.ShutDown
                    ? currentComponentTree
                    : this.GetComponentTree(component, true).ToArray();
            Queue<Tuple<ComponentLifeCyclePhase, ComponentBase>> transitionMarkers = this.CreateTransitionMarkers(
                actionComponentTree,
                transitionQueue);

            // Starts buffering forwarder messages when no component in the tree provides the
            // message-consumer service.
            this.HandleSpecialServicesBeforeStartup(actionComponentTree.OfType<ISpecialServiceComponent>().ToArray());

            // Appends the requested phase for every component in the tree of the requested
            // transition: start-up order when starting, reverted when shutting down. For
            // ShutDown these are the only ShutDown markers, because the phase queue stops before
            // ShutDown. For other phases the duplicates are skipped during traversal, since the
            // component is already in that phase by then.
            foreach (ComponentBase componentBase in actionComponentTree)
            {
                transitionMarkers.Enqueue(
                    new Tuple<ComponentLifeCyclePhase, ComponentBase>(
                        requiredComponentLifeCyclePhase,
                        componentBase));

                // SpecialServicesStarted is queued only here, right after each special-service
                // component's StartupCompleted marker, because the phase queue ends at the
                // requested phase.
                if (requiredComponentLifeCyclePhase == ComponentLifeCyclePhase.StartupCompleted
                    && componentBase is ISpecialServiceComponent)
                {
                    transitionMarkers.Enqueue(
                        new Tuple<ComponentLifeCyclePhase, ComponentBase>(
                            ComponentLifeCyclePhase.SpecialServicesStarted,
                            componentBase));
                }
            }

            // On failure the forwarder handler is detached but the buffered messages are not
            // replayed; the next request clears them.
            if (!this.TraverseComponentGraph(requiredComponentLifeCyclePhase, transitionMarkers, ref result))
            {
                this.StopMessageClient();
                return false;
            }

            // result is always true when the traversal returned true, since any false transition
            // ends the traversal early.
            if (result)
            {
                this.HandleSpecialServicesAfterStartup(actionComponentTree.OfType<ISpecialServiceComponent>().ToArray());
            }

            return result;
        }

        /// <summary>
        /// Runs the markers in queue order, skipping any whose phase equals the component's stored
        /// phase, so duplicates cost nothing. At the first failed transition it reports the
        /// requested phase and a ComponentTransitionRequestFailureException naming the component
        /// and phase, then stops. Components already moved keep their new phases, and the failed
        /// one keeps its old phase.
        /// </summary>
        private bool TraverseComponentGraph(ComponentLifeCyclePhase requiredComponentLifeCyclePhase, Queue<Tuple<ComponentLifeCyclePhase, ComponentBase>> transitionMarkers, ref bool result)
        {
            while (transitionMarkers.Any())
            {
                Tuple<ComponentLifeCyclePhase, ComponentBase> item = transitionMarkers.Dequeue();
                if (this.instantiatedComponentLifeCycles[item.Item2] != item.Item1)
                {
                    Func<ComponentBase, bool> transitionMethod = LifecycleTransitions[item.Item1];
                    if (transitionMethod != null)
                    {
                        try
                        {
                            result = transitionMethod(item.Item2);
                        }
                        catch (Exception ex)
                        {
                            // An exception from a transition counts as failure: it is logged
                            // through the file-system helper and reported, and then the branch
                            // below reports the failed transition itself.
                            FileSystemHelper.LogFilesystemAccessException(ex);
                            result = false;
                            this.errorHandler.ReportException(ex);
                        }

                        if (!result)
                        {
                            Exception innerException = new ComponentTransitionRequestFailureException(item.Item2.Name, item.Item1);
                            this.errorHandler.ReportError("Unable to bring component container to requested state : " + requiredComponentLifeCyclePhase);
                            this.errorHandler.ReportException(innerException);
                            return false;
                        }
                    }

                    // The stored phase advances only after the transition has succeeded.
                    this.instantiatedComponentLifeCycles[item.Item2] = item.Item1;
                    // Reaching ShutDown ends tracking, so the entry is removed right after being
                    // set.
                    if (item.Item1 == ComponentLifeCyclePhase.ShutDown)
                    {
                        this.instantiatedComponentLifeCycles.Remove(item.Item2);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Buffering starts only when none of the given components offers MessageConsumer; an empty
        /// array has no match, so buffering starts in that case too.
        /// </summary>
        private void HandleSpecialServicesBeforeStartup(ISpecialServiceComponent[] serviceProviders)
        {
            if (serviceProviders != null)
            {
                if (!serviceProviders.Any(item => item.Services.Contains(SpecialComponentService.MessageConsumer)))
                {
                    this.StartMessageClient();
                }
            }
        }

        /// <summary>
        /// Mirrors the check made before start-up: when buffering was started for this tree, the
        /// handler is detached and the captured messages are replayed. Detaching first keeps the
        /// replayed messages away from DefaultOnMessageSubmitted.
        /// </summary>
        private void HandleSpecialServicesAfterStartup(ISpecialServiceComponent[] serviceProviders)
        {
            if (serviceProviders != null)
            {
                if (!serviceProviders.Any(item => item.Services.Contains(SpecialComponentService.MessageConsumer)))
                {
                    this.StopMessageClient();
                    this.SubmitBufferedMessages();
                }
            }
        }

        /// <summary>
        /// Builds markers phase by phase, and within each phase in tree order, so every component
        /// reaches a phase before any moves on. Stored phases are read before any transition runs,
        /// and only phases above them are queued. Example: tree [C, B, A], all in Created, phases
        /// Created to StartupCompleted gives (Initialized, C), (Initialized, B), (Initialized, A),
        /// then (ProvidedConnected, C) and so on. Created gets no marker because the comparison is
        /// strict.
        /// </summary>
        private Queue<Tuple<ComponentLifeCyclePhase, ComponentBase>> CreateTransitionMarkers(
            ComponentBase[] componentOrdered,
            IEnumerable<ComponentLifeCyclePhase> lifeCycles)
        {
            Queue<Tuple<ComponentLifeCyclePhase, ComponentBase>> markers =
                new Queue<Tuple<ComponentLifeCyclePhase, ComponentBase>>();
            foreach (ComponentLifeCyclePhase enumTransitionRequest in lifeCycles)
            {
                foreach (ComponentBase componentBase in componentOrdered)
                {
                    ComponentLifeCyclePhase phase = this.instantiatedComponentLifeCycles[componentBase];
                    if (phase < enumTransitionRequest)
                    {
                        switch (enumTransitionRequest)
                        {
                            case ComponentLifeCyclePhase.SpecialServicesInitialized:
                            case ComponentLifeCyclePhase.SpecialServicesStarted:
                            case ComponentLifeCyclePhase.SpecialServicesFinalized:
                                // A component without special services gets no marker for these
                                // three phases; its stored phase jumps over them at its next
                                // marker.
                                if (componentBase is ISpecialServiceComponent)
                                {
                                    markers.Enqueue(
                                        new Tuple<ComponentLifeCyclePhase, ComponentBase>(
                                            enumTransitionRequest,
                                            componentBase));
                                }

                                break;
                            default:
                                markers.Enqueue(
                                    new Tuple<ComponentLifeCyclePhase, ComponentBase>(
                                        enumTransitionRequest,
                                        componentBase));
                                break;
                        }
                    }
                }
            }

            return markers;
        }

        /// <summary>
        /// A null application is reported, not thrown. A component already bound to a different
        /// application keeps it and an error is reported; every other component, including one
        /// already bound to this application, is assigned connectedApplication.
        /// </summary>
        private void ConnectApplication(VeosApplication connectedApplication, ComponentBase[] components)
        {
            if (connectedApplication == null)
            {
                this.errorHandler.ReportException(new ArgumentNullException("connectedApplication"));
            }

            foreach (ComponentBase item in components)
            {
                if (item.Application != null && !ReferenceEquals(item.Application, connectedApplication))
                {
                    this.errorHandler.ReportError("Multiple applications connected to component instance.");
                }
                else
                {
                    item.Application = connectedApplication;
                }
            }
        }

        /// <summary>
        /// Lazily yields an instance for each interface the type consumes, creating any that do not
        /// exist yet. A consumed interface with no registered or buildable implementation is
        /// reported and skipped, so the sequence can be shorter than the consumer list; a type with
        /// no entry yields nothing.
        /// </summary>
        private IEnumerable<ComponentBase> CreateOrGetConsumedMultiPorts(Type componentType)
        {
            this.Initialize();
            if (null != componentType && this.componentConsumerMatrix.ContainsKey(componentType))
            {
                foreach (Type requestedComponent in this.componentConsumerMatrix[componentType])
                {
                    ComponentBase result = null;
                    try
                    {
                        result = this.CreateOrGetExistingComponent(requestedComponent, out _);
                    }
                    catch (Exception ex)
                    {
                        this.errorHandler.ReportException(ex);
                    }

                    if (result != null)
                    {
                        yield return result;
                    }
                    else
                    {
                        // Throwing and catching at once gives the reported VeosCoreException a
                        // stack trace.
                        try
                        {
                            throw new VeosCoreException(
                                "Unknown component to fetch: " + requestedComponent.FullName);
                        }
                        catch (Exception e)
                        {
                            this.errorHandler.ReportException(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a companion assembly for a type by stripping up to two extensions from the file
        /// name of the type's assembly. Example: for interface IFoo in namespace N inside
        /// Foo.Contracts.dll, the target file is Foo.dll and the candidate type names are
        /// FooComponent and N.FooComponent. For a type inside Foo.dll the target is Foo.dll itself,
        /// which is already loaded, so nothing happens.
        /// </summary>
        private void ImportComponentImplementation(Type type)
        {
            if (null == type)
            {
                return;
            }

            string assemblyFile = Path.GetFileName(type.Assembly.Location);
            string assemblyTargetFileName = Path.GetFileNameWithoutExtension(assemblyFile);
            assemblyTargetFileName = Path.GetFileNameWithoutExtension(assemblyTargetFileName);
            string assemblyFirstTargetTypeName = assemblyTargetFileName + "Component";
            string assemblySecondTargetTypeName = type.Namespace + "." + type.Name.Substring(1) + "Component";

            assemblyTargetFileName += Path.GetExtension(assemblyFile);
            // Only a loaded assembly with exactly that file name stops the import; directories are
            // not compared.
            IEnumerable<Assembly> alreadyExistingAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(asm => !asm.IsDynamic && Path.GetFileName(asm.Location) == assemblyTargetFileName);

            if (!alreadyExistingAssemblies.Any())
            {
                // The companion file is looked for in the directory of the type's own assembly.
                string fullPath = Path.GetDirectoryName(type.Assembly.Location);
                if (!string.IsNullOrWhiteSpace(fullPath))
                {
                    assemblyTargetFileName = Path.Combine(fullPath, assemblyTargetFileName);
                }

                if (File.Exists(assemblyTargetFileName))
                {
                    try
                    {
                        Assembly foundAssembly = Assembly.LoadFrom(assemblyTargetFileName);
                        // Names from ComponentSeekerEntryPoint attributes come first, then the two
                        // derived names; ScanAssemblyForImplementations falls back to a full scan
                        // when none of them resolves.
                        object[] entryPoints = foundAssembly.GetCustomAttributes(typeof(ComponentSeekerEntryPointAttribute), false) ?? new object[0];
                        IList<string> entrypointNames = new List<string>();
                        foreach (ComponentSeekerEntryPointAttribute entryPoint in entryPoints.OfType<ComponentSeekerEntryPointAttribute>())
                        {
                            if (entryPoint != null && !string.IsNullOrWhiteSpace(entryPoint.EntryPointTypeName))
                            {
                                entrypointNames.Add(entryPoint.EntryPointTypeName);
                            }
                        }

                        entrypointNames.Add(assemblyFirstTargetTypeName);
                        entrypointNames.Add(assemblySecondTargetTypeName);
                        this.ScanAssemblyForImplementations(foundAssembly, entrypointNames.ToArray());
                    }
                    catch (Exception ex)
                    {
                        this.errorHandler.ReportException(ex);
                    }
                }
                else
                {
                    this.errorHandler.ReportError($"No implementation assembly found for type {type.FullName}. Search path was '{Path.GetDirectoryName(assemblyTargetFileName)}'");
                }
            }
        }

        /// <summary>
        /// Walks consumed interfaces depth-first from the root and lists each instance once.
        /// Example with A consuming B and B consuming C: normal order is C, B, A, used for start-up
        /// so dependencies come first; reverted order is A, B, C, used for shutdown. The walk can
        /// create consumed instances through CreateOrGetConsumedMultiPorts.
        /// </summary>
        private IEnumerable<ComponentBase> GetComponentTree(ComponentBase rootComponent, bool reverted = false)
        {
            Queue<ComponentBase> components = new Queue<ComponentBase>();
            // Declared before it is assigned so the lambda can call itself recursively.
            Action<ComponentBase> filler = null;

            filler = item =>
                {
                    // Stops at instances already listed, so a dependency shared by several
                    // components appears only once.
                    if (components.Contains(item))
                    {
                        return;
                    }

                    if (reverted)
                    {
                        // In reverted order a component is listed before its dependencies.
                        // Otherwise it is listed after them, below.
                        components.Enqueue(item);
                    }

                    foreach (ComponentBase foundMultiPortInstance in this.CreateOrGetConsumedMultiPorts(item.GetType()))
                    {
                        filler?.Invoke(foundMultiPortInstance);
                    }

                    if (!reverted)
                    {
                        components.Enqueue(item);
                    }
                };
            filler(rootComponent);
            return components;
        }

        /// <summary>
        /// Gives the fixed successor of each phase; ShutDown and any value not listed map to
        /// themselves, and EnsureLifeCyclePhase breaks at ShutDown instead of relying on that.
        /// </summary>
        private ComponentLifeCyclePhase GetNextLifeCyclePhase(ComponentLifeCyclePhase currentPhase)
        {
            switch (currentPhase)
            {
                case ComponentLifeCyclePhase.Created:
                    return ComponentLifeCyclePhase.Initialized;
                case ComponentLifeCyclePhase.Initialized:
                    return ComponentLifeCyclePhase.ProvidedConnected;
                case ComponentLifeCyclePhase.ProvidedConnected:
                    return ComponentLifeCyclePhase.RequiredConnected;
                case ComponentLifeCyclePhase.RequiredConnected:
                    return ComponentLifeCyclePhase.SpecialServicesInitialized;
                case ComponentLifeCyclePhase.SpecialServicesInitialized:
                    return ComponentLifeCyclePhase.StartupPrepared;
                case ComponentLifeCyclePhase.StartupPrepared:
                    return ComponentLifeCyclePhase.StartupCompleted;
                case ComponentLifeCyclePhase.StartupCompleted:
                    return ComponentLifeCyclePhase.SpecialServicesStarted;
                case ComponentLifeCyclePhase.SpecialServicesStarted:
                    return ComponentLifeCyclePhase.ShutdownRequested;
                case ComponentLifeCyclePhase.ShutdownRequested:
                    return ComponentLifeCyclePhase.SpecialServicesFinalized;
                case ComponentLifeCyclePhase.SpecialServicesFinalized:
                    return ComponentLifeCyclePhase.ShutDown;
                default:
                    return currentPhase;
            }
        }

        /// <summary>
        /// Linear search by exact runtime type that returns the first match in dictionary order, or
        /// null. CreateOrGetExistingComponent reuses this result, so it never builds a second
        /// instance of a type that is still tracked.
        /// </summary>
        private ComponentBase GetExistingInstance(Type componentType)
        {
            ComponentBase result = null;
            foreach (ComponentBase instance in this.instantiatedComponentLifeCycles.Keys)
            {
                if (instance != null && instance.GetType() == componentType)
                {
                    result = instance;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Scans once per container. After that, new types reach the registries only through
        /// ImportComponentImplementation and ImportComponentDeclaration.
        /// </summary>
        private void Initialize()
        {
            if (!this.isInitialized)
            {
                this.ScanAppDomainForImplementations();
                this.isInitialized = true;
            }
        }

        /// <summary>
        /// Scans the AppDomain for VEOS component implementations.
        /// </summary>
        private void ScanAppDomainForImplementations()
        {
            // Enlist component application names
            this.registeredComponents.Clear();
            this.componentConsumerMatrix.Clear();
            Assembly[] currentAssemblies =
                AppDomain.CurrentDomain.GetAssemblies();
            // Each loaded assembly is scanned without type names, so the full-scan fallback
            // applies to it.
            foreach (Assembly assembly in currentAssemblies)
            {
                this.ScanAssemblyForImplementations(assembly);
            }
        }

        /// <summary>
        /// Imports component declarations from one assembly. It uses only non-dynamic assemblies
        /// that have a location, are not the assembly containing ComponentContainer, and sit in
        /// that assembly's directory, compared case-insensitively. Each given name is looked up
        /// exactly; if none resolves, or no names are given, every non-abstract subclass of
        /// ComponentBase is taken. Errors while reading types are reported and the assembly is
        /// skipped.
        /// </summary>
        private void ScanAssemblyForImplementations(Assembly assembly, params string[] componentImplementationTypeNames)
        {
            if (!assembly.IsDynamic && !string.IsNullOrWhiteSpace(assembly.Location))
            {
                Assembly entryAssembly = Assembly.GetAssembly(typeof(ComponentContainer));
                string entryAssemblyDirectory = Path.GetDirectoryName(entryAssembly.Location);
                if (assembly != entryAssembly)
                {
                    Type[] types = null;
                    try
                    {
                        string assemblyDirectory = Path.GetDirectoryName(assembly.Location);
                        if (!string.Equals(assemblyDirectory, entryAssemblyDirectory, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return;
                        }

                        if (componentImplementationTypeNames != null)
                        {
                            List<Type> foundTypes = new List<Type>();
                            foreach (string componentImplementationTypeName in componentImplementationTypeNames)
                            {
                                Type type = assembly.GetType(componentImplementationTypeName, false);
                                if (null != type)
                                {
                                    foundTypes.Add(type);
                                }
                            }

                            types = foundTypes.ToArray();
                        }
                        
                        if (types == null || !types.Any())
                        {
                            // GetTypes can throw ReflectionTypeLoadException when some types fail
                            // to load; the catch below then skips the whole assembly.
                            types = assembly.GetTypes().Where(
                                type => type.IsSubclassOf(typeof(ComponentBase)) && !type.IsAbstract).ToArray();
                        }
                    }
                    catch (Exception e)
                    {
                        this.errorHandler.ReportException(e);
                        return;
                    }

                    foreach (Type type in types)
                    {
                        this.ImportComponentDeclaration(type);
                    }
                }
            }
        }

        /// <summary>
        /// Records what a component type provides and consumes. The type always gets a consumer
        /// entry, even an empty one. Each consumed interface is added once, and each first-time
        /// addition imports that interface's companion assembly, which can recurse into further
        /// declarations.
        /// </summary>
        private void ImportComponentDeclaration(Type foundComponent)
        {
            IEnumerable<MultiPortProviderAttribute> foundMultiPorts =
                this.GetCustomAttributesForType<MultiPortProviderAttribute>(foundComponent);

            foreach (MultiPortProviderAttribute multiPortProvider in foundMultiPorts)
            {
                if (!this.registeredComponents.ContainsKey(multiPortProvider.ProvidedInterface))
                {
                    this.registeredComponents.Add(multiPortProvider.ProvidedInterface, foundComponent);
                }
                else
                {
                    this.registeredComponents[multiPortProvider.ProvidedInterface] = foundComponent;
                }
            }

            IEnumerable<MultiPortConsumerAttribute> usedMultiPorts =
                this.GetCustomAttributesForType<MultiPortConsumerAttribute>(foundComponent);

            if (!this.componentConsumerMatrix.ContainsKey(foundComponent))
            {
                this.componentConsumerMatrix.Add(foundComponent, new List<Type>());
            }

            foreach (MultiPortConsumerAttribute multiPortConsumer in usedMultiPorts)
            {
                if (!this.componentConsumerMatrix[foundComponent].Contains(multiPortConsumer.RequestedInterface))
                {
                    this.componentConsumerMatrix[foundComponent].Add(multiPortConsumer.RequestedInterface);
                    this.ImportComponentImplementation(multiPortConsumer.RequestedInterface);
                }
            }
        }

        /// <summary>
        /// Returns only attributes declared on the type itself, since inherit is false. It is lazy,
        /// so nothing is read until enumeration, and a null type yields nothing.
        /// </summary>
        private IEnumerable<TAttribute> GetCustomAttributesForType<TAttribute>(Type inspectedType) where TAttribute : Attribute
        {
            if (null == inspectedType)
            {
                yield break;
            }

            object[] foundAttributes = inspectedType.GetCustomAttributes(typeof(TAttribute), false);
            if (foundAttributes.Length != 0)
            {
                foreach (object foundAttribute in foundAttributes)
                {
                    if (foundAttribute is TAttribute attribute)
                    {
                        yield return attribute;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an interface to its implementing type and returns the tracked instance of that
        /// type, or a new one added in Created. It then walks the dependency tree, for existing
        /// results as well, so every consumed instance is tracked. isNew is true only when this
        /// call built the root instance; the result is null with isNew false when no mapping exists
        /// or construction failed.
        /// </summary>
        private ComponentBase CreateOrGetExistingComponent(Type requestedType, out bool isNew)
        {
            if (this.registeredComponents.ContainsKey(requestedType))
            {
                Type foundComponent = this.registeredComponents[requestedType];
                if (null != foundComponent)
                {
                    ComponentBase result = this.GetExistingInstance(foundComponent);
                    if (result == null)
                    {
                        result = this.CreateNewComponentInstance(requestedType, foundComponent);
                        if (result == null)
                        {
                            isNew = false;
                            return null;
                        }

                        this.instantiatedComponentLifeCycles.Add(
                            result,
                            ComponentLifeCyclePhase.Created);
                        isNew = true;
                    }
                    else
                    {
                        isNew = false;
                    }

                    // Walking the tree instantiates missing dependencies; any instance not yet
                    // tracked is added in Created so later transitions can find it.
                    IEnumerable<ComponentBase> allComponents = this.GetComponentTree(result);
                    foreach (ComponentBase componentBase in allComponents)
                    {
                        if (!this.instantiatedComponentLifeCycles.ContainsKey(componentBase))
                        {
                            this.instantiatedComponentLifeCycles.Add(
                                componentBase,
                                ComponentLifeCyclePhase.Created);
                        }
                    }

                    return result;
                }
            }

            isNew = false;
            return null;
        }

        /// <summary>
        /// Builds an instance through its public parameterless constructor. A missing constructor,
        /// a constructor that throws, or a result that is not a ComponentBase is reported and gives
        /// null.
        /// </summary>
        private ComponentBase CreateNewComponentInstance(Type requestedType, Type targetType)
        {
            ConstructorInfo defaultConstructor = targetType.GetConstructor(new Type[0]);
            if (null == defaultConstructor)
            {
                this.errorHandler.ReportError(
                    $"An implementation for {requestedType.FullName} was found, but could not be instantiated due to a missing default constructor.");
                return null;
            }

            object createdInstance;
            try
            {
                createdInstance = defaultConstructor.Invoke(null);
            }
            catch (Exception e)
            {
                this.errorHandler.ReportException(e);
                return null;
            }

            if (!(createdInstance is ComponentBase result))
            {
                this.errorHandler.ReportError(
                    $"An implementation for {requestedType.FullName} was found, but could not be instantiated due to an internal error.");
                return null;
            }

            // This container reference is what StartSystemComponent and StopSystemComponent check
            // before accepting the instance.
            result.Container = this;
            return result;
        }

        private void SubmitBufferedMessages()
        {
            // Every buffered entry is replayed, whatever its type, so warnings and errors submitted
            // during start-up are not lost.
            while (this.bufferedMessages.TryDequeue(out Tuple<IVeosBaseMessage, VeosMessageType> item))
            {
                // Each message is resubmitted with the message type it was captured with.
                VeosMessageForwarder.Default.Submit(item.Item1, item.Item2);
            }

            this.ResetBufferedMessages();
        }

        /// <summary>
        /// Drops buffered messages without sending them.
        /// </summary>
        private void ResetBufferedMessages()
        {
            this.bufferedMessages.Clear();
        }

        private void StopMessageClient()
        {
            // Detaching ends the capture; messages already buffered stay until they are replayed
            // or reset.
            VeosMessageForwarder.Default.MessageSubmitted -= this.DefaultOnMessageSubmitted;
        }

        private void StartMessageClient()
        {
            // While attached, every message the default forwarder reports through MessageSubmitted
            // is copied into bufferedMessages.
            VeosMessageForwarder.Default.MessageSubmitted += this.DefaultOnMessageSubmitted;
        }

        private void DefaultOnMessageSubmitted(object sender, VeosBaseMessageEventArgs e)
        {
            // Only stores the message and its type; nothing is forwarded from here.
            this.bufferedMessages.Enqueue(new Tuple<IVeosBaseMessage, VeosMessageType>(e.Message, e.MessageType));
        }
    }
}
