/*
 * Drives the volume effects, their animators, the raymarching custom pass and forced dynamic
 * resolution through Host.Run item lists. Each test then checks either the text the run returns,
 * which records passes, targets, sizes and shader properties, or the scene components the run left
 * behind. Shared arrays such as BlurVolume and Lens are extended with With, so each test adds only
 * its own animator and settings. Some tests keep stepping that same scene with Frames or change
 * Time.timeScale afterward, so their assertions rest on the state the preceding run left.
 */
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs, run from the host as by hand: volume effects, their animators, the custom pass, dynamic resolution.</summary>
    public class RenderPipelineJobTests
    {
        /// <summary>
        /// Counts literal, non-overlapping occurrences; Regex.Escape stops characters such as "."
        /// or "(" in part from acting as pattern syntax.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        /// <summary>
        /// The TransitionBlur stays at its defaults here, so whatever animator a test adds is what
        /// sets it.
        /// </summary>
        private static readonly string[] BlurVolume = { "+Fx", "Volume", "profile=new", "profile.components.0=new:TransitionBlur" };

        [Fact]
        public void TransitionBlurAnimator_drives_strength_on_a_triangle_wave_and_Render_records_the_blur_passes()
        {
            // 0.5 s into a 1.5 s cycle: the wave is at 2/3, strength = Ease(2/3); radius = 6 * strength * 3, x3 in round three.
            var output = Host.Run(With(BlurVolume, "TransitionBlurAnimator", "volume=#Fx", "@30"));
            var blur = Effect<TransitionBlur>();
            Assert.True(blur.enabled.value);
            Assert.Equal(Ease(2f / 3f), blur.strength.value, 3);
            // Only the Volume line is counted, so passes printed elsewhere in the output cannot
            // change the count.
            string volumeLine = Regex.Match(output, "  Volume: .*").Value;
            Assert.Equal(13, Count(volumeLine, "pass 0 -> TransitionBlur Temp")); // the copy, then 3 rounds of 4
            Assert.Contains("pass 1 -> CameraColor B 1920x1080", output);
            // Worked: 6 × 0.740741 × 3 × 3 = 40.0 for the third round, so _Blend matches the eased
            // strength checked above.
            Assert.Contains("_Blend=0.740741, _BlurDirection=(-0.71, 0.71, 0.00, 0.00), _BlurRadius=40,", output);
            // The last pass combines the blurred Temp A with the untouched CameraColor A and
            // writes CameraColor B, rather than drawing over its source.
            Assert.Contains("_BlurTexture='TransitionBlur Temp A', _InputTexture='CameraColor A'", output);
        }

        [Fact]
        public void TransitionBlurAnimator_restarts_each_loop_at_zero_and_without_loop_stops_disabled()
        {
            Host.Run(With(BlurVolume, "TransitionBlurAnimator", "volume=#Fx", "cycleDuration=1", "@75"));
            // The loop restarted after frame 61 (60 steps of 1/60 s fall just short of 1 s), so 14 frames in.
            Assert.Equal(Ease(1f - System.Math.Abs(14f / 60f * 2f - 1f)), Effect<TransitionBlur>().strength.value, 3);

            // With loop=false, 70 frames run past the single 60-frame cycle, after which the blur
            // is left disabled at strength 0 and the volume skips it.
            var output = Host.Run(With(BlurVolume, "TransitionBlurAnimator", "volume=#Fx", "cycleDuration=1", "loop=false", "@70"));
            Assert.Contains("TransitionBlur {enabled=False (override), strength=0 (override),", output);
            Assert.Contains("} not rendered", output);
        }

        [Fact]
        public void TransitionBlur_is_cleaned_up_when_its_volume_is_destroyed()
        {
            // Enabled and strength are set straight on the profile with no animator, so one frame
            // is enough for the effect to be active.
            Host.Run(With(BlurVolume, "profile.components.0.enabled.value=true", "profile.components.0.strength.value=0.5", "@1"));
            var blur = Effect<TransitionBlur>();
            Assert.True(blur.IsActive());
            // Object.Destroy takes effect at the end of the frame, so the two frames stepped
            // afterward let the destruction and the effect's cleanup run before the check.
            Object.Destroy(GameObject.Find("Fx"));
            Frames(2);
            Assert.False(blur.IsActive()); // Cleanup dropped the material
        }

        [Fact]
        public void ForceDynamicResolution_scales_the_camera_targets_and_reads_Percentage_each_frame()
        {
            // A single iteration keeps one blur round, so the radius is not tripled again as in
            // the animator test.
            var blur = new[] { "+Fx", "Volume", "profile=new", "profile.components.0=new:TransitionBlur", "profile.components.0.enabled.value=true",
                               "profile.components.0.strength.value=0.5", "profile.components.0.iterations.value=1" };
            // At 50 percent the 1920x1080 camera targets shrink to 960x540, and the blur's
            // temporary target follows the scaled size.
            var half = Host.Run(With(blur, "+Res", "Code.General.ForceDynamicResolution", "Percentage=50", "@1"));
            Assert.Contains("pass 0 -> TransitionBlur Temp A 960x540", half);
            Assert.Contains("_BlurRadius=9,", half); // strength 0.5, maxRadius 6, downsample 3

            // One run holds Percentage at 50 for a frame and then at 25 for another; 480x270 is 25
            // percent of 1920x1080, so the new value was read on the later frame.
            var quarter = Host.Run(With(blur, "+Res", "Code.General.ForceDynamicResolution", "Percentage=50", "@1", "Percentage=25", "@1"));
            Assert.Contains("pass 0 -> TransitionBlur Temp A 480x270", quarter);
            Assert.Contains("pass 1 -> CameraColor B 480x270", quarter);
        }

        [Fact]
        public void Nebula_Render_copies_the_parameters_and_clamps_the_raymarch_range()
        {
            var output = Host.Run("+Fx", "Volume", "profile=new",
                                  "profile.components.0=new:NebulaFlow", "profile.components.0.enabled.value=true",
                                  "profile.components.0.nearDistance.value=-5", "profile.components.0.farDistance.value=-2",
                                  "profile.components.1=new:NebulaSingleField", "profile.components.1.enabled.value=true",
                                  "profile.components.1.nearDistance.value=10", "profile.components.1.farDistance.value=40", "@3");
            // nearDistance −5 is raised to 0 and farDistance −2 to 0.001, keeping far above near;
            // _FrameIndex equals the three frames run.
            Assert.Contains("_FarDistance=0.001, _FlowDirection=(0.15, 0.03, 0.08, 0.00), _FlowSpeed=1, _FrameIndex=3,", output);
            Assert.Contains("_NearDistance=0, _StepCount=48,", output);
            Assert.Contains("DrawFullScreen 'Hidden/Shader/NebulaFlow' pass 0 -> CameraColor B 1920x1080", output);
            // The second effect reads the first one's output.
            Assert.Contains("DrawFullScreen 'Hidden/Shader/NebulaSingleField' pass 0 -> CameraColor A 1920x1080", output);
            Assert.Contains("_FarDistance=40,", output);
            // Unlike the Improved variant below, NebulaSingleField still draws with
            // _OpacityTexture null, and its in-range distances 10 and 40 pass through unchanged.
            Assert.Contains("_InputTexture='CameraColor B', _Intensity=1, _NearDistance=10, _NoiseScale=0.03, _OpacityTexture=null, _StepCount=64, _UseEmissionGradient=0,", output);
        }

        [Fact]
        public void Nebula_layers_pass_the_frame_through_without_a_usable_opacity_texture()
        {
            var output = Host.Run("+Fx", "Volume", "profile=new",
                                  "profile.components.0=new:NebulaSingleFieldImproved", "profile.components.0.enabled.value=true",
                                  "profile.components.1=new:NebulaVolumeField", "profile.components.1.enabled.value=true",
                                  "profile.components.1.opacityTexture3D.value=new:Texture2D", "@1");
            Assert.Contains("debugMode=0} not rendered", output); // Improved: IsActive needs the texture
            // Given a Texture2D where opacityTexture3D expects a volume texture, the volume layer
            // records only a blit from CameraColor A to B.
            Assert.Contains("CommandBuffer 'NebulaVolumeField' [Blit CameraColor A 1920x1080 -> CameraColor B 1920x1080]", output);

            // Same stack, now with a named opacity texture on the Improved layer and a real
            // Texture3D on the volume layer, so both draw.
            var drawn = Host.Run("+Fx", "Volume", "profile=new",
                                 "profile.components.0=new:NebulaSingleFieldImproved", "profile.components.0.enabled.value=true",
                                 "profile.components.0.opacityTexture.value=new:Texture2D", "profile.components.0.opacityTexture.value.name=Opacity",
                                 "profile.components.1=new:NebulaVolumeField", "profile.components.1.enabled.value=true",
                                 "profile.components.1.opacityTexture3D.value=new:Texture3D", "@1");
            Assert.Contains("_DetailTexture='Opacity'", drawn); // the opacity texture stands in for a missing detail texture
            // The volume layer draws into CameraColor A, the other buffer from the first layer's,
            // as in the flow and single-field test.
            Assert.Contains("DrawFullScreen 'Hidden/Shader/NebulaVolumeField' pass 0 -> CameraColor A 1920x1080", drawn);
            Assert.Contains("_VolumeTextureSize=(0.00, 0.00, 0.00, 0.00), _VoxelSize=(1.00, 1.00, 1.00, 0.00)", drawn);

            // Render itself, once the texture is gone, copies the source.
            var improved = Effect<NebulaSingleFieldImproved>();
            improved.opacityTexture.value = null;
            var descriptor = new RenderTextureDescriptor { width = 4, height = 4 };
            var cmd = new CommandBuffer();
            // With the texture cleared, Render records only a blit from Src to Dst; passing null
            // as the second argument does not stop that path, and the unnamed buffer prints as ''.
            improved.Render(cmd, null, Alloc(ref descriptor, "Src"), Alloc(ref descriptor, "Dst"));
            Assert.Equal("CommandBuffer '' [Blit Src 4x4 -> Dst 4x4]", cmd.ToString());
        }

        /// <summary>
        /// Point-filtered and clamped, and named so that recorded commands print it, as in "Src
        /// 4x4".
        /// </summary>
        private static RTHandle Alloc(ref RenderTextureDescriptor descriptor, string name)
            => RTHandles.Alloc(ref descriptor, filterMode: FilterMode.Point, wrapMode: TextureWrapMode.Clamp, isShadowMap: false, anisoLevel: 1, mipMapBias: 0f, name: name);

        /// <summary>
        /// HDRP's ChromaticAberration and LensDistortion at their defaults, ready for the two
        /// animators to override.
        /// </summary>
        private static readonly string[] Lens =
        {
            "+Fx", "Volume", "profile=new", "profile.components.0=new:ChromaticAberration", "profile.components.1=new:LensDistortion",
        };

        [Fact]
        public void Chromatic_and_lens_animators_peak_mid_cycle_through_Override_and_keep_the_sign()
        {
            // 45 frames of 1/60 s are half a 90-frame cycle, as the Ease(2/90) check below also
            // implies, so both animators sit at the top of the wave; lens keeps its negative
            // maximum of −0.5.
            Host.Run(With(Lens, "ChromaticAberrationAnimator", "volume=#Fx", "maxIntensity=3",
                          "LensDistortionAnimator", "volume=#Fx", "maxIntensity=-0.5", "@45"));
            var chromatic = Effect<UnityEngine.Rendering.HighDefinition.ChromaticAberration>();
            var lens = Effect<UnityEngine.Rendering.HighDefinition.LensDistortion>();
            Assert.True(chromatic.active && chromatic.intensity.overrideState);
            Assert.Equal(1f, chromatic.intensity.value, 3); // the peak is clamped to 1
            Assert.True(lens.active && lens.intensity.overrideState); // active for negative values too
            Assert.Equal(-0.5f, lens.intensity.value, 3);
        }

        [Fact]
        public void Chromatic_and_lens_animators_rest_inactive_at_zero_after_a_single_cycle_or_Stop()
        {
            // Chromatic runs once without looping; lens is stopped by the ":Stop" call after 20
            // frames, then 20 more frames run.
            Host.Run(With(Lens, "ChromaticAberrationAnimator", "volume=#Fx", "loop=false",
                          "LensDistortionAnimator", "volume=#Fx", "@20", ":Stop", "@20"));
            var chromatic = Effect<UnityEngine.Rendering.HighDefinition.ChromaticAberration>();
            var lens = Effect<UnityEngine.Rendering.HighDefinition.LensDistortion>();
            // At 40 frames the 90-frame chromatic cycle is still under way, while the stopped lens
            // rests inactive at 0.
            Assert.True(chromatic.active); // mid cycle
            Assert.False(lens.active);
            Assert.Equal(0f, lens.intensity.value);
            // 80 more frames take chromatic to 120, past the end of its only cycle.
            Frames(80);
            Assert.False(chromatic.active);
            Assert.Equal(0f, chromatic.intensity.value);
        }

        [Fact]
        public void Chromatic_and_lens_animators_run_on_unscaled_time_unless_told_otherwise()
        {
            Host.Run(With(Lens, "ChromaticAberrationAnimator", "volume=#Fx",
                          "LensDistortionAnimator", "volume=#Fx", "useUnscaledTime=false", "@1"));
            // A zero timeScale freezes scaled time only, so the unscaled chromatic animator keeps
            // advancing and the lens animator does not.
            Time.timeScale = 0f;
            Frames(44);
            Assert.Equal(1f, Effect<UnityEngine.Rendering.HighDefinition.ChromaticAberration>().intensity.value, 3);
            // Lens advanced only in the first frame: 1/60 s of a 1.5 s cycle, doubled on the
            // rising half of the wave, is 2/90.
            Assert.Equal(Ease(2f / 90f), Effect<UnityEngine.Rendering.HighDefinition.LensDistortion>().intensity.value, 4);
        }

        [Fact]
        public void RaymarchingCustomPass_fills_its_block_from_the_renderer_and_light_and_draws_into_the_camera_buffers()
        {
            // Sun is a Light rotated 50, 30, 0; Ray supplies the named depth-normal and color-data
            // textures and maxDistance 250, and the pass refers to both objects.
            var output = Host.Run("+Sun", "Light", ".Transform", "rotation=50,30,0",
                                  "+Ray", "RaymarchingRenderer", "raymarchShader=new", "depthNormalTexture=new", "depthNormalTexture.name=DepthNormal",
                                  "colorDataTexture=new", "colorDataTexture.name=ColorData", "maxDistance=250",
                                  "+Passes", "CustomPassVolume", "customPasses.0=new:RaymarchingCustomPass", "customPasses.0.raymarchingRenderer=#Ray",
                                  "customPasses.0.DirectionalLight=#Sun", "customPasses.0.intensityMultiplier=2", "@2");
            // The pass binds CameraColor A with CameraDepth and draws full screen into that same
            // color buffer.
            Assert.Contains("[SetRenderTarget CameraColor A 1920x1080 depth CameraDepth 1920x1080; DrawFullScreen 'Hidden/Raymarching/CustomPass' pass 0 -> CameraColor A 1920x1080]", output);
            // Worked: a rotation of x 50, y 30 has the forward vector (sin30·cos50, −sin50,
            // cos30·cos50) = (0.32, −0.77, 0.56), so the light direction is the Sun's forward
            // axis.
            Assert.Contains("block MaterialPropertyBlock {_ColorDataTexture='ColorData', _DepthNormalTexture='DepthNormal', " +
                            "_DirectionalLightDirection=(0.32, -0.77, 0.56, 0.00), _IntensityMultiplier=2, _MainTexture=null, _MaxDistance=250}", output);
        }

        [Fact]
        public void RaymarchingCustomPass_cleanup_destroys_the_material_it_made_but_not_an_assigned_one()
        {
            // Pass 0 has no material and makes its own; pass 1 is given one through the item list.
            Host.Run("+Passes", "CustomPassVolume", "customPasses.0=new:RaymarchingCustomPass",
                     "customPasses.1=new:RaymarchingCustomPass", "customPasses.1.customPassMaterial=new", "@1");
            var passes = Get<CustomPassVolume>("Passes").customPasses;
            var made = ((RaymarchingCustomPass)passes[0]).customPassMaterial;
            var assigned = ((RaymarchingCustomPass)passes[1]).customPassMaterial;
            Object.Destroy(GameObject.Find("Passes"));
            Frames(2);
            // Unity's == is true for a destroyed Object, so this shows the made material was
            // destroyed while the assigned one is still alive.
            Assert.True(made == null);
            Assert.False(assigned == null);
        }

        [Fact]
        public void RaymarchingCustomPass_draws_nothing_without_the_renderer_textures_and_no_light_direction_without_a_light()
        {
            // Without colorDataTexture the pass runs but records an empty command buffer.
            var output = Host.Run("+Ray", "RaymarchingRenderer", "raymarchShader=new", "depthNormalTexture=new",
                                  "+Passes", "CustomPassVolume", "customPasses.0=new:RaymarchingCustomPass", "customPasses.0.raymarchingRenderer=#Ray", "@1");
            Assert.Contains("customPasses=[RaymarchingCustomPass executed: CommandBuffer 'RaymarchingCustomPass' []]", output);

            // With all three textures but no light, the block takes intensity 1 and maxDistance
            // 100, and no light direction is set at all.
            output = Host.Run("+Ray", "RaymarchingRenderer", "raymarchShader=new", "depthNormalTexture=new", "colorDataTexture=new",
                              "+Passes", "CustomPassVolume", "customPasses.0=new:RaymarchingCustomPass", "customPasses.0.raymarchingRenderer=#Ray", "@1");
            Assert.Contains("_IntensityMultiplier=1, _MainTexture=null, _MaxDistance=100}", output);
            Assert.DoesNotContain("_DirectionalLightDirection", output);
        }
    }
}
