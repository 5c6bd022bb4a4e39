/*
 * Builds a small application out of components that declare, through port attributes, the
 * interfaces they provide and consume. ExampleApp consumes IGreeter and IMessagePrinter, Greeter
 * provides IGreeter and consumes IClock, and Clock provides IClock. Each component creates its
 * part in CreateParts, and a consumer fetches the parts it needs from the shared container in
 * ConnectRequiredInternal, which is how GreeterPart gets its clock. Main launches, prints the
 * application info, fetches and then destroys the DiceRoller system component, and terminates.
 */
using System;
using torneTec.Veos.Components.ComponentFoundation;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Libraries.VeosCore.MessageHandling;

namespace Example
{
    public interface IClock { DateTime Now { get; } }

    public interface IGreeter { string Greet(string name); }

    public interface IDiceRoller { int Roll(); }

    public interface IMessagePrinter { }

    public class ClockPart : IClock
    {
        public DateTime Now => DateTime.Now;
    }

    public class GreeterPart : IGreeter
    {
        /// <summary>
        /// Stays null until Greeter.ConnectRequiredInternal assigns it, so calling Greet before
        /// then throws a NullReferenceException.
        /// </summary>
        public IClock Clock { get; set; }

        /// <summary>
        /// The HH:mm format gives a 24-hour time, so at 14:05 with the name "user" this returns
        /// "Hello user, it is 14:05.".
        /// </summary>
        public string Greet(string name) => $"Hello {name}, it is {this.Clock.Now:HH:mm}.";
    }

    public class DiceRollerPart : IDiceRoller
    {
        /// <summary>
        /// The upper bound of Next is exclusive, so a roll is 1 to 6.
        /// </summary>
        public int Roll() => Random.Shared.Next(1, 7);
    }

    public class MessagePrinterPart : IMessagePrinter { }

    [MultiPortProvider(typeof(IClock))]
    public class Clock : ComponentBase
    {
        protected override void CreateParts() => this.CreateIncludedComponentPart<ClockPart>();

        protected override void ConnectRequiredInternal() { }

        protected override void StartupCompletedImpl() => Console.WriteLine("Clock: StartupCompleted");

        protected override void StartShutDownImpl() => Console.WriteLine("Clock: StartShutDown");
    }

    [MultiPortProvider(typeof(IGreeter))]
    [MultiPortConsumer(typeof(IClock))]
    public class Greeter : ComponentBase
    {
        private GreeterPart part;

        protected override void CreateParts() => this.part = this.CreateIncludedComponentPart<GreeterPart>();

        /// <summary>
        /// Runs in the connect phase, after every component's parts were created, so the container
        /// can hand out the IClock part that Clock created.
        /// </summary>
        protected override void ConnectRequiredInternal() => this.part.Clock = this.Container.GetProvidedComponentPart<IClock>();

        protected override void StartupCompletedImpl() => Console.WriteLine("Greeter: StartupCompleted");

        protected override void StartShutDownImpl() => Console.WriteLine("Greeter: StartShutDown");
    }

    [MultiPortProvider(typeof(IDiceRoller))]
    public class DiceRoller : SystemComponentBase
    {
        protected override void CreateParts() => this.CreateIncludedComponentPart<DiceRollerPart>();

        protected override void ConnectRequiredInternal() { }

        protected override void StartupCompletedImpl() => Console.WriteLine("DiceRoller: StartupCompleted");

        protected override void StartShutDownImpl() => Console.WriteLine("DiceRoller: StartShutDown");
    }

    [MultiPortProvider(typeof(IMessagePrinter))]
    public class MessagePrinter : SpecialServiceComponentBase
    {
        /// <summary>
        /// Listing MessageConsumer is what makes the service methods below run for this component
        /// during launch and terminate.
        /// </summary>
        public override SpecialComponentService[] Services => new[] { SpecialComponentService.MessageConsumer };

        protected override void CreateParts() => this.CreateIncludedComponentPart<MessagePrinterPart>();

        protected override void ConnectRequiredInternal() { }

        protected override void InitializeSpecialServiceInternal(SpecialComponentService service)
        {
            Console.WriteLine("MessagePrinter: subscribing to messages");
            // Default is a static instance, so this handler keeps the component reachable and
            // printing until FinalizeSpecialServiceInternal removes it.
            VeosMessageForwarder.Default.MessageSubmitted += this.Print;
        }

        protected override void StartSpecialServiceInternal(SpecialComponentService service) { }

        protected override void FinalizeSpecialServiceInternal(SpecialComponentService service)
        {
            Console.WriteLine("MessagePrinter: unsubscribing");
            VeosMessageForwarder.Default.MessageSubmitted -= this.Print;
        }

        private void Print(object sender, VeosBaseMessageEventArgs e) => Console.WriteLine("Message: " + e.Message);
    }

    [MultiPortConsumer(typeof(IGreeter))]
    [MultiPortConsumer(typeof(IMessagePrinter))]
    public class ExampleApp : VeosApplication
    {
        /// <summary>
        /// These values come back through GetApplicationInfo, so Main prints them as "Example
        /// 12.1".
        /// </summary>
        protected override void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName)
        {
            mainModule = 12;
            subModule = 1;
            moduleName = "Example";
        }

        protected override void StartupCompletedImpl()
        {
            Console.WriteLine("ExampleApp: StartupCompleted");
            // Runs after the components' own startup has completed, so the greeter part is already
            // connected to its clock.
            Console.WriteLine(this.Container.GetProvidedComponentPart<IGreeter>().Greet("user"));
        }

        protected override void StartShutDownImpl() => Console.WriteLine("ExampleApp: StartShutDown");
    }

    public static class Program
    {
        public static void Main()
        {
            var app = new ExampleApp();
            Console.WriteLine("-- Launch");
            app.Launch();

            IApplicationInfo info = app.GetApplicationInfo();
            Console.WriteLine($"-- Application {info.ModuleName} {info.MainModuleNumber}.{info.SubModuleNumber} by {info.ApplicationVendor}, process {info.ProcessName} ({info.ProcessId})");

            Console.WriteLine("-- System component");
            IDiceRoller dice = app.GetSystemComponentInstance<IDiceRoller>();
            Console.WriteLine("Rolled " + dice.Roll());
            app.DestroySystemComponentInstance<IDiceRoller>();

            Console.WriteLine("-- Terminate");
            // Shuts down the application before its components, and consumers before their
            // providers, so the shutdown lines print in that order.
            app.Terminate();
        }
    }
}
