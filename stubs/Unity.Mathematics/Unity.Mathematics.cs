// Stand-in for the Unity.Mathematics package: namespace only (src files name it in a using and call none of its members).
namespace Unity.Mathematics
{
    internal static partial class NamespaceMarker
    {
    }
}
