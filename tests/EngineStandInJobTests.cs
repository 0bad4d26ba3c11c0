using System.Collections.Generic;
using Assets.Melberex.Framework.Effects;
using Assets.TheDemo.Scripts.CellularAutomata;
using Assets.TheDemo.Scripts.General;
using Example;
using UnityEngine;
using UnityEngine.Playables;
using Velocity.Code.EditorTools;
using Velocity.Code.Util;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs (meshes, GPU buffers, physics, audio, timeline, UI, VFX), run from the host as by hand, and the rules they rest on.</summary>
    public class EngineStandInJobTests
    {
        [Fact]
        public void CellularAutomaton_seeds_the_buffer_steps_on_the_gpu_and_binds_its_volume_texture()
        {
            // A 16³ grid is 4096 cells of 4 bytes, dispatched as 2×2×2 groups, i.e. 8 cells per
            // group along each axis. With _updateFrequency at 0.1 s, 12 frames (0.2 s) take two
            // steps.
            var output = Host.Run("+CA", "CellularAutomataSimulation", "_width=16", "_height=16", "_depth=16", "_computeShader=new",
                "_updateFrequency=0.1", "_numStates=3", ":Randomize", "+Vol=Cube", "VolumeRenderer", "_dataProvider=#CA", "@12");
            // Reset on enable and Randomize each dispatch BufferTest; two steps (at 0.1 s and 0.2 s) copy, render and simulate.
            Assert.Contains("dispatches=8 [CopyBuffer(2,2,2) Render1(2,2,2) SimulateMoore(2,2,2) CopyBuffer(2,2,2) Render1(2,2,2) SimulateMoore(2,2,2)]", output);
            // With 3 states and a Randomize call, at least one cell must be nonzero after
            // simulating.
            Assert.Matches(@"SimulateMoore\.TargetBuffer=ComputeBuffer Default count=4096 stride=4 nonZero=([1-9]\d*)", output);
            Assert.Contains("_VolumeTex=RenderTexture '' Tex3D 16x16x16 ARGBHalf randomWrite created", output);
            // GetVolumeInfo hands out the very texture object held in _resultTexture, along with
            // the grid size.
            var info = Get<CellularAutomataSimulation>("CA").GetVolumeInfo();
            Assert.Same(Field<object>(Get<CellularAutomataSimulation>("CA"), "_resultTexture"), info.VolumeTexture);
            Assert.Equal((16, 16, 16), (info.Width, info.Height, info.Depth));
        }

        [Fact]
        public void VolumeRenderer_binds_the_new_texture_after_the_simulation_is_enabled_again()
        {
            // After a disable/enable cycle of the simulation, the renderer's block still shows a
            // created 16³ texture, so it binds the texture that is current after re-enabling.
            var output = Host.Run("+CA", "CellularAutomataSimulation", "_width=16", "_height=16", "_depth=16", "_computeShader=new",
                "+Vol=Cube", "VolumeRenderer", "_dataProvider=#CA", "@1", "_dataProvider.enabled=false", "@1", "_dataProvider.enabled=true", "@1");
            Assert.Contains("{_VolumeTex=RenderTexture '' Tex3D 16x16x16 ARGBHalf randomWrite created}", output);
        }

        [Fact]
        public void CellularAutomaton_seeds_only_the_central_cube_outside_full_noise()
        {
            // With a single state only the seed is left to inspect.
            Host.Run("+CA", "CellularAutomataSimulation", "_width=16", "_height=16", "_depth=16", "_computeShader=new", "_numStates=1", "@1");
            var cells = new uint[16 * 16 * 16];
            Field<ComputeBuffer>(Get<CellularAutomataSimulation>("CA"), "_targetBuffer").GetData(cells);
            for (int i = 0; i < cells.Length; i++)
            {
                // Index i decodes as a = i/256, b = (i/16)%16, c = i%16, each shifted by -8 to
                // centre the grid; i = 0 gives (-8,-8,-8). A cell whose largest offset is above 1
                // lies outside the 3×3×3 cube at the centre and must be 0.
                int a = i / 256 - 8, b = i / 16 % 16 - 8, c = i % 16 - 8;
                if (Mathf.Max(Mathf.Abs(a), Mathf.Abs(b), Mathf.Abs(c)) > 1)
                    Assert.Equal(0u, cells[i]);
            }
        }

        [Fact]
        public void TextMeshProWriter_appends_one_character_per_interval()
        {
            // Ten frames are about 0.167 s, which is 3 whole 0.05 s intervals, giving "Hel"; after
            // 20 more frames (0.5 s in all) all five characters are shown.
            Host.Run("+Label", "TextMeshProUGUI", "+Writer", "TextMeshProWriter", "_textMesh=#Label", "_fullString=Hello", "_addInterval=0.05", "@10");
            Assert.Equal("Hel", Get<TMPro.TextMeshProUGUI>("Label").text);
            Frames(20);
            Assert.Equal("Hello", Get<TMPro.TextMeshProUGUI>("Label").text);
        }

        [Fact]
        public void WorldSpaceUIToFullscreen_widens_the_rect_to_the_main_camera_aspect()
        {
            // The height of 1080 is kept and the width becomes 1080 × 16/9 = 1920, replacing the
            // 100.
            Host.Run("+Canvas", "RectTransform", "sizeDelta=100,1080", "WorldSpaceUIToFullscreen", "+Cam", "Camera", "gameObject.tag=MainCamera", "@1");
            Assert.Equal(1920f, Get<RectTransform>("Canvas").rect.width, 2);
        }

        [Fact]
        public void PointDistorterUtil_rotates_halfway_at_half_the_radius()
        {
            var quarter = Quaternion.Euler(0, 90, 0);
            // (1,0,0) lies at half the radius 2 from the centre and gets half the quarter turn,
            // 45° about y. In the second call the centre is (5,0,0) and the point sits 3 units
            // out, beyond the radius, so it gets the full turn to offset (0,0,-3).
            Near(new Vector3(0.7071f, 0, -0.7071f), PointDistorterUtil.RotationDistortion(new Vector3(1, 0, 0), Quaternion.identity, quarter, 2f, Vector3.zero));
            Near(new Vector3(5, 0, -3), PointDistorterUtil.RotationDistortion(new Vector3(8, 0, 0), Quaternion.identity, quarter, 2f, new Vector3(5, 0, 0)));
        }

        [Fact]
        public void StrangeTreeMassPlacer_places_120_trees_on_both_sides()
        {
            // Clones are named "Tree(Clone)", so the template object is left out of the count of
            // 120; every clone lies 2 to 7 units from x = 0, and half of them at positive x.
            Host.Run("+Tree", "VisualEffect", "+Placer", "Assets.Code.VFX.StrangeTreeMassPlacer", "_treePrefab=#Tree", "@1");
            var trees = System.Array.FindAll(Object.FindObjectsOfType<UnityEngine.VFX.VisualEffect>(), v => v.name == "Tree(Clone)");
            Assert.Equal(120, trees.Length);
            Assert.All(trees, t => Assert.InRange(Mathf.Abs(t.transform.position.x), 2f, 7f));
            Assert.Equal(60, System.Array.FindAll(trees, t => t.transform.position.x > 0).Length);
        }

        [Fact]
        public void StrangeTreeComponent_biases_turbulence_by_distance_to_the_main_camera()
        {
            var output = Host.Run("+Cam", "Camera", "gameObject.tag=MainCamera", ".Transform", "position=0,0,-30",
                "+Fx", "VisualEffect", "+Tree", "Assets.Code.VFX.StrangeTreeComponent", "_treeVFXObject=#Fx", "@1");
            Assert.Contains("{TurbulenceBias=0.5}", output);
        }

        [Fact]
        public void AttractorGenerator_dispatches_and_restarts_the_effect_on_each_generation()
        {
            // The 100-entry buffer with 12-byte elements shows that the buffer is rebuilt at the
            // raised count.
            var output = Host.Run("+Attr", "VisualEffect", "AttractorGenerator", "attractorCompute=new", "visualEffect=#Attr", "steps=200", "updateInterval=0.5", "@40", "steps=50");
            // Start, the 0.5 s timer, then OnValidate (steps raised to 100) each generate; the buffer is remade at the new count.
            Assert.Contains("dispatches=3", output);
            Assert.Contains("asset=null playing plays=4 stops=4 reinits=0 {AttractorBuffer=GraphicsBuffer Structured count=100 stride=12 nonZero=0, AttractorSteps=100}", output);
            // A bare generator, with no shader or effect assigned, logs the missing references as
            // an error.
            Assert.Contains("Error: Missing references!", Host.Run("+Attr", "AttractorGenerator", "@2"));
        }

        [Fact]
        public void PositionTextureBaker_dispatches_the_resources_compute_shader_and_copies_into_the_map()
        {
            // An empty run still sets up the engine before the baker is built by hand around a
            // 64×64 map.
            Host.Run();
            var map = new RenderTexture(64, 64, 0, RenderTextureFormat.ARGBFloat) { name = "VFXPositionMap" };
            var baker = new PositionTextureBaker(map, 64);
            baker.UpdateTexture(new List<Vector3> { Vector3.one, Vector3.up });
            var shader = Field<ComputeShader>(baker, "_bakerShader");
            // One dispatch of kernel 0 over 9×9×1 groups with dim 64, a copy into the map, and a
            // released position buffer afterwards (IsValid is false).
            Assert.Contains("dispatches=1 [kernel0(9,9,1)]", shader.ToString());
            Assert.Contains("values {dim=64}", shader.ToString());
            Assert.Contains("copiedFrom='RenderTexture'", map.ToString());
            Assert.False(Field<ComputeBuffer>(baker, "_positionBuffer").IsValid());
        }

        [Fact]
        public void RestartVFXOnEnable_stops_reinits_and_plays()
        {
            // A single frame leaves one stop, one reinit and one play on the effect, and it ends
            // playing.
            Assert.Contains("asset=null playing plays=1 stops=1 reinits=1", Host.Run("+V", "RestartVFXOnEnable", "@1"));
        }

        [Fact]
        public void CinemachineCameraSelector_gives_the_selected_camera_priority_and_clamps_the_index()
        {
            // Index 7 is clamped to the last camera, B, which gets priority 1 while A gets 0.
            Host.Run("+A", "CinemachineCamera", "+B", "CinemachineCamera", "+Sel", "CinemachineCameraSelector",
                "Cameras.0=#A", "Cameras.1=#B", "CameraIndex=7", "@1");
            Assert.Equal((0, 1), (Get<Unity.Cinemachine.CinemachineCamera>("A").Priority, Get<Unity.Cinemachine.CinemachineCamera>("B").Priority));
            // Minus 3 is clamped to 0, and the priorities swap after a frame.
            Get<CinemachineCameraSelector>("Sel").SetCameraIndex(-3);
            Frames(1);
            Assert.Equal((1, 0), (Get<Unity.Cinemachine.CinemachineCamera>("A").Priority, Get<Unity.Cinemachine.CinemachineCamera>("B").Priority));
        }

        [Fact]
        public void RaymarchingRenderer_sets_the_camera_and_seed_values_and_dispatches_per_8_pixels()
        {
            // The new depth-normal texture has no random write, which triggers the warning. 64×36
            // pixels at 8 per group give 8×5 groups, dispatched once in each of the 2 frames.
            var output = Host.Run("+Cam", "Camera", "gameObject.tag=MainCamera", ".Transform", "position=0,1,-10",
                "+RM", "RaymarchingRenderer", "raymarchShader=new", "depthNormalTexture=new", "depthNormalTexture.width=64",
                "depthNormalTexture.height=36", "colorDataTexture=new",
                "+Seed", "Velocity.Code.Raymarching.OnUpdateSetRaymarchRendererSeed", "_renderer=#RM", "_seed=1,2,3,4",
                "+Seed2", "Velocity.Code.Raymarching.OnEnableSetRaymarchRendererSeed", "_renderer=#RM", "_seed=5,6,7,8", "@2");
            Assert.Contains("Warning: DepthNormalTexture should have 'Enable Random Write' checked", output);
            Assert.Contains("dispatches=2 [RayMarch(8,5,1) RayMarch(8,5,1)]", output);
            // With the camera unrotated at (0,1,-10), the matrix carries the position in its last
            // column and a negated z row.
            Assert.Contains("_CameraPosition=(0.00, 1.00, -10.00, 0.00), _CameraToWorld=[1 0 0 0 | 0 1 0 1 | -0 -0 -1 -10 | 0 0 0 1]", output);
            // With no blue-noise texture resolved, its size is sent as (0, 0).
            Assert.Contains("_BlueNoiseTextureSize=(0, 0)", output);
            // OnEnable's seed is overwritten by the per-frame one.
            Assert.Contains("_ScreenSize=(64, 36), _Seed=(1.00, 2.00, 3.00, 4.00)", output);
        }

        [Fact]
        public void RaymarchingRenderer_blue_noise_prefers_the_inspector_texture_then_the_global_one()
        {
            // Resolution order: null while nothing is set, then the global _ScramblingTexture,
            // then the inspector texture, which wins once assigned.
            Host.Run("+RM", "RaymarchingRenderer", "@1");
            var renderer = Get<RaymarchingRenderer>("RM");
            Assert.Null(renderer.GetResolvedBlueNoiseTexture());
            var global = new Texture2D(8, 8);
            Shader.SetGlobalTexture(Shader.PropertyToID("_ScramblingTexture"), global);
            Assert.Same(global, renderer.GetResolvedBlueNoiseTexture());
            renderer.blueNoiseTexture = new Texture2D(4, 4);
            Assert.Same(renderer.blueNoiseTexture, renderer.GetResolvedBlueNoiseTexture());
        }

        [Fact]
        public void DefaultParameterHandler_gets_and_sets_floats_through_member_paths()
        {
            Host.Run("+RM", "RaymarchingRenderer", "@1");
            var renderer = Get<RaymarchingRenderer>("RM");
            var handler = new DefaultParameterHandler();
            // "Seed.y" writes only the y part, so the other parts keep their 1. The integer
            // maxSteps receives 9.6 and holds 10.
            handler.SetValue(renderer, "Seed.y", 5f);
            handler.SetValue(renderer, "maxSteps", 9.6f);
            Assert.Equal(new Vector4(1, 5, 1, 1), renderer.Seed);
            Assert.Equal(10, renderer.maxSteps);
            Assert.Equal(100f, handler.GetValue(renderer, "maxDistance"));
            // An unknown part such as "q" reads as 0, and a VisualEffect is not a supported
            // target.
            Assert.Equal(0f, handler.GetValue(renderer, "Seed.q"));
            Assert.False(handler.CanHandle(renderer.gameObject.AddComponent<UnityEngine.VFX.VisualEffect>()));
            Assert.Contains("Seed.w", handler.GetSupportedProperties(renderer));
        }

        [Fact]
        public void DefaultParameterHandler_reads_and_writes_enums_as_numbers_and_lists_colours_by_their_parts()
        {
            Host.Run("+D", "PlayableDirector", "timeUpdateMode=Manual", "+I", "UnityEngine.UI.Image", "@1");
            var director = Get<PlayableDirector>("D");
            var handler = new DefaultParameterHandler();
            // Enums pass as their numbers: Manual reads as 3, and writing 1 gives GameTime.
            Assert.Equal(3f, handler.GetValue(director, "timeUpdateMode"));
            handler.SetValue(director, "timeUpdateMode", 1f);
            Assert.Equal(DirectorUpdateMode.GameTime, director.timeUpdateMode);
            // A colour is listed only by its channels (for example color.a), never as a whole.
            var listed = handler.GetSupportedProperties(Get<UnityEngine.UI.Image>("I"));
            Assert.Contains("color.a", listed);
            Assert.DoesNotContain("color", listed);
        }

        [Fact]
        public void ParticlePathTraverser_runs_along_the_points_and_follows_the_timeline_time()
        {
            // The path is 3 + 4 = 7 units long. After one second the traverser stands at (2,0,3),
            // 5 units along; after another second it has stopped at the end because _loop is
            // false.
            Host.Run("+P", "ParticlePathTraverser", "_loop=false", "@1");
            var traverser = Get<ParticlePathTraverser>("P");
            var path = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 3), new Vector3(4, 0, 3) };
            traverser.Run(path);
            Frames(60);
            Near(new Vector3(2, 0, 3), traverser.transform.position);
            Frames(60);
            Assert.False(traverser.IsTraversing);
            Near(new Vector3(4, 0, 3), traverser.transform.position);

            traverser.Run(path);
            // Under timeline control the position follows the time that was set: 0.4 s gives 2
            // units, matching 5 units per second. The 30 frames that follow do not move it
            // further, otherwise it would be at 0.9 s, (1.5,0,3).
            traverser.OnControlTimeStart();
            traverser.SetTime(0.4);
            Frames(30);
            Near(new Vector3(0, 0, 2), traverser.transform.position);
        }

        [Fact]
        public void BlendStateSetters_set_their_blend_shape_weights()
        {
            // BlendStateSetter's called method writes 40 at index 2; the constant setter, with no
            // index set, writes 75 at index 0, and index 1 stays 0.
            var output = Host.Run("+Body", "SkinnedMeshRenderer", "+B", "BlendStateSetter", "Renderer=#Body", "BlendShapeIndex=2", ":SetBlendState=40",
                "+C", "ConstantBlendStateSetter", "Renderer=#Body", "Amount=75", "@1");
            Assert.Contains("SkinnedMeshRenderer: material=null blendShapeWeights=[75, 0, 40]", output);
        }

        [Fact]
        public void Rigidbody_sleepers_put_bodies_to_sleep_and_set_kinematic()
        {
            // The root's sleeper reaches the grandchild B and makes it kinematic and asleep.
            Host.Run("+Root", "OnAwakeSleepChildRigidbodies", "+Root/A", "Rigidbody", "+Root/A/B", "Rigidbody", "@1");
            Assert.Contains("isKinematic=True sleeping=True", Get<Rigidbody>("B").ToString());
            // With two direct children only A ends asleep, and neither becomes kinematic.
            Host.Run("+Root", "OnEnableSleepRigidbody", "+Root/A", "Rigidbody", "+Root/B", "Rigidbody", "@1");
            Assert.Equal("Rigidbody isKinematic=False sleeping=False", Get<Rigidbody>("B").ToString());
            Assert.Equal("Rigidbody isKinematic=False sleeping=True", Get<Rigidbody>("A").ToString());
        }

        [Fact]
        public void BoxVolumeRigidbodyEnablerTrigger_releases_bodies_only_for_the_enabler_tag()
        {
            foreach (var (other, kinematic) in new[] { ("Other", true), ("Player", false) })
            {
                // Each pass sends one object into the trigger: the untagged cube leaves the volume
                // kinematic, while the object tagged Player, which matches EnablerTag, releases
                // it.
                Host.Run("+Player=Sphere", "gameObject.tag=Player", "+Other=Cube", "+Vol", "Rigidbody", "isKinematic=true",
                    "BoxVolumeRigidbodyEnablerTrigger", "EnablerTag=Player", ":OnTriggerEnter=#" + other);
                Assert.Equal(kinematic, Get<Rigidbody>("Vol").isKinematic);
            }
        }

        [Fact]
        public void Light_fades_reach_their_targets()
        {
            // Half of a one-second fade reaches 5 of 10, which fits a straight fade from 0.
            Host.Run("+L", "Light", "OnEnableAdjustLightIntensity", "Light=#L", "TargetIntensity=10", "Duration=1", "@30");
            Assert.Equal(5f, Get<Light>("L").intensity, 3);
            // One of two seconds gives (6570 + 3000) / 2 = 4785, so the temperature starts at
            // 6570.
            Host.Run("+L", "Light", "OnEnableLerpLightTemperature", "Light=#L", "TargetTemperature=3000", "Duration=2", "@60");
            Assert.Equal(4785f, Get<Light>("L").colorTemperature, 0);
        }

        [Fact]
        public void OnEnableLerpLightTemperature_with_zero_duration_jumps_to_the_target_even_while_time_stands_still()
        {
            // With a step of 0 no time passes, so a zero duration has to reach 3000 without any
            // elapsed time.
            Host.Run("--dt", "0", "+L", "Light", "OnEnableLerpLightTemperature", "Light=#L", "TargetTemperature=3000", "Duration=0", "@3");
            Assert.Equal(3000f, Get<Light>("L").colorTemperature);
        }

        [Fact]
        public void Vfx_drivers_set_their_values_over_time()
        {
            // Emission starts at 2, as set by the call, and after 1 s of a 2 s change toward 4 it
            // is halfway, at 3.
            var output = Host.Run("+V", "VisualEffect", ":SetFloat=EmissionIntensity;2", "+P", "PBRFractalEmissionChange", "VFX=#V", "Duration=2",
                "EmissionIntensityTarget=4", "+G", "VisualEffect", "TreeGrower", "Vfx=#G", "EndValue=1", "Duration=2",
                "+T", "VisualEffect", "Velocity.Effects.DepthMap.VfxTickUpdater", "@60");
            Assert.Contains("{EmissionIntensity=3}", output);
            Assert.Contains("{GrowthPhase=0.65}", output);
            Assert.Contains("{Tick=59}", output);
        }

        [Fact]
        public void SyncDirectorToParent_follows_the_parent_time_minus_the_offset_in_manual_mode()
        {
            // Parent time 5 minus the 1.5 s offset gives 3.5; the child runs in Manual mode and is
            // evaluated once in each of the 2 frames.
            var output = Host.Run("+Parent", "PlayableDirector", "time=5", "+Child", "PlayableDirector", "SyncDirectorToParent",
                "_parentDirector=#Parent", "_offsetSeconds=1.5", "@2");
            Assert.Contains("time=3.5 duration=0 Paused Manual evaluations=2", output);
        }

        [Fact]
        public void DebugView_shows_timeline_audio_clip_and_dsp_text()
        {
            // The clip spans 10 to 15 s, so the timeline's duration is 15. At time 11: clip-local
            // = clipIn + (11 - 10) × timeScale = 2 + 2 = 4 s, and at 44100 samples a second that
            // is sample 176400. The source's 22050 samples are 0.5 s.
            const string T = "playableAsset.m_Tracks.0", C = T + ".m_Clips.0";
            Host.Run("+Text", "TextMeshProUGUI", "+Src", "AudioSource", "clip=new", "clip.name=Song", "clip.m_Samples=441000", "timeSamples=22050",
                "+Dir", "PlayableDirector", "time=11", "playableAsset=new:TimelineAsset", T + "=new:AudioTrack", T + ".name=Music", C + "=new",
                C + ".start=10", C + ".duration=5", C + ".clipIn=2", C + ".timeScale=2", C + ".displayName=Intro",
                C + ".asset=new:AudioPlayableAsset", C + ".asset.clip=new", C + ".asset.clip.m_Samples=441000",
                "+View", "DebugView", "_text=#Text", "_audioSource=#Src", "_timeline=#Dir", "@1");
            var text = Get<TMPro.TextMeshProUGUI>("Text").text;
            Assert.Contains("Timeline: 11.000s / 15.000s | Paused | GameTime", text);
            Assert.Contains("Timeline audio: Music / Intro\nClip local: 4.000s | timeline start: 10.000s | expected sample: 176400 / 441000", text.Replace("\r", ""));
            Assert.Contains("AudioSource: playing False | time 0.500s | samples 22050 | clip Song", text);
            Assert.Contains("buffer approx: 85.3 ms", text);

            // Time 16 lies past the clip's end at 15, so no clip is active at the playhead.
            Get<PlayableDirector>("Dir").time = 16;
            Frames(1);
            Assert.Contains("Timeline audio: none active at playhead", Get<TMPro.TextMeshProUGUI>("Text").text);
        }

        [Fact]
        public void OnAwakeFadeImageIn_fades_alpha_by_time_over_duration()
        {
            // One second of a two-second fade gives alpha 0.5 while red stays 1; deactivating the
            // fader sets alpha to 0.
            Host.Run("+Img", "Image", "color=1,0,0,1", "+F", "OnAwakeFadeImageIn", "_image=#Img", "_fadeDuration=2", "@60");
            Assert.Equal(0.5f, Get<UnityEngine.UI.Image>("Img").color.a, 3);
            Assert.Equal(1f, Get<UnityEngine.UI.Image>("Img").color.r);
            GameObject.Find("F").SetActive(false);
            Assert.Equal(0f, Get<UnityEngine.UI.Image>("Img").color.a);
        }

        [Fact]
        public void OrbitTexts_pushes_each_child_renderer_to_radius_from_the_origin_facing_it()
        {
            // Origin (0,0,5), radius 3. A is pushed out to 3 units from the origin. B at (0,2,5)
            // sits straight above it, so it moves to (0,3,5) and faces down toward it.
            Host.Run("+Origin", ".Transform", "position=0,0,5", "+Ring", "OrbitTexts", "Radius=3", "Origin=#Origin",
                "+Ring/A=Cube", ".Transform", "position=1,0,0", "+Ring/B=Sphere", ".Transform", "position=0,2,5", "@1");
            Assert.Equal(3f, Vector3.Distance(new Vector3(0, 0, 5), GameObject.Find("A").transform.position), 3);
            Near(new Vector3(0, 3, 5), GameObject.Find("B").transform.position);
            Near(-Vector3.up, GameObject.Find("B").transform.forward);
        }

        [Fact]
        public void DrawVectorCircle_and_Sphere_print_what_they_draw_at_the_transform_in_world_space()
        {
            string output = Host.Run("+S", ".Transform", "position=5,0,0", "localScale=2,2,2", "DrawVectorSphere", "Radius=1", "Color=1,0,0",
                "+P", ".Transform", "position=0,10,0", "rotation=0,90,0", "localScale=3,3,3",
                "+P/C", ".Transform", "localPosition=1,0,0", "localRotation=90,0,0", "DrawVectorCircle", "Radius=1.5", "@2");
            // The search starts at the drawing section, so the script's own echo cannot match.
            string drawn = output.Substring(output.IndexOf("Draw.ingame:"));
            // The transform's scale of 2 doubles radius 1 to 2.
            Assert.Contains("WireSphere center=(5.00, 0.00, 0.00) radius=2 color=RGBA(1.000, 0.000, 0.000, 1.000) width=3", drawn);
            // Child local (1,0,0) under a parent turned 90° about y and scaled 3 lands at
            // (0,10,-3). The normal is the child's world forward, local z turned 90° about x to
            // point down. The radius stays 1.5 whatever the scale.
            Assert.Contains("Circle center=(0.00, 10.00, -3.00) normal=(0.00, -1.00, 0.00) radius=1.5", drawn);
        }

        // ---- RaymarchSparseVoxelExtractor ----

        private static RaymarchSparseVoxelExtractor.SparseVoxel Voxel(int x, int y, int z)
            => new RaymarchSparseVoxelExtractor.SparseVoxel { GridCoord = new Vector3Int(x, y, z), WorldPosition = new Vector3(x, y, z) };

        [Fact]
        public void SparseVoxelExtractor_menu_items_dispatch_the_voxel_kernel_and_read_back()
        {
            // The first extraction runs before a shader is set and logs the error. The small
            // preset then gives a 24³ grid, split into 6 groups of 4 per axis, with room for 80000
            // voxels of 32 bytes and a budget of 1200 colliders.
            var output = Host.Run("+X", "RaymarchSparseVoxelExtractor", ":ExtractSparseVoxels", "_raymarchComputeShader=new", ":ApplySmallPreset", ":ExtractAndBuildColliders");
            Assert.Contains("Error: RaymarchSparseVoxelExtractor requires a compute shader reference.", output);
            Assert.Contains("_VoxelGridSize=(24, 24, 24), _VoxelMaxCount=80000", output);
            Assert.Contains("VoxelizeSparse._SparseVoxelBuffer=ComputeBuffer Append count=80000 stride=32 counter=0", output);
            Assert.Contains("dispatches=1 [VoxelizeSparse(6,6,6)]", output);
            Assert.Contains("_maxTotalColliders=1200 _colliderDetailMode=Preserve", output);
        }

        [Fact]
        public void SparseVoxelExtractor_sends_the_renderer_offset_and_binds_its_blue_noise_texture()
        {
            // The offset goes out with w set to 0, and the renderer's noise texture is bound to
            // the kernel under its own name.
            var output = Host.Run("+RM", "RaymarchingRenderer", "PosOffset=0,2,0", "blueNoiseTexture=new", "blueNoiseTexture.name=Noise",
                "+X", "RaymarchSparseVoxelExtractor", "_raymarchRenderer=#RM", "_raymarchComputeShader=new", ":ExtractSparseVoxels");
            Assert.Contains("_PosOffset=(0.00, 2.00, 0.00, 0.00)", output);
            Assert.Contains("VoxelizeSparse._BlueNoiseTexture='Noise'", output);
        }

        [Fact]
        public void SparseVoxelExtractor_voxel_collider_keeps_its_cell_size_under_a_scaled_extractor()
        {
            // A single voxel at world (3,0,0) under scale 2: the collider is named by grid
            // coordinate (0,0,0), stays at that position, and the scale does not enlarge its cell.
            Host.Run("+X", "RaymarchSparseVoxelExtractor", "_colliderBuildMode=BoxesOnly", "_lastExtractedVoxels=new",
                "_lastExtractedVoxels.0.WorldPosition=3,0,0", ".Transform", "localScale=2,2,2", ".RaymarchSparseVoxelExtractor", ":BuildCollidersFromLastExtraction");
            var bounds = Get<BoxCollider>("VoxelCollider_0_0_0").bounds;
            Near(new Vector3(3, 0, 0), bounds.center);
            Near(new Vector3(0.75f, 0.75f, 0.75f), bounds.size); // 24 / 32
        }

        [Fact]
        public void SparseVoxelExtractor_chunk_rules_floor_negative_coords_and_greedy_boxes_stay_in_one_chunk()
        {
            // Floor division by 8: x = -1 falls in chunk -1, not 0 as truncation would give, at
            // local -1 - (-8) = 7; z = 9 falls in chunk 1 at local 1.
            Assert.Equal(new Vector3Int(-1, 0, 1), RaymarchSparseVoxelExtractor.ComputeChunkKey(new Vector3Int(-1, 0, 9), new Vector3Int(8, 8, 8)));
            Assert.Equal(new Vector3Int(7, 0, 1), RaymarchSparseVoxelExtractor.ToChunkLocalCoord(new Vector3Int(-1, 0, 9), new Vector3Int(8, 8, 8)));

            var block = new List<RaymarchSparseVoxelExtractor.SparseVoxel>();
            for (int x = 0; x < 2; x++)
                for (int y = 0; y < 3; y++)
                    block.Add(Voxel(x, y, 0));
            // A full 2×3 block becomes one box of 6 voxels with max local corner (1,2,0).
            var boxes = RaymarchSparseVoxelExtractor.BuildGreedyMergedBoxes(block, new Vector3Int(4, 4, 4), RaymarchSparseVoxelExtractor.MergeAxisOrder.XThenYThenZ);
            Assert.Single(boxes);
            Assert.Equal((6, new Vector3Int(1, 2, 0)), (boxes[0].VoxelCount, boxes[0].MaxLocal));

            // (3,0,0) leaves a gap at x = 2, so it needs a second box.
            block.Add(Voxel(3, 0, 0));
            Assert.Equal(2, RaymarchSparseVoxelExtractor.BuildGreedyMergedBoxes(block, new Vector3Int(4, 4, 4), RaymarchSparseVoxelExtractor.MergeAxisOrder.XThenYThenZ).Count);
            // With chunk size 2, (0,0,0) and (1,1,1) share chunk 0, and (2,0,0) starts another.
            // Chunk 0 spans the voxel centres plus or minus half of a 1-unit cell, -0.5 to 1.5.
            var chunks = RaymarchSparseVoxelExtractor.BuildChunkBounds(new[] { Voxel(0, 0, 0), Voxel(1, 1, 1), Voxel(2, 0, 0) }, new Vector3Int(2, 2, 2), Vector3.one);
            Assert.Equal(2, chunks.Count);
            Assert.Equal((2, new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(1.5f, 1.5f, 1.5f)), (chunks[0].VoxelCount, chunks[0].MinWorld, chunks[0].MaxWorld));
        }

        [Fact]
        public void SparseVoxelExtractor_per_chunk_limit_shares_the_budget_and_is_zero_once_spent()
        {
            // The expected 135 and 76 equal 3 × ceil(1200/27) and 2 × ceil(2400/64). In the last
            // two calls the limit equals the remaining budget of 5, and then 0.
            Assert.Equal(135, RaymarchSparseVoxelExtractor.GetPerChunkColliderLimit(1200, 27, RaymarchSparseVoxelExtractor.ColliderDetailMode.Preserve, 1200));
            Assert.Equal(76, RaymarchSparseVoxelExtractor.GetPerChunkColliderLimit(2400, 64, RaymarchSparseVoxelExtractor.ColliderDetailMode.Balanced, 2400));
            Assert.Equal(5, RaymarchSparseVoxelExtractor.GetPerChunkColliderLimit(2400, 64, RaymarchSparseVoxelExtractor.ColliderDetailMode.Aggressive, 5));
            Assert.Equal(0, RaymarchSparseVoxelExtractor.GetPerChunkColliderLimit(2400, 64, RaymarchSparseVoxelExtractor.ColliderDetailMode.Aggressive, 0));
        }

        [Fact]
        public void SparseVoxelExtractor_greedy_build_stays_within_the_collider_budget_when_chunks_fall_back()
        {
            var output = Host.Run("+X", "RaymarchSparseVoxelExtractor", "_colliderBuildMode=ChunkedGreedyBoxes", "_maxTotalColliders=2",
                "_chunkGridSize=2,2,2", "@1");
            var extractor = Get<RaymarchSparseVoxelExtractor>("X");
            // Field gives the extractor's own list, so the voxels added below are the ones it
            // builds from.
            var voxels = Field<List<RaymarchSparseVoxelExtractor.SparseVoxel>>(extractor, "_lastExtractedVoxels");
            // Three chunks of two diagonal voxels each: two boxes a chunk, so later chunks exceed their limit.
            for (int chunk = 0; chunk < 3; chunk++)
            {
                // (2c,0,0) and (2c+1,1,0) both fall in chunk c along x, since 2c/2 and (2c+1)/2
                // both floor to c.
                voxels.Add(Voxel(chunk * 2, 0, 0));
                voxels.Add(Voxel(chunk * 2 + 1, 1, 0));
            }

            extractor.BuildCollidersFromLastExtraction();
            // Three chunks that fall back still produce only the 2 colliders the budget allows,
            // under the RaymarchVoxelColliders parent.
            Assert.Equal(2, GameObject.Find("RaymarchVoxelColliders").transform.childCount);
            Assert.Equal(2, Field<int>(extractor, "_lastGeneratedColliderCount"));
        }
    }
}
