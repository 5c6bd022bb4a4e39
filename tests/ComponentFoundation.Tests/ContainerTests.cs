/*
 * Covers the component container and part lookup: how a component's parts are found by type, what
 * happens when a part constructor throws, how ComponentParameters fall back to defaults, and how
 * the container creates, caches and releases component instances. It reuses Greeter, Clock,
 * GreeterApp and RecordingComponent from the life-cycle tests.
 */
using System;
using torneTec.Veos.Components;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Exceptions;
using Xunit;

namespace ComponentFoundation.Tests
{
    public interface IPartHolder { }

    public class BasePart { }

    public class DerivedPart : BasePart { }

    public class ThrowingPart
    {
        public ThrowingPart() => throw new InvalidOperationException("no part");
    }

    [MultiPortProvider(typeof(IPartHolder))]
    public class PartHolder : RecordingComponent
    {
        /// <summary>
        /// Registers two parts so lookups can be tried by exact class, by base class and by
        /// implemented interface.
        /// </summary>
        protected override void CreateParts()
        {
            this.CreateIncludedComponentPart<GreeterPart>();
            this.CreateIncludedComponentPart<DerivedPart>();
        }
    }

    public class ThrowingPartHolder : RecordingComponent
    {
        /// <summary>
        /// Parts are created while the component is being constructed, so the thrown exception
        /// surfaces from the new ThrowingPartHolder() call in the test.
        /// </summary>
        protected override void CreateParts() => this.CreateIncludedComponentPart<ThrowingPart>();
    }

    public class NamedParameters : ComponentParameters
    {
        private string name;

        public string Name
        {
            // Reads fall back to "unset" while the field is null, so a fresh instance reports
            // "unset".
            get => this.GetValueOrDefault(this.name, "unset");
            // Writing null stores "fallback" instead, so after any null assignment the getter
            // returns "fallback", not "unset".
            set => this.SetValueOrDefault(ref this.name, value, "fallback");
        }

        public override void Initialize() { }
    }

    public class ContainerTests
    {
        [Fact]
        public void PartsAreFoundByExactTypeBaseClassOrInterface()
        {
            var holder = (ComponentBase)new GreeterApp().Container.CreateOrGetExistingComponent<IPartHolder>();

            Assert.IsType<DerivedPart>(holder.GetComponentPart<DerivedPart>());
            Assert.IsType<DerivedPart>(holder.GetComponentPart<BasePart>());
            Assert.IsType<GreeterPart>(holder.GetComponentPart<IGreeter>());
            // ClockPart is a real part type, but PartHolder never created one, so the lookup
            // yields null rather than throwing.
            Assert.Null(holder.GetComponentPart<ClockPart>());
        }

        [Fact]
        public void APartWhoseConstructorThrowsNamesTheComponent()
        {
            var error = Assert.Throws<CreateIncludedComponentPartException>(() => new ThrowingPartHolder());

            Assert.Contains(nameof(ThrowingPartHolder), error.Message);
        }

        [Fact]
        public void ParametersStoreTheValueOrTheDefaultForNull()
        {
            var parameters = new NamedParameters();

            Assert.Equal("unset", parameters.Name);
            parameters.Name = null;
            Assert.Equal("fallback", parameters.Name);
            parameters.Name = "given";
            Assert.Equal("given", parameters.Name);
            parameters.Name = null;
            Assert.Equal("fallback", parameters.Name);
        }

        [Fact]
        public void TheContainerCreatesOnceFindsExactInstancesAndReleasesAll()
        {
            IComponentContainer container = new GreeterApp().Container;

            IComponent greeter = container.CreateOrGetExistingComponent<IGreeter>();

            Assert.IsType<Greeter>(greeter);
            Assert.Same(greeter, container.CreateOrGetExistingComponent<IGreeter>());
            Assert.Same(greeter, container.GetExistingInstance<Greeter>());
            // Lookup by instance type is exact: the abstract base RecordingComponent does not
            // match the Greeter instance.
            Assert.Null(container.GetExistingInstance<RecordingComponent>());
            // Requesting a concrete class instead of an interface is rejected.
            Assert.Throws<ArgumentException>(() => container.CreateOrGetExistingComponent<Greeter>());
            // Cleared here so the assertions see only what ReleaseAll logs; Clock appears because
            // it was created as Greeter's IClock provider.
            RecordingComponent.Log.Clear();
            container.ReleaseAll();
            Assert.Contains("ShutDown Greeter", RecordingComponent.Log);
            Assert.Contains("ShutDown Clock", RecordingComponent.Log);
            Assert.Null(container.GetExistingInstance<Greeter>());
        }

        [Fact]
        public void PortAttributesRejectNullAndClasses()
        {
            Assert.Throws<ArgumentNullException>(() => new MultiPortProviderAttribute(null));
            Assert.Throws<ArgumentException>(() => new MultiPortProviderAttribute(typeof(Greeter)));
            Assert.Throws<ArgumentNullException>(() => new MultiPortConsumerAttribute(null));
            Assert.Throws<ArgumentException>(() => new MultiPortConsumerAttribute(typeof(Greeter)));
        }
    }
}
