// Stand-in for HDRP's per-frame work (UnityEngine.Rendering.HighDefinition): after LateUpdate, runs the custom passes and custom post processes of the active volumes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// Each frame: each active CustomPassVolume's passes get Setup once and Execute; then, for each
    /// active Volume, each active CustomPostProcessVolumeComponent of its profile gets Setup once
    /// and, while IsActive() is true, Render (in injection-point order, each reading the previous
    /// one's output). Setup comes first because IsActive depends on what Setup makes. When the
    /// volume is destroyed, its components and passes get Cleanup. The camera targets are 1920x1080
    /// scaled by the dynamic-resolution scaler.
    /// </summary>
    internal static partial class HDRenderPipeline
    {
        /// <summary>
        /// The camera targets are always 1920x1080 here, times the scaler's fraction. Real HDRP
        /// sizes them from the camera's own pixel size.
        /// </summary>
        private const int ScreenWidth = 1920;
        private const int ScreenHeight = 1080;

        private static readonly Dictionary<CustomPostProcessVolumeComponent, Volume> s_SetUpComponents =
            new Dictionary<CustomPostProcessVolumeComponent, Volume>(ReferenceEqualityComparer.Instance);
        private static readonly Dictionary<CustomPass, CustomPassVolume> s_SetUpPasses =
            new Dictionary<CustomPass, CustomPassVolume>(ReferenceEqualityComparer.Instance);
        private static readonly HDCamera s_Camera = new HDCamera();
        private static RTHandle s_ColorA;
        private static RTHandle s_ColorB;
        private static RTHandle s_Depth;

        // Registered when the stand-in assembly loads, so the frame hook and the reset of the
        // dynamic-resolution scaler exist before any volume does.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            EngineLoop.AfterLateUpdate += RenderFrame;
            EngineLoop.SceneReset += Reset;
        }

        private static void Reset()
        {
            s_SetUpComponents.Clear();
            s_SetUpPasses.Clear();
            s_ColorA = s_ColorB = s_Depth = null;
            DynamicResolutionHandler.Reset();
        }

        private static void RenderFrame()
        {
            EnsureCameraTargets();
            RTHandle source = s_ColorA;
            RTHandle destination = s_ColorB;

            foreach (CustomPassVolume passVolume in Object.FindObjectsOfType<CustomPassVolume>())
            {
                if (!passVolume.isActiveAndEnabled)
                    continue;

                foreach (CustomPass pass in passVolume.customPasses)
                {
                    if (pass == null)
                        continue;

                    var cmd = new CommandBuffer { name = pass.GetType().Name };
                    if (!s_SetUpPasses.ContainsKey(pass))
                    {
                        s_SetUpPasses[pass] = passVolume;
                        // The stub hands Setup a default render context. Real HDRP passes the live
                        // ScriptableRenderContext of the frame.
                        pass.Setup(default, cmd);
                    }

                    pass.Execute(new CustomPassContext(cmd, source, s_Depth));
                    pass.lastExecute = cmd;
                }
            }

            var components = new List<(CustomPostProcessVolumeComponent component, Volume volume)>();
            foreach (Volume volume in Object.FindObjectsOfType<Volume>())
            {
                if (!volume.isActiveAndEnabled || volume.profile == null)
                    continue;

                // Real HDRP renders a custom post process from the volume stack, which holds one
                // instance per type with the volumes' values blended. This stub takes each
                // profile's own component object and blends nothing.
                foreach (VolumeComponent component in volume.profile.components)
                {
                    if (component is CustomPostProcessVolumeComponent custom && custom.active &&
                        components.All(c => c.component != custom))
                        components.Add((custom, volume));
                }
            }

            // Real HDRP runs only custom post processes listed in the custom post process order of
            // its global settings, in that list's order within each injection point. This stub
            // runs every active one it found, ordered only by injection point.
            foreach (var (component, volume) in components.OrderBy(c => c.component.injectionPoint))
            {
                if (!s_SetUpComponents.ContainsKey(component))
                {
                    s_SetUpComponents[component] = volume;
                    component.Setup();
                }

                if (component is IPostProcessComponent postProcess && postProcess.IsActive())
                {
                    var cmd = new CommandBuffer { name = component.GetType().Name };
                    component.Render(cmd, s_Camera, source, destination);
                    component.lastRender = cmd;
                    (source, destination) = (destination, source);
                }
                else
                {
                    component.lastRender = null;
                }
            }

            CleanupDestroyedVolumes();
        }

        private static void CleanupDestroyedVolumes()
        {
            foreach (var entry in s_SetUpComponents.Where(e => e.Value == null).ToList())
            {
                s_SetUpComponents.Remove(entry.Key);
                entry.Key.Cleanup();
            }

            foreach (var entry in s_SetUpPasses.Where(e => e.Value == null).ToList())
            {
                s_SetUpPasses.Remove(entry.Key);
                entry.Key.Cleanup();
            }
        }

        private static void EnsureCameraTargets()
        {
            float scale = DynamicResolutionHandler.CurrentScale();
            int width = Mathf.Max(1, Mathf.RoundToInt(ScreenWidth * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(ScreenHeight * scale));
            if (s_ColorA != null && s_ColorA.rt != null && s_ColorA.rt.width == width && s_ColorA.rt.height == height)
                return;

            s_ColorA?.Release();
            s_ColorB?.Release();
            s_Depth?.Release();
            var color = new RenderTextureDescriptor { width = width, height = height, msaaSamples = 1 };
            var depth = new RenderTextureDescriptor { width = width, height = height, msaaSamples = 1, depthBufferBits = 32 };
            s_ColorA = Alloc(ref color, "CameraColor A");
            s_ColorB = Alloc(ref color, "CameraColor B");
            s_Depth = Alloc(ref depth, "CameraDepth");
        }

        private static RTHandle Alloc(ref RenderTextureDescriptor descriptor, string name) =>
            RTHandles.Alloc(ref descriptor, FilterMode.Bilinear, TextureWrapMode.Clamp, false, 1, 0f, name);
    }
}
