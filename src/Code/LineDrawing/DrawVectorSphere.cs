/*
 * Each frame, draws an in-game wire sphere at the origin under a transform matrix, so the object's
 * position, rotation and scale place and stretch it.
 */
using Drawing;
using UnityEngine;

namespace Code.LineDrawing
{
    public class DrawVectorSphere : MonoBehaviour
    {
        public float Radius = 2;
        public int LineWidth = 3;
        public Color Color = Color.white;
        public bool UseLocalSpace;

        private void Update()
        {
            // In local mode the matrix uses local values only and ignores parents. A local scale
            // of (2,1,1) with Radius 2 gives an ellipsoid 8 units across on X.
            Matrix4x4 localToWorld =
                UseLocalSpace ? Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale) : transform.localToWorldMatrix;
            using (Draw.ingame.WithColor(Color))
            using (Draw.ingame.WithLineWidth(LineWidth))
            using (Draw.ingame.WithMatrix(localToWorld))
            {
                Draw.ingame.WireSphere(position: Vector3.zero, radius: Radius);
            }
        }
    }
}
