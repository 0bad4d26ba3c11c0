using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests
{
    /// <summary>What several test files need after a Host.Run: a component by its object's name, a private field, more frames, a volume's effect.</summary>
    internal static class TestScene
    {
        /// <summary>A scene's items with more after them, for Host.Run.</summary>
        internal static string[] With(string[] scene, params string[] more) => scene.Concat(more).ToArray();

        /// <summary>Host items: a new SCNodeGraphAsset in the current component's _graphAsset, holding the chain (0,0,0) -> (0,1,0) -> (0,2,0).</summary>
        internal static readonly string[] ChainAsset =
        {
            "_graphAsset=new",
            "_graphAsset.Nodes.0._position=0,0,0", "_graphAsset.Nodes.0._parentIndex=-1", "_graphAsset.Nodes.0._depth=0", "_graphAsset.Nodes.0._childIndices=1",
            "_graphAsset.Nodes.1._position=0,1,0", "_graphAsset.Nodes.1._parentIndex=0", "_graphAsset.Nodes.1._depth=1", "_graphAsset.Nodes.1._childIndices=2",
            "_graphAsset.Nodes.2._position=0,2,0", "_graphAsset.Nodes.2._parentIndex=1", "_graphAsset.Nodes.2._depth=2",
        };

        internal static T Get<T>(string gameObject) => GameObject.Find(gameObject).GetComponent<T>();

        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>More frames of 1/60 s after the host's run.</summary>
        internal static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.Step(1f / 60f);
        }

        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
            => Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

        /// <summary>The effect of that type in the profile of the Volume on the named object.</summary>
        internal static T Effect<T>(string volume = "Fx") where T : VolumeComponent
        {
            Assert.True(GameObject.Find(volume).GetComponent<Volume>().profile.TryGet(out T effect));
            return effect;
        }

        /// <summary>Unity's EaseInOut(0, 0, 1, 1) is the smoothstep 3t² - 2t³.</summary>
        internal static float Ease(float t) => t * t * (3f - 2f * t);
    }
}
