using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    /// <summary>
    /// A plain value type holding the turtle's pose where a decoration symbol was read, and its
    /// stack depth.
    /// </summary>
    public struct LSystemDecoration
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public int StackDepth;
    }
}
