/*
 * Tests message re-submission at startup and the special-service hooks. Chatter and Warner submit
 * the same static message when their startup completes, and the theory counts how often it reaches
 * the forwarder depending on whether a MessageConsumer special service is part of the launch.
 * MessageSink records its ordinary and service hooks in its own log, and FailingApp checks that a
 * failed startup does not block later requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Components.ComponentFoundation.Messages;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;
using Xunit;

namespace ComponentFoundation.Tests
{
    public interface IChatter { }

    public interface IMessageSink { }

    public interface IFailing { }

    [MultiPortProvider(typeof(IChatter))]
    public class Chatter : RecordingComponent
    {
        /// <summary>
        /// One shared instance lets the theory count submissions by reference equality.
        /// </summary>
        public static readonly VeosBaseMessage Said = new ComponentInstantiationFailedMessage("chatter");

        protected override void StartupCompletedImpl() => VeosMessageForwarder.Default.Submit(Said);
    }

    public interface IWarner { }

    [MultiPortProvider(typeof(IWarner))]
    public class Warner : RecordingComponent
    {
        /// <summary>Submits with a type other than Message, as a warning or an error has.</summary>
        protected override void StartupCompletedImpl() => VeosMessageForwarder.Default.Submit(Chatter.Said, (VeosMessageType)1);
    }

    [MultiPortProvider(typeof(IFailing))]
    public class Failing : RecordingComponent
    {
        protected override void StartupCompletedImpl() => throw new InvalidOperationException("start failed");
    }

    [MultiPortProvider(typeof(IMessageSink))]
    public class MessageSink : SpecialServiceComponentBase
    {
        /// <summary>
        /// Kept separate from RecordingComponent.Log because MessageSink derives from
        /// SpecialServiceComponentBase instead.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        public override SpecialComponentService[] Services => new[] { SpecialComponentService.MessageConsumer };

        protected override void ConnectRequiredInternal() => Log.Add("ConnectRequired");

        protected override void CreateParts() { }

        protected override void StartupCompletedImpl() => Log.Add("StartupCompleted");

        protected override void StartShutDownImpl() => Log.Add("ShutDown");

        protected override void InitializeSpecialServiceInternal(SpecialComponentService service) => Log.Add("Initialize " + service);

        protected override void StartSpecialServiceInternal(SpecialComponentService service) => Log.Add("Start " + service);

        protected override void FinalizeSpecialServiceInternal(SpecialComponentService service) => Log.Add("Finalize " + service);
    }

    [MultiPortConsumer(typeof(IChatter))]
    public class ChattyApp : GreeterApp
    {
    }

    [MultiPortConsumer(typeof(IChatter))]
    [MultiPortConsumer(typeof(IMessageSink))]
    public class ConsumedChattyApp : GreeterApp
    {
    }

    [MultiPortConsumer(typeof(IWarner))]
    public class WarnedApp : GreeterApp
    {
    }

    [MultiPortConsumer(typeof(IFailing))]
    public class FailingApp : GreeterApp
    {
    }

    public class SpecialServiceTests
    {
        /// <summary>
        /// Without a consumer the message is expected twice, once as submitted and once submitted
        /// again; with MessageSink in the launch it is seen once; a message submitted with a type
        /// other than Message is counted twice as well.
        /// </summary>
        [Theory]
        [InlineData(typeof(ChattyApp), 2)]
        [InlineData(typeof(ConsumedChattyApp), 1)]
        [InlineData(typeof(WarnedApp), 2)]
        public void StartupMessagesAreSubmittedAgainOnlyWithoutAMessageConsumer(Type appType, int timesSeen)
        {
            // Created by type so the three apps, which differ only in their attributes, share one
            // test body.
            var app = (VeosApplication)Activator.CreateInstance(appType);

            var messages = ErrorHandlingTests.Submitted(app.Launch);

            Assert.Equal(timesSeen, messages.FindAll(message => message == Chatter.Said).Count);
            app.Terminate();
        }

        [Fact]
        public async Task ATransitionAfterAFailedLaunchStillReturns()
        {
            var app = new FailingApp();
            app.Container.SetupLogFilePath(Directory.CreateTempSubdirectory().FullName);
            // FailingApp keeps the default error handling, so the exception from Failing's startup
            // is recorded and Launch returns instead of throwing.
            app.Launch();

            // Run on another task and raced against a 30-second delay so that a hang fails the
            // test instead of blocking the run forever.
            var fetch = Task.Run(() => app.GetSystemComponentInstance<ISystemPart>());

            Assert.Same(fetch, await Task.WhenAny(fetch, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.IsType<SystemPart>(await fetch);
            app.Terminate();
        }

        [Fact]
        public void SpecialServicesRunInTheirPhasesForTheServicesListed()
        {
            MessageSink.Log.Clear();
            var app = new ConsumedChattyApp();

            app.Launch();
            app.Terminate();
            // A fresh sink is called directly with a service it does not list; the expected log
            // has no entries for it, so those calls add nothing.
            var sink = new MessageSink();
            sink.InitializeSpecialService(SpecialComponentService.ApplicationEnvironmentProvider);
            sink.StartSpecialService(SpecialComponentService.ApplicationEnvironmentProvider);
            sink.FinalizeSpecialService(SpecialComponentService.ApplicationEnvironmentProvider);

            // The service initializes after the connect phase and before startup completes, starts
            // after startup completes, and finalizes before shutdown begins.
            Assert.Equal(
                new[]
                {
                    "ConnectRequired", "Initialize MessageConsumer", "StartupCompleted", "Start MessageConsumer",
                    "Finalize MessageConsumer", "ShutDown"
                },
                MessageSink.Log);
        }
    }
}
