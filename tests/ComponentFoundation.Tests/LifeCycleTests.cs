/*
 * Defines the shared test components and checks the order of life-cycle calls. Every
 * RecordingComponent hook appends "<phase> <Name>" to one static Log, so a test clears the log and
 * compares it with the expected sequence. GreeterApp consumes IGreeter, Greeter provides it and
 * consumes IClock, and Clock provides IClock, giving a two-level chain. Refuser and StrictApp add
 * a component that refuses shutdown and an app whose errors throw.
 */
using System.Collections.Generic;
using System.IO;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComponentFoundation.Tests
{
    public interface IGreeter { }

    public interface IClock { }

    public class GreeterPart : IGreeter { }

    public class ClockPart : IClock { }

    /// <summary>
    /// Name is the class name in the expected logs, such as "Clock" or "GreeterApp".
    /// </summary>
    public abstract class RecordingComponent : ComponentBase
    {
        public static readonly List<string> Log = new List<string>();

        protected override void ConnectRequiredInternal() => Log.Add("ConnectRequired " + this.Name);

        protected override void CreateParts() { }

        protected override void SetupParameters() => Log.Add("SetupParameters " + this.Name);

        protected override void InitializeComponentsImpl() => Log.Add("Initialize " + this.Name);

        protected override void PrepareToStartImpl() => Log.Add("Prepare " + this.Name);

        protected override void StartupCompletedImpl() => Log.Add("Started " + this.Name);

        protected override void StartShutDownImpl() => Log.Add("ShutDown " + this.Name);
    }

    [MultiPortProvider(typeof(IGreeter))]
    [MultiPortConsumer(typeof(IClock))]
    public class Greeter : RecordingComponent
    {
        protected override void CreateParts() => this.CreateIncludedComponentPart<GreeterPart>();
    }

    [MultiPortProvider(typeof(IClock))]
    public class Clock : RecordingComponent
    {
        protected override void CreateParts() => this.CreateIncludedComponentPart<ClockPart>();
    }

    [MultiPortConsumer(typeof(IGreeter))]
    public class GreeterApp : VeosApplication
    {
        protected override void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName)
        {
            mainModule = 7;
            subModule = 42;
            moduleName = "Greeting";
        }

        protected override void StartupCompletedImpl() => RecordingComponent.Log.Add("Started " + this.Name);

        protected override void StartShutDownImpl() => RecordingComponent.Log.Add("ShutDown " + this.Name);
    }

    public interface IRefuser { }

    [MultiPortProvider(typeof(IRefuser))]
    public class Refuser : RecordingComponent
    {
        protected override bool ShutDownRequestImpl() => false;
    }

    public abstract class StrictApp : GreeterApp
    {
        protected override ComponentFoundationErrorHandlingBehavior ComponentContainerControlBehavior
            => ComponentFoundationErrorHandlingBehavior.ThrowException;
    }

    [MultiPortConsumer(typeof(IRefuser))]
    public class RefusedApp : StrictApp
    {
    }

    public class LifeCycleTests
    {
        [Fact]
        public void LaunchStartsProvidersBeforeConsumersAndHandsOutTheirParts()
        {
            RecordingComponent.Log.Clear();
            var app = new GreeterApp();

            app.Launch();
            // The second Launch is expected to add nothing, since the expected log lists each step
            // once.
            app.Launch();

            // Each phase runs for all components before the next begins, and within a phase the
            // provider Clock comes before its consumer Greeter; the application's own startup
            // comes last.
            Assert.Equal(
                new[]
                {
                    "SetupParameters Clock", "Initialize Clock", "SetupParameters Greeter", "Initialize Greeter",
                    "ConnectRequired Clock", "ConnectRequired Greeter", "Prepare Clock", "Prepare Greeter",
                    "Started Clock", "Started Greeter", "Started GreeterApp"
                },
                RecordingComponent.Log);
            Assert.IsType<GreeterPart>(app.Container.GetProvidedComponentPart<IGreeter>());
            var greeter = (Greeter)app.Container.GetExistingInstance<Greeter>();
            Assert.Same(app, greeter.Application);
            Assert.Same(app.Container, greeter.Container);
            app.Terminate();
        }

        [Fact]
        public void TerminateShutsConsumersDownBeforeTheirProviders()
        {
            var app = new GreeterApp();
            app.Launch();
            RecordingComponent.Log.Clear();

            app.Terminate();

            // Shutdown runs in reverse: the application first, then Greeter, then the Clock it
            // depends on.
            Assert.Equal(new[] { "ShutDown GreeterApp", "ShutDown Greeter", "ShutDown Clock" }, RecordingComponent.Log);
        }

        [Fact]
        public void AComponentRefusingShutdownStopsItAndTheRefusalIsReported()
        {
            var app = new RefusedApp();
            app.Container.SetupLogFilePath(Directory.CreateTempSubdirectory().FullName);
            app.Launch();
            RecordingComponent.Log.Clear();

            // With ThrowException behavior the refusal surfaces as an exception whose error texts
            // name ComponentTransitionRequestFailureException.
            var error = Assert.Throws<ComponentInstantiationErrorException>(() => app.Terminate());

            Assert.Contains(error.Errors, text => text.Contains(typeof(ComponentTransitionRequestFailureException).FullName));
            // An empty log means no StartShutDown hook ran, not even the application's, so the
            // refusal stops shutdown before any component is told to shut down.
            Assert.Empty(RecordingComponent.Log);
        }
    }
}
