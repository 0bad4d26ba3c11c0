// Stand-in for HDRP's HDUtils (UnityEngine.Rendering.HighDefinition): full-screen draw and camera blit, recorded on the command buffer.
namespace UnityEngine.Rendering.HighDefinition
{
    public static partial class HDUtils
    {
        public static void DrawFullScreen(CommandBuffer cmd, Material material, RTHandle colorBuffer, MaterialPropertyBlock properties = null, int shaderPassId = 0) =>
            cmd.RecordDraw("DrawFullScreen", material, properties, shaderPassId, colorBuffer);

        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination) =>
            cmd.RecordBlit(source, destination);
    }
}
