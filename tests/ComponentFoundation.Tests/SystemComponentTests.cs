/*
 * Tests that system components are started when first requested and shut down when destroyed,
 * using SystemProvider's entries in the shared RecordingComponent log, and how unresolved or
 * non-system interfaces fail.
 */
using System.IO;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;
using Xunit;

namespace ComponentFoundation.Tests
{
    public interface ISystemPart { }

    public class SystemPart : ISystemPart { }

    /// <summary>
    /// The attribute names ISystemPart as the port this provider serves, and CreateParts builds the
    /// SystemPart the test expects back.
    /// </summary>
    [MultiPortProvider(typeof(ISystemPart))]
    public class SystemProvider : SystemComponentBase
    {
        protected override void ConnectRequiredInternal() { }

        protected override void CreateParts() => this.CreateIncludedComponentPart<SystemPart>();

        protected override void StartupCompletedImpl()
        {
            RecordingComponent.Log.Add("Started " + this.Name);
            VeosMessageForwarder.Default.Submit(Chatter.Said);
        }

        protected override void StartShutDownImpl() => RecordingComponent.Log.Add("ShutDown " + this.Name);
    }

    public class SystemComponentTests
    {
        [Fact]
        public void ASystemComponentIsStartedOnDemandAndShutDownWhenDestroyed()
        {
            var app = new GreeterApp();
            app.Launch();
            // Clearing after Launch drops any entries written during launch, so the assertion
            // below sees just those caused by the get and destroy calls.
            RecordingComponent.Log.Clear();

            Assert.IsType<SystemPart>(app.GetSystemComponentInstance<ISystemPart>());
            app.DestroySystemComponentInstance<ISystemPart>();

            Assert.Equal(new[] { "Started SystemProvider", "ShutDown SystemProvider" }, RecordingComponent.Log);
            app.Terminate();
        }

        [Fact]
        public void GetSystemComponentInstanceRejectsMissingAndNonSystemImplementations()
        {
            var app = new GreeterApp();
            // The log path is set first so that the message asserted below lands in a file the
            // test can read.
            app.Container.SetupLogFilePath(Directory.CreateTempSubdirectory().FullName);

            Assert.Throws<ComponentInstantiationErrorException>(() => app.GetSystemComponentInstance<IMissing>());
            // IGreeter gives null rather than an exception, with the reason written to the log.
            Assert.Null(app.GetSystemComponentInstance<IGreeter>());
            Assert.Contains("No implementation for " + typeof(IGreeter).FullName, File.ReadAllText(app.Container.LogFilePath));
        }
    }
}
