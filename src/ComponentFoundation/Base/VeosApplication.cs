using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Internal;
using torneTec.Veos.Components.ComponentFoundation.Internal.Components;
using torneTec.Veos.Components.ComponentFoundation.Messages;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    ///   Application base class containing default implementations of basic interactions with a component container.
    /// </summary>
    public abstract class VeosApplication : ControllingComponentBase, IApplication
    {
        /// <summary>
        /// Static list that every constructed application adds itself to; Terminate removes it and
        /// a later Launch adds it again.
        /// </summary>
        private static readonly IList<VeosApplication> Instances = new List<VeosApplication>();
        private readonly ApplicationProperties applicationProperties = ApplicationProperties.CreateNew();
        private readonly Lazy<TraceListener> veosTraceListener;
        private readonly Mutex globalSyncMutex;
        private IApplicationInfo currentApplicationInfo;
        private bool launched;

        /// <summary>
        ///   Creates a new instance of <see cref="VeosApplication"/> assuming an integrated container
        /// </summary>
        protected VeosApplication()
        {
            // The global mutex and trace listener are set up in the constructor, but a listener is
            // only created when Launch first reads the Lazy value.
            Instances.Add(this);
            this.globalSyncMutex = GetMutex();
            this.veosTraceListener = new Lazy<TraceListener>(CreateNewTraceListener(this));
            this.Application = this;
        }

        /// <summary>
        ///   Creates a new instance of <see cref="VeosApplication"/> using the specified instance of
        ///   <see cref="IComponentContainer" />.
        /// </summary>
        /// <param name="componentContainer">A reference to a container that will be controlled by this instance.</param>
        /// <exception cref="System.ArgumentNullException">
        ///   Indicates that the caller has defined an "empty" <paramref name="componentContainer"/> which
        ///   is not supported by this function.
        /// </exception>
        protected VeosApplication(IComponentContainer componentContainer)
        {
            // Checked before anything else so a failed construction is never registered in
            // Instances.
            if (componentContainer == null)
            {
                // ReSharper disable once NotResolvedInText
                throw new ArgumentNullException("componentContainer");
            }

            this.Container = componentContainer;
            Instances.Add(this);

            this.globalSyncMutex = GetMutex();
            this.veosTraceListener = new Lazy<TraceListener>(CreateNewTraceListener(this));
            this.Application = this;
        }

        /// <summary>
        ///   Gets a value indicating whether multiple instances of a <see cref="VeosApplication">VeosApplication</see> derivation can co-exist.
        /// </summary>
        public bool CanStartMultipleApplicationInstances => !this.IsSingleInstanceProcess;

        /// <summary>
        ///   Gets a value indicating whether multiple instances of a <see cref="VeosApplication">VeosApplication</see> derivation shall be allowed.
        /// </summary>
        protected virtual bool IsSingleInstanceProcess => true;

        /// <summary>
        ///   Gets a value indicating whether start, stop and state transition operations need to be executed exclusively.
        /// </summary>
        protected virtual bool IsExclusiveOnStateTransitions => false;

        /// <summary>
        ///   Gets the set of command line arguments defined while launching this process instance.
        /// </summary>
        protected string[] CommandLineArguments => Environment.GetCommandLineArgs();

        /// <summary>
        ///   Gets a value indicating whether the hosting process has been launched using the COM Automation Server interface.
        /// </summary>
        protected bool LaunchedFromComAutomationServer
        {
            get
            {
                string[] commandLine = this.CommandLineArguments;
                // True only when "-Embedding" is the sole argument after the program's own path,
                // compared case-sensitively.
                return commandLine.Length == 2 &&
                       string.Equals(commandLine[1], "-Embedding", StringComparison.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance and it's <see cref="IComponentContainer" /> forwards <c>VEOS</c> log events
        /// to a global trace listener.
        /// </summary>
        private bool IsTraceEnabled
        {
            get
            {
                string[] commandLine = this.CommandLineArguments;
                // The "--Trace" switch is matched case-insensitively anywhere among the arguments.
                return commandLine.Length != 0
                       && Array.Exists(commandLine, item => string.Equals("--Trace", item, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <inheritdoc />
        public IApplicationInfo GetApplicationInfo()
        {
            // Built once under a lock and cached; later calls return the same info even if the
            // internals would change.
            lock (this.applicationProperties)
            {
                if (this.currentApplicationInfo == null)
                {
                    var applicationInfo = new ApplicationInfo(this.applicationProperties);
                    this.GetApplicationInternals(
                        out byte mainModule, out ushort subModule, out string moduleName);

                    applicationInfo.MainModuleNumber = mainModule;
                    applicationInfo.SubModuleNumber = subModule;
                    applicationInfo.ModuleName = moduleName;
                    this.currentApplicationInfo = applicationInfo;
                }

                return this.currentApplicationInfo;
            }
        }

        /// <summary>
        ///   Override this method to provide you own implementation on retrieving the device information that will be reported to
        ///   the <c>VEOS</c> message conduit layer.
        /// </summary>
        /// <param name="mainModule">Main module number.</param>
        /// <param name="subModule">Sub module number.</param>
        /// <param name="moduleName">Module name.</param>
        protected abstract void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName);

        /// <summary>
        ///   Initializes this instance.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        ///   Launch the default <c>VEOS Component Container</c>.
        /// </summary>
        public void Launch()
        {
            // The listener is added once, even when Launch is called again while the application
            // is running or after it was terminated.
            if (!Trace.Listeners.Contains(this.veosTraceListener.Value))
            {
                Trace.Listeners.Add(this.veosTraceListener.Value);
            }

            if (this.IsExclusiveOnStateTransitions)
            {
                this.SynchronizedGlobally(this.LaunchInternal);
            }
            else
            {
                this.LaunchInternal();
            }
        }

        /// <summary>
        ///   Determine a termination point for a <see cref="VeosApplication" /> by shutting down the components contained by
        ///   <see cref="IComponentContainer" /> instance.
        /// </summary>
        public void Terminate()
        {
            if (this.IsExclusiveOnStateTransitions)
            {
                this.SynchronizedGlobally(this.TerminateInternal);
            }
            else
            {
                this.TerminateInternal();
            }

            // The trace listener is flushed, so what was traced reaches the file, and removed again,
            // whether it is the file listener or the default one added when tracing is off.
            if (this.veosTraceListener.IsValueCreated)
            {
                this.veosTraceListener.Value.Flush();
                Trace.Listeners.Remove(this.veosTraceListener.Value);
            }
        }

        /// <summary>
        ///   Configures and registers class implementations of <see cref="IComponent" /> to be hosted by this instance.
        /// </summary>
        protected override void CreateParts()
        {
        }

        /// <summary>
        ///   Connects any required part of all components managed by the underlying <see cref="ComponentContainer" /> instance.
        /// </summary>
        /// <remarks>
        ///   This gets executed before <see cref="Launch" /> kicks off all managed components.
        /// </remarks>
        protected override void ConnectRequiredInternal()
        {
        }

        /// <summary>
        /// Called when framework is ready to go and prepares to start.
        /// </summary>
        protected override void PrepareToStartImpl()
        {
        }

        /// <summary>
        /// Decides at construction whether to log to a file; multi-instance processes append the
        /// process id to the name, for example "Host_4711.Trace.log".
        /// </summary>
        private static Func<TraceListener> CreateNewTraceListener(VeosApplication instance)
        {
            if (instance.IsTraceEnabled)
            {
                string processInfo = instance.applicationProperties.ProcessName;
                if (!instance.IsSingleInstanceProcess)
                {
                    processInfo += string.Format(CultureInfo.InvariantCulture, "_{0}", instance.applicationProperties.ProcessId);
                }

                return () => new TextWriterTraceListener(Path.Combine(instance.applicationProperties?.AssumedUserSettingsDirectory.FullPath ?? Path.GetTempPath(), $"{processInfo}.{nameof(Trace)}.log"));
            }

            return () => new DefaultTraceListener();
        }

        private static Mutex GetMutex()
        {
            // Index 0 throws if the assembly has no Guid attribute; the mutex name is the same for
            // all processes loading this assembly, so the lock spans the whole machine.
            var attribute = (GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0);
            string mutexId = $"Global\\{{{attribute.Value}}}";

            return new Mutex(false, mutexId, out bool _);
        }

        private void LaunchInternal()
        {
            if (this.launched == false)
            {
                if (!Instances.Contains(this))
                {
                    Instances.Add(this);
                }

                // Launch does nothing when the container does not act as an IApplicationStarter,
                // and launched stays false.
                if (this.Container is IApplicationStarter starter)
                {
                    starter.Start(this);
                    // The message pointing at the log file is submitted before EvaluateErrors,
                    // because evaluation clears the errors and HasErrors would then be false.
                    if (this.ComponentContainerControlBehavior == ComponentFoundationErrorHandlingBehavior.WriteToLog && this.Container.HasErrors)
                    {
                        VeosMessageForwarder.Default.Submit(new StartupFailureMessage(this.Container.LogFilePath));
                    }

                    starter.EvaluateErrors(this.ComponentContainerControlBehavior);
                    // Not reached when evaluation throws, so a later Launch tries to start again.
                    this.launched = true;
                }
            }
        }

        private void SynchronizedGlobally(Action method, int? timeout = default)
        {
            if (method == null)
            {
                return;
            }

            bool enter = false;
            try
            {
                try
                {
                    // A missing or non-positive timeout means waiting forever.
                    enter = this.globalSyncMutex.WaitOne(timeout.HasValue && timeout.Value > 0
                        ? timeout.Value
                        : Timeout.Infinite);

                    if (!enter)
                    {
                        throw new TimeoutException("Timeout waiting for exclusive access");
                    }
                }
                catch (AbandonedMutexException)
                {
                    // Mutex forcibly taken due owning process has terminated without releasing it
                    enter = true;
                }

                method();
            }
            finally
            {
                // Releases only what was acquired; a timeout or a throw before acquiring must not
                // release.
                if (enter)
                {
                    this.globalSyncMutex.ReleaseMutex();
                }
            }
        }

        private void TerminateInternal()
        {
            if (this.Container is ComponentContainer container)
            {
                // This application is stopped and errors evaluated before all references are
                // released, so shutdown errors still reach the handler.
                container.StopSystemComponent(this);
                container.EvaluateErrors(this.ComponentContainerControlBehavior);
            }

            this.Container.ReleaseAll();
            this.launched = false;
            Instances.Remove(this);
        }
    }
}
