// Stand-in for HDRP's CustomPass and CustomPassContext (UnityEngine.Rendering.HighDefinition): a pass a CustomPassVolume sets up once and executes each frame.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    [Serializable]
    public abstract partial class CustomPass
    {
        /// <summary>The commands of this pass's last Execute (set by HDRP's per-frame part).</summary>
        internal CommandBuffer lastExecute;

        protected internal virtual void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd) { }

        protected internal abstract void Execute(CustomPassContext ctx);

        protected internal virtual void Cleanup() { }

        public override string ToString() =>
            GetType().Name + (lastExecute != null ? " executed: " + lastExecute : " not executed");
    }

    /// <summary>What a pass gets each frame: its command buffer and the camera's color and depth buffers.</summary>
    public partial struct CustomPassContext
    {
        public readonly CommandBuffer cmd;
        public readonly RTHandle cameraColorBuffer;
        public readonly RTHandle cameraDepthBuffer;

        internal CustomPassContext(CommandBuffer cmd, RTHandle cameraColorBuffer, RTHandle cameraDepthBuffer)
        {
            this.cmd = cmd;
            this.cameraColorBuffer = cameraColorBuffer;
            this.cameraDepthBuffer = cameraDepthBuffer;
        }
    }
}
