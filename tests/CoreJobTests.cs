/*
 * Drives the job components through Host.Run scripts and then checks the transforms, printed
 * output and Time state they leave behind. In these scripts "+Name" or "+Parent/Child" makes an
 * object, a bare type name adds a component, "field=value" sets it, "@N" steps N frames (1/60 s
 * each unless "--dt" sets the step) and "^Key" presses a key. Host.Run returns everything the run
 * printed. Objects are then found by name through GameObject.Find, and tolerant comparisons use
 * Near from TestScene.
 */
using System;
using Example;
using UnityEngine;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs, run from the host as by hand, and the loop / transform rules they rest on.</summary>
    public class CoreJobTests
    {
        /// <summary>
        /// A name that no longer exists gives null from Find, so a typo fails here with a
        /// NullReferenceException rather than with an assertion.
        /// </summary>
        private static Transform T(string name) => GameObject.Find(name).transform;

        /// <summary>
        /// Compares through the absolute dot product, so q and -q (the same rotation) count as
        /// equal and a little float drift is allowed; the message shows both sides as Euler angles.
        /// </summary>
        private static void Same(Quaternion expected, Quaternion actual)
            => Assert.True(Math.Abs(Quaternion.Dot(expected, actual)) > 0.9999f, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");

        [Fact]
        public void ConstantMover_moves_speed_units_per_second()
        {
            // Four frames of 0.25 s make one second, so the mover ends at its speed vector (1,0,2)
            // away from the origin.
            Host.Run("--dt", "0.25", "+Mover", "ConstantMover", "_speed=1,0,2", "@4");
            Near(new Vector3(1, 0, 2), T("Mover").position);
        }

        [Fact]
        public void ConstantMover_moves_in_world_space_under_a_rotated_scaled_parent()
        {
            // A parent turned 90° about y maps local z onto world x and halves distances through
            // its scale of 2, so one world unit along x is local (0,0,0.5).
            Host.Run("+P", "localScale=2,2,2", "rotation=0,90,0", "+P/C", "ConstantMover", "_speed=1,0,0", "@60");
            Near(new Vector3(1, 0, 0), T("C").position);
            Near(new Vector3(0, 0, 0.5f), T("C").localPosition);
        }

        [Fact]
        public void OrbitMover_traces_sine_and_cosine_about_its_origin()
        {
            // Sixty frames give t = 1: x = sin(1) and z = 2·cos(1) from ranges 1 and 2, while y
            // keeps the origin's 5 because range.y is 0.
            var output = Host.Run("+Orbit", "OrbitMover", "_range=1,0,2", "_speed=1,1,1", "_orbitOrigin=0,5,0", "@60");
            Near(new Vector3(Mathf.Sin(1), 5, 2 * Mathf.Cos(1)), T("Orbit").position);
            Assert.Contains("OrbitMover: _range=(1.00, 0.00, 2.00)", output);
        }

        [Fact]
        public void RotateConstantly_turns_the_spinner_90_degrees_about_y_in_a_second()
        {
            // The full type name selects the component just as the short name does; 90°/s about y
            // for one second prints rotation (0, 90, 0).
            var output = Host.Run("+Spinner", "Assets.TheDemo.Scripts.General.RotateConstantly", "_x=0", "_y=90", "_z=0", "@60");
            Assert.Contains("Spinner [active] position=(0.00, 0.00, 0.00) rotation=(0.00, 90.00, 0.00)", output);
        }

        [Fact]
        public void RotateConstantly_turns_in_local_space_and_AroundAxis_in_world_space()
        {
            // Both objects start tilted 90° about z, so a turn about their own y and a turn about
            // world y end at different rotations, which lets the test tell the two spaces apart.
            var tilt = Quaternion.Euler(0, 0, 90);
            Host.Run("+Local", "rotation=0,0,90", "RotateConstantly", "_x=0", "_y=90", "_z=0",
                     "+World", "rotation=0,0,90", "RotateConstantlyAroundAxis", "_axis=0,1,0", "Speed=90", "@60");
            // Local space multiplies the turn on the right of the tilt; world space multiplies it
            // on the left.
            Same(tilt * Quaternion.Euler(0, 90, 0), T("Local").rotation);
            Same(Quaternion.AngleAxis(90, Vector3.up) * tilt, T("World").rotation);
        }

        [Fact]
        public void RotateConstantlyAroundAxis_turns_speed_degrees_per_second_about_its_axis()
        {
            // 45°/s for sixty 1/60 s frames is a 45° turn about x.
            Host.Run("+A", "RotateConstantlyAroundAxis", "_axis=1,0,0", "Speed=45", "@60");
            Same(Quaternion.Euler(45, 0, 0), T("A").rotation);
        }

        [Fact]
        public void LimitLocalPosition_clamps_each_axis_and_min_wins_over_a_lower_max()
        {
            // Box: x is clamped down to the max of 1, and z rises from -200 to -100 although only
            // the max is set. Odd: the min x of 2 lies above the max x of 1, and the result is 2,
            // so the minimum takes precedence.
            Host.Run("+Box", "localPosition=5,0,-200", "LimitLocalPosition", "_max=1,1,1", "@1",
                     "+Odd", "localPosition=0,0,0", "LimitLocalPosition", "_min=2,0,0", "_max=1,1,1", "@1");
            Near(new Vector3(1, 0, -100), T("Box").localPosition);
            Near(new Vector3(2, 0, 0), T("Odd").localPosition);
        }

        [Fact]
        public void MoveToPosition_eases_onto_its_target()
        {
            // Six frames must leave x strictly between start and target (0.1 to 9), which shows
            // easing rather than a jump; the second run gets 120 frames and must land within 0.01.
            Host.Run("+M", "MoveToPosition", "_target=10,0,0", "@6");
            float early = T("M").position.x;
            Host.Run("+M", "MoveToPosition", "_target=10,0,0", "@120");
            Assert.InRange(early, 0.1f, 9f);
            Near(new Vector3(10, 0, 0), T("M").position, 0.01f);
        }

        [Fact]
        public void MoveTowardsLocalDirectionWithCurve_moves_along_its_rotated_direction()
        {
            Host.Run("+M", "localRotation=0,90,0", "MoveTowardsLocalDirectionWithCurve", "_direction=0,0,1", "_curve=0,1;1,1", "@60");
            Near(new Vector3(2, 0, 0), T("M").localPosition);
        }

        [Fact]
        public void MoveTowardsLocalDirectionWithCurve_runs_its_curve_backwards_each_interval()
        {
            // Linear 0..1 read at 1 - phase: the speed falls from 2 to 1 over the first half second.
            Host.Run("+M", "MoveTowardsLocalDirectionWithCurve", "@30");
            // At frame k the phase is k/60, so the curve gives 1 - k/60 and the speed is twice
            // that, over a 1/60 s step; frame 30, for example, moves 1/60. Only y changes, so the
            // default direction is up.
            float expected = 0;
            for (int k = 1; k <= 30; k++) expected += (1 - k / 60f) * 2 / 60f;
            Near(new Vector3(0, expected, 0), T("M").localPosition);
        }

        [Fact]
        public void ShowForwardVector_copies_the_forward_vector()
        {
            // A 90° turn about y points forward along +x, and one frame is enough for the copied
            // field to print.
            var output = Host.Run("+F", "rotation=0,90,0", "ShowForwardVector", "@1");
            Assert.Contains("ShowForwardVector: _forward=(1.00, 0.00, 0.00)", output);
        }

        [Theory]
        [InlineData("Assets.TheDemo.Scripts.General.OnStartKillApplication")]
        [InlineData("Velocity.Code.Util.OnStartKillApplication")]
        public void OnStartKillApplication_ends_the_run_after_the_first_frame(string type)
        {
            // Quitting during frame 1 ends the whole script: frameCount stays 1 although ten
            // frames were asked for, and the later "+Later" step never runs.
            var output = Host.Run("+K", type, "@10", "+Later", "@5");
            Assert.Contains("Application.Quit: the run ends after frame 1", output);
            Assert.Equal(1, Time.frameCount);
            Assert.Null(GameObject.Find("Later"));
        }

        private static string Active()
        {
            // Concatenates the names of S's active children in order, so "A" means exactly one
            // child, A, is shown, and "" means none is.
            var shown = "";
            foreach (Transform child in T("S")) if (child.gameObject.activeSelf) shown += child.name;
            return shown;
        }

        [Fact]
        public void ObjectSwitcher_shows_one_child_and_the_arrows_cycle_with_wrap()
        {
            // Each run builds the switcher anew. It starts on the first child, Right moves to the
            // next one, Left from the first wraps to the last (C), and with two children two
            // Rights wrap back to A.
            Host.Run("+S", "ObjectSwitcher", "+S/A", "+S/B", "+S/C", "@1");
            Assert.Equal("A", Active());
            Host.Run("+S", "ObjectSwitcher", "+S/A", "+S/B", "+S/C", "@1", "^RightArrow", "@3");
            Assert.Equal("B", Active());
            Host.Run("+S", "ObjectSwitcher", "+S/A", "+S/B", "+S/C", "@1", "^LeftArrow", "@1");
            Assert.Equal("C", Active());
            Host.Run("+S", "ObjectSwitcher", "+S/A", "+S/B", "@1", "^RightArrow", "@1", "^RightArrow", "@1");
            Assert.Equal("A", Active());
        }

        [Fact]
        public void ObjectSwitcher_without_children_logs_the_GetChild_error()
        {
            // GetChild throws on a switcher with no children; the run reports this as a logged
            // error rather than failing the test.
            var output = Host.Run("+S", "ObjectSwitcher", "@1");
            Assert.Contains("Error: ArgumentOutOfRangeException", output);
        }

        [Fact]
        public void OnEnableAdjustTimescale_follows_its_curve_in_unscaled_time()
        {
            // Thirty frames are half a second of unscaled time. With the scale below 1, scaled
            // Time.time lags behind and stays between 0.1 and 0.2.
            var output = Host.Run("+T", "OnEnableAdjustTimescale", "Duration=1", "@30");
            Assert.Contains("timeScale 0.5 ---", output);
            Assert.InRange(Time.time, 0.1f, 0.2f);
        }

        [Fact]
        public void OnEnableAdjustTimescale_stops_after_its_duration_and_resets_on_disable()
        {
            // Forty frames (about 0.67 s) run past the 0.5 s duration, so the scale stays at the
            // curve's end value 0.2, and the constant-3 curve swapped in afterwards no longer
            // changes it.
            Host.Run("+T", "OnEnableAdjustTimescale", "Curve=0,1;1,0.2", "Duration=0.5", "@40", "Curve=0,3;1,3", "@5");
            Assert.Equal(0.2f, Time.timeScale, 3);
            // Disabling puts the scale back to 1, unless ResetToOneOnDisable is false, in which
            // case the curve's 0.5 stays.
            Host.Run("+T", "OnEnableAdjustTimescale", "Curve=0,0.5;1,0.5", "@2", "enabled=false");
            Assert.Equal(1f, Time.timeScale);
            Host.Run("+T", "OnEnableAdjustTimescale", "Curve=0,0.5;1,0.5", "ResetToOneOnDisable=false", "@2", "enabled=false");
            Assert.Equal(0.5f, Time.timeScale);
        }
    }
}
