/*
 * One L-system line segment from Start to End, tagged with an integer stack depth.
 */
using UnityEngine;
using UnityEngine.VFX;


namespace Assets.TheDemo.Scripts.LSystems
{
    public struct LSystemConnection
    {
        public Vector3 Start;
        public Vector3 End;
        public int StackDepth;
    }
}
