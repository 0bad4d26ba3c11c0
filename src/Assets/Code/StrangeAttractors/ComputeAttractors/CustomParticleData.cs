/*
 * Defines the per-particle record that the attractor pipeline uploads to a VFX Graph graphics
 * buffer. It also holds inspector-tuned scale factors that turn particle motion and position into
 * a UV/colour coordinate. The buffer stride is taken from GetSize, so the struct's fields and that
 * size must stay in step.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;
using Object = System.Object;

namespace Assets.Code.StrangeAttractors.ComputeAttractors
{
    [VFXType(VFXTypeAttribute.Usage.GraphicsBuffer)]
    public struct CustomParticleData
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector2 UV; // Unified UV/Color channel

        public static int GetSize()
        {
            // Two Vector3 fields and one Vector2 make eight 4-byte floats, so the stride is 32
            // bytes; adding or removing a field requires changing this count.
            return sizeof(float) * 8; // 3 + 3 + 2 = 8 floats
        }
    }
    
    [Serializable]
    public class ColorAlgorithmSettings
    {

        [Header("Gradient Settings")]
        public float velocityScale = 1f;
        public float distanceScale = 0.1f;
        public float energyScale = 1f;
        public float curvatureScale = 1f;
        
        [Header("Texture Settings")]
        public float velocityTextureScale = 0.5f;
        public float phaseSpacePositionScale = 0.1f;
        public float phaseSpaceVelocityScale = 0.5f;
        public float cylindricalRadiusScale = 0.1f;
    
        /// <summary>
        /// When true, CalculateUV clamps both UV components into 0..1 after whichever algorithm
        /// ran.
        /// </summary>
        [Header("UV Clamping")]
        public bool clampUVToZeroOne = true;
    }
}
