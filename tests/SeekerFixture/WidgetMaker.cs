/*
 * Provides IWidget through WidgetMaker, whose CreateParts builds the included WidgetPart; the
 * assembly attribute names WidgetMaker as this assembly's component seeker entry point.
 */
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;

[assembly: ComponentSeekerEntryPoint(typeof(SeekerFixture.WidgetMaker))]

namespace SeekerFixture
{
    public class WidgetPart : IWidget { }

    [MultiPortProvider(typeof(IWidget))]
    public class WidgetMaker : ComponentBase
    {
        protected override void ConnectRequiredInternal() { }

        protected override void CreateParts() => this.CreateIncludedComponentPart<WidgetPart>();
    }
}
