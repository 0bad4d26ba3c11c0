// Stand-in for Unity's ScriptableRenderContext (UnityEngine.Rendering): the render context handed to a custom pass's Setup; holds nothing.
namespace UnityEngine.Rendering
{
    public partial struct ScriptableRenderContext
    {
    }
}
