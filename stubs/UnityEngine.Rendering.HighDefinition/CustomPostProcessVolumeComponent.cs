// Stand-in for HDRP's CustomPostProcessVolumeComponent and CustomPostProcessInjectionPoint (UnityEngine.Rendering.HighDefinition): a volume override HDRP sets up once and renders each frame.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>Where in the frame a custom post process runs, in the frame's order.</summary>
    public enum CustomPostProcessInjectionPoint
    {
        BeforeTAA,
        BeforePostProcess,
        AfterPostProcess,
    }

    [Serializable]
    public abstract partial class CustomPostProcessVolumeComponent : VolumeComponent
    {
        /// <summary>The commands of this component's last Render (set by HDRP's per-frame part).</summary>
        internal CommandBuffer lastRender;

        public virtual CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;

        public virtual void Setup() { }

        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);

        public virtual void Cleanup() { }

        public override string ToString() =>
            base.ToString() + (lastRender != null ? " rendered: " + lastRender : " not rendered");
    }
}
