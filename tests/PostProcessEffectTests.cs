using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs: the glitch and domain-warp drivers, and RecolorizeFullscreen's gradient texture.</summary>
    public class PostProcessEffectTests
    {
        [Fact]
        public void DirectionalGlitchAnimator_swings_to_the_clamped_signed_peak_and_rests_at_zero_unrendered()
        {
            // A negative maxIntensity of -2 is clamped to -1 and keeps its sign. 45 frames is the
            // peak of the swing.
            var output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DirectionalGlitch",
                                  "DirectionalGlitchAnimator", "volume=#Fx", "maxIntensity=-2", "@45");
            Assert.Equal(-1f, Effect<DirectionalGlitch>().intensity.value, 3);
            Assert.Contains("CommandBuffer 'DirectionalGlitch' [DrawFullScreen 'Hidden/Shader/DirectionalGlitch' pass 0 -> CameraColor B 1920x1080]", output);
            Assert.Contains("{_Direction=(1.00, 0.00, 0.00, 0.00), _InputTexture='CameraColor A', _Intensity=-1, _Speed=0.5}", output);

            // With loop off, the glitch rests at intensity 0 after 100 frames, and an intensity of
            // 0 skips rendering.
            output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DirectionalGlitch",
                              "DirectionalGlitchAnimator", "volume=#Fx", "loop=false", "@100");
            Assert.Contains("DirectionalGlitch {intensity=0 (override), direction=(1.00, 0.00), speed=0.5} not rendered", output);
        }

        [Fact]
        public void DomainWarpDistortAnimator_blends_from_rest_toward_the_target_and_back()
        {
            var output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DomainWarpDistort",
                                  "DomainWarpDistortAnimator", "volume=#Fx", "@30");
            // 30 frames is 2/3 of the way along, so the blend factor has left its rest value of 1
            // by Ease(2/3).
            float expected = 1f - Ease(2f / 3f);
            Assert.Equal(expected, Effect<DomainWarpDistort>().blendFactor.value, 4);
            // The 0.2592 prefix pins the value the shader receives to the same figure the
            // parameter holds.
            Assert.Matches("_BlendFactor=0\\.2592\\d*, _InputTexture='CameraColor A'", output);

            // Targets outside 0..1 are clamped; a full cycle ends back at the rest value, which is not rendered.
            output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DomainWarpDistort",
                              "DomainWarpDistortAnimator", "volume=#Fx", "targetBlendFactor=-3", "inactiveBlendFactor=5", "@45");
            // A target of -3 clamps to 0, reached by frame 45.
            Assert.Equal(0f, Effect<DomainWarpDistort>().blendFactor.value, 4);
            output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DomainWarpDistort",
                              "DomainWarpDistortAnimator", "volume=#Fx", "loop=false", "@100");
            Assert.Contains("DomainWarpDistort {blendFactor=1 (override)} not rendered", output);
        }

        [Fact]
        public void SetDirectionalGlitchValues_writes_its_values_every_frame()
        {
            var output = Host.Run("+Fx", "Volume", "profile=new", "profile.components.0=new:DirectionalGlitch",
                                  "Code.General.SetDirectionalGlitchValues", "Volume=#Fx", "Direction=0,1", "Speed=2", "@1",
                                  "Intensity=-4", "@1");
            Assert.Contains("{_Direction=(0.00, 1.00, 0.00, 0.00), _InputTexture='CameraColor A', _Intensity=-4, _Speed=2}", output);
        }

        [Fact]
        public void DirectionalGlitchTransition_rises_to_MaxIntensity_and_back_with_its_Direction_and_Speed()
        {
            string[] items = { "+Fx", "Volume", "profile=new", "profile.components.0=new:DirectionalGlitch",
                               "Code.General.DirectionalGlitchTransition", "Volume=#Fx", "Direction=0,-1", "Speed=3", "@30" };
            var output = Host.Run(items);
            Assert.Equal(5f, Effect<DirectionalGlitch>().intensity.value, 2);
            Assert.Contains("{_Direction=(0.00, -1.00, 0.00, 0.00), _InputTexture='CameraColor A', _Intensity=5", output);
            Assert.Contains("_Speed=3}", output);

            // Only the frame count changes. At 130 frames the transition is back at 0 and nothing
            // renders.
            items[items.Length - 1] = "@130";
            Assert.Contains("DirectionalGlitch {intensity=0, direction=(0.00, -1.00), speed=3} not rendered", Host.Run(items));
        }

        private static readonly string[] Recolor =
        {
            "+Fx", "Volume", "profile=new", "profile.components.0=new:RecolorizeFullscreen", "profile.components.0.Enabled.value=true",
        };

        /// <summary>
        /// Reads the private texture field, because only its description shows the resolution and
        /// end colours.
        /// </summary>
        private static string GradientTexture() => Field<object>(Effect<RecolorizeFullscreen>(), "_gradientTexture").ToString();

        [Fact]
        public void RecolorizeFullscreen_bakes_its_gradient_once_and_Render_sets_texture_intensity_and_input()
        {
            var output = Host.Run(With(Recolor, "profile.components.0.Intensity.value=0.75", "@5"));
            // Over five frames the material and the 256-wide texture must each be built once, not
            // once per frame.
            Assert.Single(Regex.Matches(output, "Material created successfully"));
            Assert.Single(Regex.Matches(output, "Updated gradient texture 256x1"));
            Assert.Contains("CommandBuffer 'RecolorizeFullscreen' [DrawFullScreen 'Hidden/Shader/RecolorizeFullscreen' pass 0 -> CameraColor B 1920x1080]", output);
            Assert.Contains("{_GradientTexture='GradientTexture', _InputTexture='CameraColor A', _Intensity=0.75}", output);
            Assert.Equal("Texture2D 'GradientTexture' 256x1 256 pixels first=RGBA(0.000, 0.000, 0.000, 0.000) last=RGBA(1.000, 1.000, 1.000, 1.000) applied",
                         GradientTexture());
        }

        [Fact]
        public void RecolorizeFullscreen_rebuilds_its_texture_when_the_resolution_mode_or_keys_change()
        {
            var output = Host.Run(With(Recolor, "@2", "profile.components.0.gradientResolution.value=100", "@2",
                                       "profile.components.0.Gradient.value.mode=Fixed", "@2"));
            // Three bakes: the first build, the resolution change, and the mode change.
            Assert.Equal(3, Regex.Matches(output, "Updated gradient texture").Count);
            Assert.Contains("Updated gradient texture 100x1", output);
            Assert.StartsWith("Texture2D 'GradientTexture' 100x1 100 pixels first=RGBA(0.000, 0.000, 0.000, 0.000)", GradientTexture());

            // SetKeys edits the gradient in place without assigning the parameter. The rebuild
            // after one frame shows that key changes are detected too.
            Effect<RecolorizeFullscreen>().Gradient.value.SetKeys(
                new[] { new GradientColorKey { color = Color.red, time = 0f }, new GradientColorKey { color = Color.blue, time = 1f } },
                new[] { new GradientAlphaKey { alpha = 1f, time = 0f }, new GradientAlphaKey { alpha = 1f, time = 1f } });
            Frames(1);
            Assert.Contains("first=RGBA(1.000, 0.000, 0.000, 1.000) last=RGBA(0.000, 0.000, 1.000, 1.000)", GradientTexture());
        }
    }
}
