// Stands in for the Facepunch.Steamworks namespace, which the game imports but takes no type from.
namespace Facepunch.Steamworks
{
    /// <summary>Only makes the namespace exist in the compiled stand-in.</summary>
    internal static class NamespaceMarker
    {
    }
}
