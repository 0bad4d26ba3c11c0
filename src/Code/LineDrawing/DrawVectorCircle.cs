/*
 * Each frame, draws an in-game circle of Radius at the object's position, using either local or
 * world transform values, in the chosen color and line width.
 */
using Drawing;
using UnityEngine;

namespace Code.LineDrawing
{
    public class DrawVectorCircle : MonoBehaviour
    {
        public float Radius = 2;
        public int LineWidth = 3;
        public Color Color = Color.white;
        public bool UseLocalSpace;

        private void Update()
        {
            Vector3 position = UseLocalSpace ? transform.localPosition : transform.position;
            // The rotated forward axis is the circle's normal, so the circle lies in the object's
            // own XY plane.
            Vector3 normal = (UseLocalSpace ? transform.localRotation : transform.rotation) * Vector3.forward;
            using (Draw.ingame.WithColor(Color))
            using (Draw.ingame.WithLineWidth(LineWidth))
            {
                Draw.ingame.Circle(position, normal, Radius);
            }
        }
    }
}
