/*
 * Turtle settings read by LSystemParser: Angle gives the degrees per turn command, and Length
 * gives the distance per step.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    [Serializable]
    public class LSystemVisualisationConfiguration
    {
        [Tooltip("Default angle used for angle operations")]
        public float Angle = 90f;

        [Tooltip("Default length used for movement operations")]
        public float Length = 1f;
    }
}
