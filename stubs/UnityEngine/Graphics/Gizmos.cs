// Stand-in for Unity's Gizmos (UnityEngine): editor drawing; the shapes asked for are recorded in world space with the current colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Gizmos
    {
        internal static readonly List<string> Drawn = new List<string>();

        static Gizmos()
        {
            EngineLoop.SceneReset += () =>
            {
                Drawn.Clear();
                color = Color.white;
                matrix = Matrix4x4.identity;
            };
        }

        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) =>
            Drawn.Add($"Line {matrix.MultiplyPoint3x4(from)}->{matrix.MultiplyPoint3x4(to)} {color}");

        /// <summary>
        /// Only the centre goes through matrix, so the radius stays as given, while Unity draws the
        /// whole sphere through matrix, scale included.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) =>
            Drawn.Add($"Sphere {matrix.MultiplyPoint3x4(center)} r={radius} {color}");

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Drawn.Add($"WireCube {matrix.MultiplyPoint3x4(center)} size={size} {color}");
    }
}
