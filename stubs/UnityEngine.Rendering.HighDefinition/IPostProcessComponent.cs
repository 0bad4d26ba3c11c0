// Stand-in for Unity's IPostProcessComponent (UnityEngine.Rendering.HighDefinition): a post-process override that says whether it renders this frame.
namespace UnityEngine.Rendering.HighDefinition
{
    public partial interface IPostProcessComponent
    {
        bool IsActive();
    }
}
