// Stand-in for Kittehface.Framework20: Room Randomizer names the namespace in a using and calls nothing in it.
namespace Kittehface.Framework20
{
    internal static class NamespaceMarker { }
}
