/*
 * Holds the widget interface in its own assembly, apart from its implementation.
 */
namespace SeekerFixture
{
    public interface IWidget { }
}
