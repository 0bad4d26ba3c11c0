// Stand-in for HDRP's HDCamera (UnityEngine.Rendering.HighDefinition): the camera handed to custom post processes; no caller reads it.
namespace UnityEngine.Rendering.HighDefinition
{
    public partial class HDCamera
    {
    }
}
