/*
 * Rotates p about distortionOrigin, blending rot1 toward rot2 by the distance over radius clamped
 * to 0..1. Points at or beyond radius get rot2 fully.
 */
using EasyButtons;
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public static class PointDistorterUtil
    {
        public static Vector3 RotationDistortion(Vector3 p, Quaternion rot1, Quaternion rot2, float radius, Vector3 distortionOrigin)
        {
            var perc = Mathf.Clamp01(Vector3.Distance(p, distortionOrigin) / radius);
            return Quaternion.Lerp(rot1, rot2, perc) * (p - distortionOrigin) + distortionOrigin;
        }
    }
}
