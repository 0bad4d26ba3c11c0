// Stand-in for Unity's CoreUtils (UnityEngine.Rendering): the render-target and full-screen draw helpers, recorded on the command buffer.
namespace UnityEngine.Rendering
{
    public static partial class CoreUtils
    {
        public static void SetRenderTarget(CommandBuffer cmd, RTHandle colorBuffer, RTHandle depthBuffer) =>
            cmd.RecordTarget(colorBuffer, depthBuffer);

        /// <summary>Draws into the target the command buffer last set.</summary>
        public static void DrawFullScreen(CommandBuffer commandBuffer, Material material, MaterialPropertyBlock properties = null, int shaderPassId = 0) =>
            commandBuffer.RecordDraw("DrawFullScreen", material, properties, shaderPassId, commandBuffer.colorTarget);
    }
}
