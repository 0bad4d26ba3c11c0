/*
 * Runs the LitMotion samples and the tweened ASM26 parts through Host.Run, then checks positions,
 * colours, text and VisualEffect floats after set frame counts. Each scene is a flat list of
 * strings built from shared arrays and helpers, with "@n" steps at 60 frames a second and "^Space"
 * key presses. Frames then steps the same scene further, so each test's assertions depend on the
 * order of its calls. The last three tests check the handle, lifetime and error rules the samples
 * rest on.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.TheDemo.Scripts.General;
using Example;
using LitMotion;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs (the LitMotion samples and the tweened ASM26 parts) run from the host, and the tween rules they rest on.</summary>
    public class LitMotionJobTests
    {
        /// <summary>
        /// GameObject.Find returns null for a missing name, so X and FloatOf then throw
        /// NullReferenceException rather than failing an assertion.
        /// </summary>
        private static GameObject Go(string name) => GameObject.Find(name);
        private static float X(string name) => Go(name).transform.position.x;
        private static float FloatOf(string name, string property) => Get<VisualEffect>(name).GetFloat(property);

        /// <summary>
        /// Passes only when the difference is strictly below the tolerance, and the message shows
        /// both values so a failed frame count can be traced.
        /// </summary>
        private static void Near(float expected, float actual, float tolerance = 2e-3f)
            => Assert.True(Math.Abs(expected - actual) < tolerance, $"expected {expected}, got {actual}");

        // The host reads an array of references element by element: "field=null;null" then "field.0=#A" ...
        private static string[] Refs(string field, params string[] names)
            => new[] { field + "=" + string.Join(";", names.Select(_ => "null")) }
               .Concat(names.Select((n, i) => $"{field}.{i}=#{n}")).ToArray();

        /// <summary>
        /// Host.Run takes one flat string array, so shared scene arrays and Refs output can be
        /// passed nested beside frame steps.
        /// </summary>
        private static string Run(params object[] items) => Host.Run(Flat(items).ToArray());

        /// <summary>
        /// Recurses through nested object arrays; any item that is neither a string nor an object
        /// array throws InvalidCastException.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> Flat(object[] items)
            => items.SelectMany(i => i is object[] list ? Flat(list) : new[] { (string)i });

        /// <summary>
        /// Kept as an object array so Run can nest it ahead of each test's own frame steps and
        /// presses.
        /// </summary>
        private static readonly object[] CancelAndCompleteScene =
            { "+A", "+B", "+S", "LitMotionSamples.Sample_0_CancelAndComplete", "target1=#A", "target2=#B" };

        private static readonly object[] NoiseCubeScene =
            { "+Fx", "VisualEffect", "+Part", "Velocity.Demo.ASM26.NoiseCubeShapeChange", "Target=#Fx" };

        /// <summary>
        /// The roots are a parameter so a test can pass fewer than three and leave RootVfx short.
        /// </summary>
        private static object[] TreePortalsScene(params string[] roots)
            => new object[] { "+R0", "VisualEffect", "+R1", "VisualEffect", "+R2", "VisualEffect",
                              "+T0", "VisualEffect", "+T1", "VisualEffect", "+T2", "VisualEffect",
                              "+Rot", "RotateConstantlyAroundAxis", "+Part", "Velocity.Demo.ASM26.TreePortalsPart",
                              Refs("RootVfx", roots), Refs("TreeVfx", "T0", "T1", "T2"), "Rotator=#Rot", "RotationSpeedStart=10" };

        // ---- the jobs ----

        [Fact]
        public void CreateAndBind_runs_position_colour_and_text_together_over_five_seconds()
        {
            var output = Run("+Cube", "+Sprite", "SpriteRenderer", "+Label", "Text", "+S", "LitMotionSamples.Sample_0_CreateAndBind",
                             "targetTransform=#Cube", "targetSpriteRenderer=#Sprite", "targetText=#Label", "@150");
            // After 150 frames (2.5 s) of the five-second run the cube is at x 0, half way, and
            // the colour and text are at their midpoints too.
            Near(0f, X("Cube"));
            Assert.Contains("color=RGBA(0.500, 0.000, 0.500, 1.000)", output);
            Assert.Equal("5", Get<Text>("Label").text);
            // Frame 300 is the five-second end, where the colour and text reach their final
            // values.
            Frames(150);
            Assert.Equal(Color.blue, Get<SpriteRenderer>("Sprite").color);
            Assert.Equal("10", Get<Text>("Label").text);
        }

        [Fact]
        public void Callback_sets_the_text_on_the_frame_the_two_second_motion_ends()
        {
            Run("+Cube", "+Label", "Text", "+S", "LitMotionSamples.Sample_0_Callback", "target=#Cube", "text=#Label", "@119");
            // At frame 119 the two-second (120-frame) motion has not finished, so the text is
            // still empty.
            Assert.Equal("", Get<Text>("Label").text);
            Frames(1);
            Assert.Equal("Complete!", Get<Text>("Label").text);
            Near(5f, X("Cube"));
        }

        [Fact]
        public void Delay_holds_each_target_in_place_until_its_own_start()
        {
            Run("+A", "+B", "+C", "+D", "+E", "+S", "LitMotionSamples.Sample_0_Delay", Refs("targets", "A", "B", "C", "D", "E"), "@30");
            // The sample's ease, used to predict each target's position at frame 30 (0.5 s).
            float InOutSine(float t) => -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            // Over 2 s, A with no delay has covered 0.25 of its run, B 0.15 and C 0.05, so each
            // target starts 0.2 s after the one before it.
            Near(-5f + 10f * InOutSine(0.25f), X("A"));
            Near(-5f + 10f * InOutSine(0.15f), X("B"));
            Near(-5f + 10f * InOutSine(0.05f), X("C"));
            Assert.Equal(0f, X("D")); // its 0.6 s wait writes nothing
            // Frame 168 is 2.8 s, where E, starting 0.8 s in, has finished its 2 s run.
            Frames(138);
            Assert.All(new[] { "A", "B", "C", "D", "E" }, n => Near(5f, X(n)));
        }

        [Fact]
        public void Loops_restart_increment_and_yoyo_and_end_at_5_45_and_minus_3()
        {
            const string sample = "LitMotionSamples.Sample_0_Loops";
            // Frame 135 is 2.25 s, half way through a loop that runs from frame 90 to 180.
            Run("+A", "+B", "+C", "+S", sample, "target1=#A", "target2=#B", "target3=#C", "@135"); // middle of the second loop
            // OutSine at t = 0.5 is sin(pi/4), about 0.707.
            float outSineHalf = Mathf.Sin(Mathf.PI / 4f);
            Near(-5f + 10f * outSineHalf, X("A"));
            // B adds 10 each loop: its second loop runs from 5 to 15, and its third starts at 15.
            Near(5f + 10f * outSineHalf, X("B"));
            Near(-5f + 2f * outSineHalf, X("C")); // on its way back
            Frames(45);                                                                 // the third loop starts
            Near(-5f, X("A"));
            Near(15f, X("B"));
            Near(-5f, X("C"));
            // Frame 480 is 8 s, by which time all three loops have ended and stay at their final
            // values.
            Frames(300);
            Near(5f, X("A"));
            Near(45f, X("B"));
            Near(-3f, X("C"));
        }

        [Fact]
        public void CancelAndComplete_space_stops_target1_where_it_is_and_sends_target2_to_5()
        {
            var output = Run(CancelAndCompleteScene, "@30", "^Space", "@60", "^Space", "@10");
            // Cancel freezes A after 31 of its 120 frames, which is (31/60)/2 = 0.258 of the way
            // from -5 to 5.
            Near(-5f + 10f * (31f / 60f) / 2f, X("A")); // the press acts in frame 31
            Near(5f, X("B"));
            // The second press comes after both motions have ended, so handling it must log no
            // error.
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void Transform_after_two_seconds_moves_turns_and_scales_three_quarters_of_the_way()
        {
            // Frame 120 is 2 s into the 3 s motions.
            var output = Run("+T1", "+T2", "+T3", "+S", "LitMotionSamples.Sample_1_Transform", "target1=#T1", "target2=#T2", "target3=#T3", "@120");
            // InOutSine at 2/3 of 3 s is 0.75: x -5 -> 2.5, z 0 -> 135, scale 1 -> 1.375.
            Assert.Contains("T1 [active] position=(2.50, 0.00, 0.00) rotation=(0.00, 0.00, 0.00) scale=(1.00, 1.00, 1.00)", output);
            Assert.Contains("T2 [active] position=(2.50, 0.00, 0.00) rotation=(0.00, 0.00, 135.00) scale=(1.00, 1.00, 1.00)", output);
            Near(1.375f, Go("T3").transform.localScale.x);
            Near(135f, Go("T3").transform.rotation.eulerAngles.z);
            // Frame 180 is the full 3 s, where each motion reaches its end value exactly.
            Frames(60);
            Near(180f, Go("T3").transform.rotation.eulerAngles.z);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), Go("T3").transform.localScale);
        }

        [Fact]
        public void SpriteRenderer_space_flashes_red_and_a_press_mid_flash_still_returns_to_the_first_colour()
        {
            var scene = new object[] { "+Sprite", "SpriteRenderer", "color=0,1,0", "+S", "LitMotionSamples.Sample_1_SpriteRenderer", "target=#Sprite", "@5", "^Space" };
            var output = Run(scene, "@10"); // half of 0.3 s: OutQuad gives 0.75
            Assert.Contains("Sprite [active] position=(0.00, 0.00, 0.00) rotation=(0.00, 0.00, 135.00) scale=(1.25, 1.25, 1.25)", output);
            Assert.Contains("color=RGBA(0.250, 0.750, 0.000, 1.000)", output);

            // The scene's press at frame 5 and this one at frame 10 overlap a flash, and the press
            // at frame 40 starts a new one.
            output = Run(scene, "@5", "^Space", "@30", "^Space", "@30"); // the last press comes after the flash ended
            // Every flash must return to the sprite's first colour, green, not to a colour caught
            // mid-flash.
            Assert.Equal(new Color(0, 1, 0), Get<SpriteRenderer>("Sprite").color);
            Assert.Equal(Vector3.one, Go("Sprite").transform.localScale);
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void UI_pointer_down_and_up_shrink_and_restore_the_button_and_hover_sweeps_the_fill_in_and_out()
        {
            // One UI object holds the triggers, the fill image and the sample, so the host can reach the handlers.
            Run("+UI", "RectTransform", "sizeDelta=160,30", "LitMotionSamples.ButtonEventTrigger", "LitMotionSamples.HoverEventTrigger",
                "Image", "LitMotionSamples.Sample_1_UI", "buttonTrigger=#UI", "hoverTrigger=#UI", "fillImage=#UI",
                "@1", ".ButtonEventTrigger", ":OnPointerDown=new", "@5");
            var rect = (RectTransform)Go("UI").transform;
            // A pointer down shrinks the 160 x 30 rect by 10 each way.
            Assert.Equal(new Vector2(150, 20), rect.sizeDelta);
            Get<LitMotionSamples.ButtonEventTrigger>("UI").OnPointerUp(null);
            Frames(5);
            Assert.Equal(new Vector2(160, 30), rect.sizeDelta);

            var hover = Get<LitMotionSamples.HoverEventTrigger>("UI");
            var fill = Get<Image>("UI");
            hover.OnPointerEnter(null);
            // Three frames are half of the fill's run, so fillAmount is 0.5, sweeping in from the
            // left.
            Frames(3);
            Near(0.5f, fill.fillAmount);
            Assert.Equal((int)Image.OriginHorizontal.Left, fill.fillOrigin);
            Frames(3);
            hover.OnPointerExit(null);
            Frames(3);
            Near(0.5f, fill.fillAmount);
            // On exit the fill drains from the right, the opposite side from where it came in.
            Assert.Equal((int)Image.OriginHorizontal.Right, fill.fillOrigin);
            Frames(3);
            Assert.Equal(0f, fill.fillAmount);
        }

        [Fact]
        public void NoiseCubeShapeChange_tweens_the_ball_radius_then_raises_and_lowers_the_noise_frequency()
        {
            // Frame 60 is half way through the ball radius tween.
            var output = Run(NoiseCubeScene, "@60");
            Assert.Contains("{BallRadiusMinMax=(0.75, 2.10)}", output); // half way from (0.5, 2.2) to (1, 2)
            Frames(60);
            Assert.False(Get<VisualEffect>("Fx").HasFloat("NoiseFrequency")); // its delay writes nothing
            // Frame 360 is 6 s.
            Frames(240);
            Near(6f, FloatOf("Fx", "NoiseFrequency"));  // 6 s: half way from 2 to 10
            Frames(30);
            Near(10f, FloatOf("Fx", "NoiseFrequency"));
            // Frame 480 is 8 s, half way back from 10 to 5.
            Frames(90);
            Near(7.5f, FloatOf("Fx", "NoiseFrequency")); // 8 s: half way from 10 to 5
            Frames(90);
            Near(5f, FloatOf("Fx", "NoiseFrequency"));
        }

        [Fact]
        public void TreePortalsPart_ramps_roots_trees_and_rotator_speed_from_their_delays()
        {
            // The roots follow the same 0.25, 0.15, 0.05 stagger as the Delay sample.
            Run(TreePortalsScene("R0", "R1", "R2"), "@750"); // 12.5 s
            Near(0.25f, FloatOf("R0", "TurbulenceIntensity"));
            Near(0.15f, FloatOf("R1", "TurbulenceIntensity"));
            Near(0.05f, FloatOf("R2", "TurbulenceIntensity"));
            Near(1f, FloatOf("T0", "TurbulenceIntensity"));
            // T2's delay has not ended by 12.5 s, so no float is written yet.
            Assert.False(Get<VisualEffect>("T2").HasFloat("TurbulenceIntensity"));
            // 10 + 200 x 0.25 gives a speed of 60.
            Near(10f + 200f * 0.25f, Get<RotateConstantlyAroundAxis>("Rot").Speed);
        }

        [Fact]
        public void OnEnablePlayLitMotionAnimation_plays_the_animations_of_its_object_and_children_only()
        {
            var output = Run("+Part", "Velocity.Demo.ASM26.OnEnablePlayLitMotionAnimation", "LitMotion.Animation.LitMotionAnimation",
                             "+Part/Child", "LitMotionAnimation", "+Other", "LitMotionAnimation", "@1");
            // Part and Part/Child each play once; Other lies outside that hierarchy.
            Assert.Equal(2, Regex.Matches(output, "LitMotionAnimation: played 1x").Count);
            // Carriage returns are stripped so the expected multi-line text matches on any line
            // ending.
            Assert.Contains("Other [active] position=(0.00, 0.00, 0.00) rotation=(0.00, 0.00, 0.00) scale=(1.00, 1.00, 1.00)\n  LitMotionAnimation: played 0x",
                            output.Replace("\r", ""));
        }

        // ---- the rules they rest on ----

        private static MotionHandle Handle(string field)
            => Field<MotionHandle>(Get<LitMotionSamples.Sample_0_CancelAndComplete>("S"), field);

        [Fact]
        public void Ended_handles_are_inactive_and_refuse_Cancel_and_Complete_and_a_new_scene_ends_running_ones()
        {
            // The press at frame 11 ends both motions: handle1 is cancelled and handle2 completed.
            Run(CancelAndCompleteScene, "@10", "^Space", "@1");
            Assert.False(Handle("handle1").IsActive());
            // Calling Cancel or Complete on an ended handle throws, so code reacting to a press
            // must first check IsActive.
            Assert.Throws<InvalidOperationException>(() => Handle("handle1").Cancel());
            Assert.Throws<InvalidOperationException>(() => Handle("handle2").Complete());
            Assert.False(default(MotionHandle).IsActive());

            Run(CancelAndCompleteScene, "@10");
            var running = Handle("handle1");
            Assert.True(running.IsActive());
            // Running an empty scene ends any motions still running from the previous one.
            Run();
            Assert.False(running.IsActive());
        }

        [Fact]
        public void Motions_added_to_a_GameObject_end_when_it_is_destroyed()
        {
            // Frame 360 gives 6, as in the NoiseCubeShapeChange test.
            Run(NoiseCubeScene, "@360");
            Near(6f, FloatOf("Fx", "NoiseFrequency"));
            UnityEngine.Object.Destroy(Go("Part"));
            Frames(1); // Destroy takes effect at the end of the frame
            float last = FloatOf("Fx", "NoiseFrequency");
            Frames(60);
            // Once the part is gone the frequency stays at the value it had when the part was
            // destroyed.
            Assert.Equal(last, FloatOf("Fx", "NoiseFrequency"));
        }

        [Fact]
        public void A_motion_whose_bind_throws_is_logged_once_and_the_others_go_on()
        {
            // RootVfx has only two entries, so binding the third root throws
            // IndexOutOfRangeException.
            var output = Run(TreePortalsScene("R0", "R1"), "@750"); // RootVfx[2] is missing
            // The failing motion is logged once, not on every frame.
            Assert.Single(Regex.Matches(output, "Error: IndexOutOfRangeException"));
            Near(0.25f, FloatOf("R0", "TurbulenceIntensity"));
            // The rotator still reaches 10 + 200 x 0.25 = 60, as in the three-root scene.
            Near(60f, Get<RotateConstantlyAroundAxis>("Rot").Speed);
        }
    }
}
