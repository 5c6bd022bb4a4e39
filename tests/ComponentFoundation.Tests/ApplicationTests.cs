/*
 * Checks application-level behavior of VeosApplication: the info it reports, loading a provider
 * from an assembly beside the interfaces, and holding a machine-wide mutex during start and
 * shutdown when transitions are exclusive. ExclusiveApp records, from inside its own startup and
 * shutdown hooks, whether that mutex could be taken at that moment.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using SeekerFixture;
using torneTec.Veos.Components.ComponentFoundation;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using Xunit;

namespace ComponentFoundation.Tests
{
    [MultiPortConsumer(typeof(IWidget))]
    public class WidgetApp : GreeterApp
    {
    }

    public class ExclusiveApp : GreeterApp
    {
        public bool MutexFreeOnStart;

        public bool MutexFreeOnShutDown;

        protected override bool IsExclusiveOnStateTransitions => true;

        protected override void StartupCompletedImpl() => this.MutexFreeOnStart = MutexIsFree();

        protected override void StartShutDownImpl() => this.MutexFreeOnShutDown = MutexIsFree();

        /// <summary>Tries the library's machine-wide mutex from another thread.</summary>
        private static bool MutexIsFree()
        {
            var guid = (GuidAttribute)Attribute.GetCustomAttribute(typeof(VeosApplication).Assembly, typeof(GuidAttribute));
            bool free = false;
            // Mutex ownership is per thread and re-entrant, so a probe on the thread that runs
            // Launch would succeed even while that thread holds the mutex; a separate thread sees
            // whether it is really taken.
            var thread = new Thread(() =>
            {
                using var mutex = new Mutex(false, $"Global\\{{{guid.Value}}}");
                // A zero timeout makes this a probe that returns at once; when it succeeds, the
                // mutex is released so the probe leaves it as it found it.
                free = mutex.WaitOne(0);
                if (free)
                {
                    mutex.ReleaseMutex();
                }
            });
            thread.Start();
            thread.Join();
            return free;
        }
    }

    public class ApplicationTests
    {
        [Fact]
        public void ApplicationInfoComesFromTheApplicationAndTheProcess()
        {
            IApplicationInfo info = new GreeterApp().GetApplicationInfo();

            Assert.Equal((7, 42, "Greeting", "tornetec", Environment.ProcessId),
                (info.MainModuleNumber, info.SubModuleNumber, info.ModuleName, info.ApplicationVendor, info.ProcessId));
            Assert.NotEmpty(info.ProcessName);
        }

        [Fact]
        public void AnImplementationAssemblyBesideTheInterfacesIsLoadedOnDemand()
        {
            var app = new WidgetApp();
            app.Launch();

            IWidget widget = app.Container.GetProvidedComponentPart<IWidget>();

            // Passes only if the part's type was loaded from the SeekerFixture assembly.
            Assert.Equal("SeekerFixture", widget.GetType().Assembly.GetName().Name);
            app.Terminate();
        }

        [Fact]
        public void ExclusiveTransitionsHoldTheMachineWideMutex()
        {
            var app = new ExclusiveApp();

            app.Launch();
            app.Terminate();

            Assert.False(app.MutexFreeOnStart);
            Assert.False(app.MutexFreeOnShutDown);
        }
    }
}
